/*
 * Converts, thumbnails and watermarks image files with System.Drawing and writes each result to
 * disk. The entry methods accept either a physical path or a path starting with "/", which they
 * map through _Server.MapPath before calling the matching Proc method. Each Proc method requires a
 * physical target that contains a backslash and no "?" or "*". It picks a free name when the
 * target exists and overwriting is off, then saves. Finally it records the bare file name in
 * SavedFileName and returns the full saved path. Failures inside the Proc try blocks are rethrown
 * as GarbeRexException with the original message.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Data.SqlClient;
using System.IO;
using System.Web;

namespace GarbeRex.NET
{
	// Class Name	: ImageFileProcessor
	// Filename		: GarbeRex.NET.cs
	// Description	: This 'ImageFileProcessor' class for converting image file with using strImgFilefrom uploaded data.

	public class ImageFileProcessor : Base
	{
		string strSavedTmpPath  =  string.Empty;
		string imgWorking		=  string.Empty;
			
		string Copyright = string.Empty;

		/// <summary>
		/// Holds the file-name part of the last path a Proc method saved to, for example
		/// "pic(0).jpg" for "C:\img\pic(0).jpg". It keeps its old value when a save fails, because
		/// it is set only after saving.
		/// </summary>
		string savedFileName = string.Empty;

		public ImageFileProcessor()
		{
		}

		internal string SavedFileName
		{
			get { return savedFileName; }
			set { savedFileName = value; }
		}

		public string ConvertImgFormat(string imgFilePath, string strImageFormat, string strSavedPath, bool bOverwrite)
		{
			string result  = string.Empty;
			// Only a leading "/" marks a virtual path. Any other value, including a relative one,
			// is passed on unmapped and must then pass the backslash check in ConvertImgFmtProc.
			if(strSavedPath.StartsWith("/")) 
				result = this.ConvertImgFmtProc(imgFilePath, strImageFormat, _Server.MapPath(strSavedPath), bOverwrite);
			else
				result = this.ConvertImgFmtProc(imgFilePath, strImageFormat, strSavedPath, bOverwrite);
 
			return result;
		}

		internal string ConvertImgFmtProc(string imgFilePath, string strImageFormat, string strSavedPath, bool bOverwrite)
		{
			// The target must be a physical path that contains a backslash and has no wildcard
			// characters. This check sits outside the try, so it throws a plain ArgumentException,
			// not a GarbeRexException.
			if(strSavedPath.IndexOf("\\") < 0 || strSavedPath.IndexOf("?") >= 0 || strSavedPath.IndexOf("*") >= 0)
			{
				throw new ArgumentException("Error: " + strSavedPath + " --- Invalid Path.");
			}

			System.Drawing.Image	img = null;

			try
			{
				// The source is read into memory before an existing target is deleted, since the
				// target may be the source itself.
				img = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(imgFilePath)));

				if((File.Exists(strSavedPath))) 
				{
					if(bOverwrite == true)
					{
						File.Delete(strSavedPath);
					}
					else
					{
						string fName   = string.Empty;
						string fExt	   = string.Empty;

						// Without overwrite, a numbered name is searched for. For "C:\img\pic.jpg"
						// the loop tries "C:\img\pic(0).jpg", then "pic(1).jpg" and so on, and
						// keeps the first that does not exist. A path with no dot after position 0
						// gets the number appended to its end.
						int nPos = strSavedPath.LastIndexOf(".");

						if(nPos > 0) 
						{
							fName = strSavedPath.Substring(0, nPos);
							fExt  = strSavedPath.Substring(nPos);
						}
						else
						{
							fName = strSavedPath;
							fExt  = string.Empty;
						}
					
						int nIndex = 0;
						do
						{
							strSavedPath = fName + "(" + nIndex + ")" + fExt;
							if(!(File.Exists(strSavedPath))) break;
							nIndex++;
						}
						while(true);
					}
				}

				// The format is matched case-insensitively against exactly three MIME-style
				// strings; anything else, for example "image/png", reaches the default case and
				// throws. The output format follows this argument, not the target's extension.
				switch(strImageFormat.ToLower())
				{
					case "image/bmp":
						img.Save(strSavedPath, System.Drawing.Imaging.ImageFormat.Bmp);
						break;
					case "image/gif":
						img.Save(strSavedPath, System.Drawing.Imaging.ImageFormat.Gif);
						break;
					case "image/jpg":
						img.Save(strSavedPath, System.Drawing.Imaging.ImageFormat.Jpeg);
						break;
					default:
						throw new GarbeRexException("Wrong Image Format!! belong to 'image/gif', 'image/bmp', 'image/jpg' ");						
				}
					
				img.Dispose();

				SavedFileName = strSavedPath.Substring(strSavedPath.LastIndexOf("\\") + 1);

				return strSavedPath;
			}
			catch (Exception e)
			{
				// Every failure inside the try, including an unknown format, reaches the caller as
				// a GarbeRexException carrying only the original message.
				throw new GarbeRexException(e.Message);
			}
			finally
			{
				if(img != null) 
					img.Dispose();
			}
		}

		/// <summary>
		/// Creates and returns a Thumbnail image
		/// </summary>
		internal string Thumbnail(string imgFilePath, string strSavedPath, int nWidth, int nHeight, bool bOverwrite)
		{
 			// Uses the same path mapping as ConvertImgFormat. The source path is never mapped and
 			// is handed to ImageResize as given.
 			string result = string.Empty;
			if(strSavedPath.StartsWith("/")) 
				result = this.ThumbnailProc(imgFilePath, _Server.MapPath(strSavedPath), nWidth, nHeight, bOverwrite);
			else
				result = this.ThumbnailProc(imgFilePath, strSavedPath, nWidth, nHeight, bOverwrite);
  
			return result;
		}

		/// <summary>
		/// Creates and returns a Thumbnail image
		/// </summary>
		internal string ThumbnailProc(string imgFilePath, string strSavedPath, int nWidth, int nHeight, bool bOverwrite)
		{
			// As in ConvertImgFmtProc, this check sits outside the try. A bad target therefore
			// throws a plain ArgumentException before any image is read.
			if(strSavedPath.IndexOf("\\") < 0 || strSavedPath.IndexOf("?") >= 0 || strSavedPath.IndexOf("*") >= 0)
			{
				throw new ArgumentException("Error: " + strSavedPath + " --- Invalid Path.");
			}

			ImageResize	objThumb = null;
			System.Drawing.Image thumb = null;

			try
			{
				// The thumbnail is made before an existing target is deleted, since the target may
				// be the source itself.
				objThumb = new ImageResize();

				objThumb.File = imgFilePath;
				objThumb.Height = nHeight;
				objThumb.Width = nWidth;
				objThumb.UsePercentages = false;

				thumb = objThumb.GetThumbnail();

				if((File.Exists(strSavedPath))) 
				{
					if(bOverwrite == true)
					{
						File.Delete(strSavedPath);
					}
					else
					{
						string fName   = string.Empty;
						string fExt	   = string.Empty;

						int nPos = strSavedPath.LastIndexOf(".");
						if(nPos > 0) 
						{
							fName = strSavedPath.Substring(0, nPos);
							fExt  = strSavedPath.Substring(nPos);
						}
						else
						{
							fName = strSavedPath;
							fExt  = string.Empty;
						}
					
						int nIndex = 0;
						do
						{
							strSavedPath = fName + "(" + nIndex + ")" + fExt;
							if(!(File.Exists(strSavedPath))) break;
							nIndex++;
						}
						while(true);
					}
				}

				// The thumbnail is always written as JPEG, whatever extension the target path has.
				thumb.Save(strSavedPath, System.Drawing.Imaging.ImageFormat.Jpeg);
					
				thumb.Dispose();
				objThumb.Close();

				SavedFileName = strSavedPath.Substring(strSavedPath.LastIndexOf("\\") + 1);

				return strSavedPath;
			}
			catch (Exception e)
			{
				if(thumb != null) thumb.Dispose();
				if(objThumb != null) objThumb.Close();
				throw new GarbeRexException(e.Message);
			}
			finally
			{
				if(thumb != null) thumb.Dispose();
				if(objThumb != null) objThumb.Close();
			}
		}

		/// <summary>
		/// Adds the WaterMark Over Image
		/// </summary>
		/// 
		internal string WaterMark(string imgFilePath, int FontSizes, string FontStyles, string strTextForMarking, string strTargetFilePath, string strSavedPath, int PosX, int PosY, bool bOverwrite, bool bImageType)
		{
 			// Each of the two target paths is mapped on its own when it starts with "/", which
 			// gives four combinations per branch. The two bImageType branches differ only in the
 			// flag passed on, and the source imgFilePath is never mapped.
 			string result = string.Empty;
			if(bImageType) {
				if(strSavedPath.StartsWith("/")) {

					if(strTargetFilePath.StartsWith("/")) 
						result = this.WaterMarkProc(imgFilePath, FontSizes, FontStyles, strTextForMarking, _Server.MapPath(strTargetFilePath), _Server.MapPath(strSavedPath), PosX, PosY, bOverwrite, true);
					else
						result = this.WaterMarkProc(imgFilePath, FontSizes, FontStyles, strTextForMarking, strTargetFilePath, _Server.MapPath(strSavedPath), PosX, PosY, bOverwrite, true);
				}
				else {
					if(strTargetFilePath.StartsWith("/")) 
						result = this.WaterMarkProc(imgFilePath, FontSizes, FontStyles, strTextForMarking, _Server.MapPath(strTargetFilePath), strSavedPath, PosX, PosY, bOverwrite, true);
					else
						result = this.WaterMarkProc(imgFilePath, FontSizes, FontStyles, strTextForMarking, strTargetFilePath, strSavedPath, PosX, PosY, bOverwrite, true);
				}
			}
			else { // bImageType == false
				if(strSavedPath.StartsWith("/")) {
					if(strTargetFilePath.StartsWith("/")) 
						result = this.WaterMarkProc(imgFilePath, FontSizes, FontStyles, strTextForMarking, _Server.MapPath(strTargetFilePath), _Server.MapPath(strSavedPath), PosX, PosY, bOverwrite, false);
					else
						result = this.WaterMarkProc(imgFilePath, FontSizes, FontStyles, strTextForMarking, strTargetFilePath, _Server.MapPath(strSavedPath), PosX, PosY, bOverwrite, false);
				}
				else {
					if(strTargetFilePath.StartsWith("/")) 
						result = this.WaterMarkProc(imgFilePath, FontSizes, FontStyles, strTextForMarking, _Server.MapPath(strTargetFilePath), strSavedPath, PosX, PosY, bOverwrite, false);
					else
						result = this.WaterMarkProc(imgFilePath, FontSizes, FontStyles, strTextForMarking, strTargetFilePath, strSavedPath, PosX, PosY, bOverwrite, false);
 				}
			}

			return result;
		}

		/// <summary>
		/// Adds the WaterMark Over Image
		/// </summary>
		internal string WaterMarkProc(string imgFilePath, int FontSizes, string FontStyles, string strTextForMarking, string strImageFilePath, string strSavedPath, int PosX, int PosY, bool bOverwrite, bool bImageType)
		{
			// Copies the source into a new 24bpp bitmap of the same size and resolution. It then
			// stamps either text (bImageType false) or an image, and saves the result as JPEG. The
			// path check here is inside the try, so a bad path surfaces as a GarbeRexException.
			System.Drawing.Image img = null;
			System.Drawing.Image objImage = null;
			System.Drawing.Bitmap objBmp   = null;
			System.Drawing.Graphics objGraphics = null;
			System.Drawing.Imaging.ImageAttributes objema = null;

			try
			{
				if(strSavedPath.IndexOf("\\") < 0 || strSavedPath.IndexOf("?") >= 0 || strSavedPath.IndexOf("*") >= 0)
				{
					throw new ArgumentException("Error: " + strSavedPath + " --- Invalid Path.");
				}
				
				img = System.Drawing.Image.FromFile(imgFilePath);
			
				int imgWidth  = img.Width;
				int imgHeight = img.Height;

				// A 24bpp bitmap has no alpha channel, so any transparency in the source is lost
				// in the copy. Copying the resolution keeps the output's physical size the same as
				// the source's.
				objBmp = new Bitmap(imgWidth, imgHeight, PixelFormat.Format24bppRgb);
				objBmp.SetResolution(img.HorizontalResolution, img.VerticalResolution);
				objGraphics = Graphics.FromImage(objBmp);

				objGraphics.SmoothingMode = SmoothingMode.AntiAlias;
				
				objGraphics.DrawImage(img, new Rectangle(0, 0, imgWidth, imgHeight), 0, 0, imgWidth, imgHeight, GraphicsUnit.Pixel);
				
				// Disposing the source now releases the file that Image.FromFile holds open. A
				// target equal to the source can then be deleted before saving below.
				if(img != null) img.Dispose();

				if (bImageType == false)
				{
					string copyright = strTextForMarking;
					SizeF crSize;

					int nFontSizes = FontSizes;
					Font font = null;

					// The font style is chosen case-insensitively from four names, and the font is
					// always Arial at FontSizes points.
					switch(FontStyles.ToLower())
					{
						case "bold":
							font = new System.Drawing.Font("arial", nFontSizes, FontStyle.Bold);
							break;
						case "italic":
							font = new System.Drawing.Font("arial", nFontSizes, FontStyle.Italic);
							break;
						case "regular":
							font = new System.Drawing.Font("arial", nFontSizes, FontStyle.Regular);
							break;
						case "underline":
							font = new System.Drawing.Font("arial", nFontSizes, FontStyle.Underline);
							break;
					}

					crSize = objGraphics.MeasureString(copyright, font);

					int posX = 0;
					int posY = 0;


					// A negative PosX measures from the right edge. The text is centred on posX,
					// so a positive offset puts its left edge at PosX: text 100 wide with PosX 10
					// gives posX 10 + 50 = 60, spanning 10 to 110. With PosX -10 on an 800-pixel
					// image, posX is 800 - 50 - 10 = 740, so the text ends at 790.
					if(PosX.ToString().StartsWith("-")) 
					{ 
						posX = imgWidth - ((ushort)crSize.Width/2) + PosX;
					}
					else
					{
						posX = ((ushort)crSize.Width/2) + PosX;
					}

					// A negative PosY measures from the bottom. Text 20 high with PosY -10 on a
					// 600-pixel image gives 600 - 20 - 10 = 570, so the text ends 10 pixels above
					// the bottom. A positive PosY is used as the top edge.
					if(PosY.ToString().StartsWith("-")) 
					{ 
						posY = imgHeight - (ushort)crSize.Height + PosY;
					}
					else
					{
						posY = PosY;
					}

					StringFormat stringFormat = new StringFormat();
					stringFormat.Alignment = StringAlignment.Center;

					// Alpha 153 is 60 percent opacity. The black copy, drawn one pixel down and to
					// the right, acts as a shadow under the white copy drawn next.
					SolidBrush semiTransBrush2 = new SolidBrush(Color.FromArgb(153, 0,0,0));
					
					objGraphics.DrawString(copyright, font, semiTransBrush2, 
					
						new PointF(posX + 1, posY + 1), stringFormat);

					SolidBrush semiTransBrush = new SolidBrush(Color.FromArgb(153, 255, 255, 255));

					objGraphics.DrawString(copyright, font, semiTransBrush, 
					
						new PointF(posX, posY), stringFormat);
					
					font.Dispose();
					stringFormat.Dispose();
					semiTransBrush.Dispose();
					semiTransBrush2.Dispose();
				}
				else
				{
					// This check is inside the try, so a bad overlay path reaches the caller as a
					// GarbeRexException.
					if(strImageFilePath.IndexOf("\\") < 0 || strImageFilePath.IndexOf("?") >= 0 || strImageFilePath.IndexOf("*") >= 0)
					{
						throw new ArgumentException("Error: " + strImageFilePath + " --- Invalid Path.");
					}
				
					objImage = new Bitmap(strImageFilePath);

					int nImgWidth  = objImage.Width;
					int nImgHeight = objImage.Height;

					objema = new ImageAttributes();
					ColorMap ocmap = new ColorMap();
					// The remap table turns opaque pure-green pixels of the overlay fully
					// transparent, so green can serve as a background colour that is dropped.
					ocmap.OldColor = Color.FromArgb(255,0,255,0);
					ocmap.NewColor = Color.FromArgb(0,0,0,0);
					ColorMap[] ocmaps= { ocmap };
					objema.SetRemapTable(ocmaps, ColorAdjustType.Bitmap);
					
					// The identity matrix with 0.30 in the alpha row scales every overlay pixel's
					// alpha to 30 percent and leaves its colour unchanged.
					float[][] fcolorMatrixElements = { 
															 new float[] {1, 0, 0, 0, 0},
															 new float[] {0, 1, 0, 0, 0},
															 new float[] {0, 0, 1, 0, 0},
															 new float[] {0, 0, 0, 0.30f, 0},
															 new float[] {0, 0, 0, 0, 1}
														 };

					ColorMatrix ocm = new ColorMatrix(fcolorMatrixElements);
			
			        objema.SetColorMatrix(ocm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

					int posX = 0;
					int posY = 0;

					// Negative offsets align the overlay to the right or bottom edge. A 100-wide
					// overlay with PosX -10 on an 800-wide image is placed at 800 - 100 - 10 =
					// 690, ending 10 pixels from the edge.
					if(PosX.ToString().StartsWith("-")) 
					{ 
						posX = imgWidth - nImgWidth + PosX;
					}
					else
					{
						posX = PosX;
					}

					if(PosY.ToString().StartsWith("-")) 
					{ 
						posY = imgHeight - nImgHeight + PosY;
					}
					else
					{
						posY = PosY;
					}

					objGraphics.DrawImage(objImage, new Rectangle(posX, posY, nImgWidth, nImgHeight), 0, 0, nImgWidth, nImgHeight, GraphicsUnit.Pixel, objema);
					
				}

				if((File.Exists(strSavedPath))) 
				{
					if(bOverwrite == true)
					{
						File.Delete(strSavedPath);
					}
					else
					{
						string fName   = string.Empty;
						string fExt	   = string.Empty;

						int nPos = strSavedPath.LastIndexOf(".");

						if(nPos > 0) 
						{
							fName = strSavedPath.Substring(0, nPos);
							fExt  = strSavedPath.Substring(nPos);
						}
						else
						{
							fName = strSavedPath;
							fExt  = string.Empty;
						}
					
						int nIndex = 0;

						do
						{
							strSavedPath = fName + "(" + nIndex + ")" + fExt;
							if(!(File.Exists(strSavedPath))) break;
							nIndex++;
						}
						while(true);
					}
				}

				// The output is always JPEG at the source's dimensions, even when strSavedPath
				// names another extension.
				objBmp.Save(strSavedPath, ImageFormat.Jpeg);

				SavedFileName = strSavedPath.Substring(strSavedPath.LastIndexOf("\\") + 1);

				return strSavedPath;
			}
			catch (Exception e)
			{
				throw new GarbeRexException(e.Message);
			}
			finally
			{
				// Runs on both success and failure, releasing whichever objects were created
				// before the point reached.
				if(img != null) img.Dispose();
				if(objBmp != null) objBmp.Dispose();
				if(objGraphics != null) objGraphics.Dispose();
				if(objImage != null) objImage.Dispose();
				if(objema != null) objema.Dispose();
			}
		}
	}
}
