using System;
using System.Collections.Generic;

namespace GarbeRex.NET
{
	/// <summary>
	/// <c>FileSignatureGroupList</c> groups the segments of a signature data by extension.
	/// </summary>
	internal class FileSignatureGroupList
	{
		private List<FileSignatureGroup> Groups;

		public FileSignatureGroupList(FileSignatureData data)
		{
			this.Groups		= new List<FileSignatureGroup>();
			foreach( FileSignatureSegment segment in data.Segments )
			{
				FileSignatureGroup group	= this.Find(segment.Extension);
				if( group == null )
				{
					group		= new FileSignatureGroup(segment.Extension);
					this.Groups.Add(group);
				}
				group.AddSegment(segment);
			}
			this.Groups.Sort(new FileSignatureGroupComparer());
		}

		public FileSignatureGroup Find(String extension)
		{
			return this.Groups.Find(group => group.Extension.Equals(extension));
		}

		/// <summary>
		/// <c>Analyze</c> compares the file with the signatures of its extension.
		/// </summary>
		public FileSignatureResult Analyze(String extension, String filePath)
		{
			FileSignatureGroup group	= this.Find(extension);
			if( group == null )
			{
				return FileSignatureResult.Absence;
			}
			return group.Match(filePath) ? FileSignatureResult.Same : FileSignatureResult.Different;
		}
	}

	/// <summary>
	/// <c>GlobalFileSignatureGroupList</c> holds the signature groups the module loaded.
	/// </summary>
	internal static class GlobalFileSignatureGroupList
	{
		public static FileSignatureGroupList Instance	{ get; set; }
	}
}
