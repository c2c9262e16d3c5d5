using System;
using System.Collections.Generic;

namespace GarbeRex.NET
{
	internal class FileSignatureData
	{
		static readonly FileSignatureSegmentComparer COMPARER	= new FileSignatureSegmentComparer();
		public String VersionString								{ get { return String.Format("{0}.{1}.{2}.{3}", this.Version[0], this.Version[1], this.Version[2], this.Version[3]); } }
		public byte[] Version									{ get; private set; }
		public List<FileSignatureSegment> Segments				{ get; private set; }
		public FileSignatureData()
		{
			this.Version		= new byte[4];
			this.Segments		= new List<FileSignatureSegment>();
		}

		public void Sort(IComparer<FileSignatureSegment> comparer = null)
		{
			this.Segments.Sort(comparer??FileSignatureData.COMPARER);
		}
	}
}
