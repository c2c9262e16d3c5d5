using System;
using System.Collections.Generic;

namespace GarbeRex.NET
{
	/// <summary>
	/// <c>FileSignatureSegmentComparer</c> is a segment comparer used by FileSignatureData class to sort all segments.
	/// </summary>
	internal class FileSignatureSegmentComparer : IComparer<FileSignatureSegment>
	{
		/// <summary>
		/// <c>Compare</c> sorts FileSignatureSegment instances by extensions.
		/// </summary>
		/// <param name="x">It is a left-side instance.</param>
		/// <param name="y">It is a right-side instance.</param>
		public int Compare(FileSignatureSegment x, FileSignatureSegment y)
		{
			return x.Extension.CompareTo(y.Extension);
		}
	}
}
