using System;
using System.Collections.Generic;

namespace GarbeRex.NET
{
	/// <summary>
	/// <c>FileSignatureGroupComparer</c> sorts FileSignatureGroup instances by extensions.
	/// </summary>
	internal class FileSignatureGroupComparer : IComparer<FileSignatureGroup>
	{
		/// <summary>
		/// <c>Compare</c> sorts FileSignatureGroup instances by extensions.
		/// </summary>
		/// <param name="x">It is a left-side instance.</param>
		/// <param name="y">It is a right-side instance.</param>
		public int Compare(FileSignatureGroup x, FileSignatureGroup y)
		{
			return x.Extension.CompareTo(y.Extension);
		}
	}
}
