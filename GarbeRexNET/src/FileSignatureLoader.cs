using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace GarbeRex.NET
{
	/// <summary>
	/// <c>FileSignatureLoader</c> create a new instance of the FileSignatureLoader class.
	/// </summary>
	internal class FileSignatureLoader
	{
		static readonly byte[] HEADER	= new byte[]{ 0x44, 0x45, 0x58, 0x54, 0x46, 0x53, 0x49, 0x47, 0x44, 0x41, 0x54, 0x41 };
		/// <summary>
		/// <c>FileSignatureLoader</c> is a constructor.
		/// </summary>
		public FileSignatureLoader()
		{
		}
		/// <summary>
		/// <c>LoadFromFile</c> loads a file signature data from external file.
		/// <seealso cref="FileSignatureData"/>
		/// </summary>
		/// <param name="filePath">A target path to load.</param>
		/// <returns>FileSignatureData</returns>
		public FileSignatureData LoadFromFile(string filePath)
		{
			FileSignatureData		data	= new FileSignatureData();
			data.Segments.Clear();

			using( FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read) )
			{
				byte[] buffer			= new byte[1024];
				int read				= stream.Read(buffer, 0, FileSignatureLoader.HEADER.Length);
				if( read < FileSignatureLoader.HEADER.Length )
				{
					throw new GarbeRexException(string.Format("[DEXTNET.FileSignatureLoader.LoadFromFile] Target file({0}) is not a signature data file. [File Header Length]", filePath));
				}
				else
				{
					if( !GARTEFENUtil.EqualsBinArray(FileSignatureLoader.HEADER, 0, FileSignatureLoader.HEADER.Length, buffer, 0) )
					{
						throw new GarbeRexException(string.Format("[DEXTNET.FileSignatureLoader.LoadFromFile] Target file({0}) is not a signature data file. [File Header Not matched]", filePath));
					}
				}

				read = stream.Read(buffer, 0, 4);
				if( read < 4 )
				{
					throw new GarbeRexException(string.Format("[DEXTNET.FileSignatureLoader.LoadFromFile] The signature file({0}) is not correct. [Version Length]", filePath));
				}
				else
				{
					data.Version[0]			= buffer[0];
					data.Version[1]			= buffer[1];
					data.Version[2]			= buffer[2];
					data.Version[3]			= buffer[3];
				}

				short segmentLength						= 0;
				FileSignatureSegment segment			= null;
				int step								= 0;

				for(;;)
				{
					read				= stream.Read(buffer, 0, 4);
					if( read == 0 )
					{
						break;
					}

					if( read < 4 )
					{
						throw new GarbeRexException(string.Format("[DEXTNET.FileSignatureLoader.LoadFromFile] The signature file({0}) is not correct. [Segment Header Length]", filePath));
					}

					if( buffer[0] != 0x45 || buffer[1] != 0x53 )
					{
						throw new GarbeRexException(string.Format("[DEXTNET.FileSignatureLoader.LoadFromFile] The signature file({0}) is not correct. [Segment Header Not matched]", filePath));
					}

					segmentLength			= GARTEFENUtil.ConvertBigEndianToInt16(buffer, 2);
					if( segmentLength > 1024 )
					{
						throw new GarbeRexException(string.Format("[DEXTNET.FileSignatureLoader.LoadFromFile] The signature file({0}) is not correct. [Segment Length({1}) Over]", filePath, segmentLength));
					}

					read					= stream.Read(buffer, 0, segmentLength - 4);
					if( read != segmentLength - 4 )
					{
						throw new GarbeRexException(string.Format("[DEXTNET.FileSignatureLoader.LoadFromFile] The signature file({0}) is not correct. [Segment Length({1})]", filePath, read));
					}

					segment					= new FileSignatureSegment();

					step					= 1;
					segment.Extension		= Encoding.UTF8.GetString(buffer, step, buffer[0]);
					step					+= buffer[0];
					segment.IsChecked		= buffer[step++] == 0x01;
					segment.Method			= buffer[step++];
					segment.Offset			= GARTEFENUtil.ConvertBigEndianToInt64(buffer, step);
					
					step					+= 8;
					segment.Length			= buffer[step++];

					segment.Hexes			= new byte[segment.Length];
					Buffer.BlockCopy(buffer, step, segment.Hexes, 0, segment.Length);
					step					+= segment.Length;

					if( segment.Method == 0x02 )
					{
						segment.Masks		= new byte[segment.Length];
						Buffer.BlockCopy(buffer, step, segment.Masks, 0, segment.Length);
						step				+= segment.Length;
					}

					if( step != read )
					{
						throw new GarbeRexException(string.Format("[DEXTNET.FileSignatureLoader.LoadFromFile] The signature file({0}) is not correct. [Segment End({1} != {2}) Not Matched]", filePath, step, read));
					}

					data.Segments.Add(segment);
				}
			}

			return data;
		}
		/// <summary>
		/// <c>LoadFromResource</c> loads a file signature data from GarbeRex.NET.dll's embedded resource.
		/// <seealso cref="FileSignatureData"/>
		/// </summary>
		/// <returns>FileSignatureData</returns>
		public FileSignatureData LoadFromResource()
		{
			FileSignatureData		data	= new FileSignatureData();

			using( Stream stream = Assembly.GetAssembly(this.GetType()).GetManifestResourceStream("GarbeRex.NET.garberex.dxfs") )
			{
				byte[] buffer					= new byte[1024];
				stream.Read(buffer, 0, FileSignatureLoader.HEADER.Length);
				stream.Read(buffer, 0, 4);
				data.Version[0]					= buffer[0];
				data.Version[1]					= buffer[1];
				data.Version[2]					= buffer[2];
				data.Version[3]					= buffer[3];

				short segmentLength						= 0;
				FileSignatureSegment segment			= null;
				int step								= 0;

				for(;;)
				{
					if( stream.Read(buffer, 0, 4) == 0 )
					{
						break;
					}

					segmentLength			= GARTEFENUtil.ConvertBigEndianToInt16(buffer, 2);
					stream.Read(buffer, 0, segmentLength - 4);

					segment					= new FileSignatureSegment();

					step					= 1;
					segment.Extension		= Encoding.UTF8.GetString(buffer, step, buffer[0]);
					step					+= buffer[0];
					segment.IsChecked		= buffer[step++] == 0x01;
					segment.Method			= buffer[step++];
					segment.Offset			= GARTEFENUtil.ConvertBigEndianToInt64(buffer, step);
					
					step					+= 8;
					segment.Length			= buffer[step++];

					segment.Hexes			= new byte[segment.Length];
					Buffer.BlockCopy(buffer, step, segment.Hexes, 0, segment.Length);
					step					+= segment.Length;

					if( segment.Method == 0x02 )
					{
						segment.Masks		= new byte[segment.Length];
						Buffer.BlockCopy(buffer, step, segment.Masks, 0, segment.Length);
						step				+= segment.Length;
					}

					data.Segments.Add(segment);
				}
			}

			return data;
		}
	}
}
