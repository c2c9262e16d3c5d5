/*
 * Adapts a FileElement to HttpPostedFileBase. The name, length and type come from the element, and
 * the content is read from its temp file.
 */
using System;
using System.IO;

using System.Web;

namespace GarbeRex.NET.Mvc
{
	public class GARTEFENPostedFile : HttpPostedFileBase
	{
		public GARTEFENPostedFile(FileElement element)
		{
			this.Element = element;
		}

		public FileElement Element { get; private set; }

		public override string FileName
		{
			get { return this.Element.FileName; }
		}

		public override int ContentLength
		{
			get { return (int)this.Element.FileLength; }
		}

		public override string ContentType
		{
			get { return this.Element.MimeType; }
		}

		public override System.IO.Stream InputStream
		{
			get
			{
				if(!this.Element.IsEmpty)
				{
					// Each read of InputStream opens a new stream on the temp file, and the caller
					// must dispose it.
					return File.OpenRead(this.Element.TempFilePath);
				}
				else
				{
					throw new InvalidOperationException("[DEXTNET.GARTEFENPostedFile#InputStream] This element is empty");
				}
			}
		}
	}
}
