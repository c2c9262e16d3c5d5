using System;
using System.Collections.Generic;
using System.IO;

namespace GarbeRex.NET
{
	internal class FileSignatureGroup
	{
		private List<FileSignatureSegment> Segments;
		public String Extension				{ get; private set; }
		public int Count					{ get { return this.Segments.Count; } }
		public FileSignatureGroup(String extension)
		{
			this.Segments					= new List<FileSignatureSegment>();
			this.Extension					= extension;
		}

		public void AddSegment(FileSignatureSegment segment)
		{
			if( !this.Extension.Equals(segment.Extension) )
			{
				throw new GarbeRexException("[DEXTNET.ExtensionSegmentGroup.AddSegment] Not same extension: " + this.Extension + " != " + segment.Extension);
			}

			this.Segments.Add(segment);
		}

		public FileSignatureSegment GetSegment(int index)
		{
			return this.Segments[index];
		}

		public bool Match(String filePath)
		{
			using( FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read) )
			{
				return this.Match(stream);
			}
		}

		public bool Match(FileStream stream)
		{
			FileSignatureSegment segment		= null;
			byte[] hexes						= null;

			if( stream.CanRead == false || stream.CanSeek == false )
			{
				throw new GarbeRexException("[DEXTNET.FileSignatureGroup.Match] The file(" + stream.Name + ") cannot read or seek.");
			}

			for( int step = 0 ; step < this.Segments.Count ; step ++ )
			{
				segment		= this.Segments[step];

				if( segment.Method == 1 )
				{
					if( (segment.Offset + segment.Length) <= stream.Length )
					{
						stream.Seek(segment.Offset, SeekOrigin.Begin);

						hexes		= new byte[segment.Length];
						stream.Read(hexes, 0, hexes.Length);

						if( GARTEFENUtil.EqualsBinArray(segment.Hexes, 0, segment.Length, hexes, 0) == true )
						{
							return true;
						}
					}
				}
				else if( segment.Method == 2 )
				{
					if( (segment.Offset + segment.Length) <= stream.Length )
					{
						stream.Seek(segment.Offset, SeekOrigin.Begin);

						hexes		= new byte[segment.Length];
						stream.Read(hexes, 0, hexes.Length);

						if( GARTEFENUtil.EqualsBinArray(segment.Hexes, 0, segment.Length, hexes, 0, segment.Masks) == true )
						{
							return true;
						}
					}
				}
				else if( segment.Method == 3 )
				{
					if( (stream.Length - segment.Offset) >= 0 )
					{
						stream.Seek(0 - segment.Offset, SeekOrigin.End);

						hexes		= new byte[segment.Length];
						stream.Read(hexes, 0, hexes.Length);

						if( GARTEFENUtil.EqualsBinArray(segment.Hexes, 0, segment.Length, hexes, 0) == true )
						{
							return true;
						}
					}
				}
			}

			return false;
		}
	}
}
