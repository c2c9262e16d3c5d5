/*
 * Reports on an uploaded image before keeping it. When the single uploaded file's contents are an
 * image, GarbeRex.NET.ImageProc.GetImage supplies its size, pixel format and resolution, and
 * GetMetadata supplies a fixed set of metadata tags. Both read the temporary upload file. Only
 * after that is the file saved and its upload details printed. A file that is not an image is
 * never saved, and the response just names the mismatch.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using GarbeRex.NET;

namespace GarbeRexNETSamples.ImageProc.ImageFileInfo
{
	public class ImageFileInfo_Process : System.Web.UI.Page
	{

		private void Page_Load(object sender, System.EventArgs e)
		{
			using(GarbeRex.NET.FileUpload fileUpload = new GarbeRex.NET.FileUpload())
			{
				// ImageProcessing : 
				// SetSourceFile(ImagePath)를 이용하여 사용자의 
				// 이미지 파일이 실제 이미지타입과 일치하지 않으면 False 값 반환

				//ImageProcessing 생성

				if (fileUpload.GetSingleFileElement().IsImage)
				{
					// GetImage and GetMetadata both read TempFilePath, and both run before Save
					// further down, so the image section describes the file as it was received.
					System.Drawing.Image image = GarbeRex.NET.ImageProc.GetImage(fileUpload.GetSingleFileElement().TempFilePath);
					Metadata metadata = GarbeRex.NET.ImageProc.GetMetadata(fileUpload.GetSingleFileElement().TempFilePath);
					Response.Write("<b>Upload successfully !!</b><br><br>");

					Response.Write("<b>Image File Information</b><br>");
					Response.Write("PixelFormat :" + image.PixelFormat + "<br>");
					Response.Write("ImageWidth :" + image.Width + "<br>");
					Response.Write("ImageHeight :" + image.Height + "<br>");
					Response.Write("HorizontalResolution :" + image.HorizontalResolution + "dpi<br>");
					Response.Write("VerticalResolution  :" + image.VerticalResolution + "dpi<br>");
					// Tag values are text taken from inside the uploaded file, so each one is
					// HTML-encoded before it is written. The numeric image properties above are
					// written as they are.
					Response.Write("MDDocumentName :" + Server.HtmlEncode(metadata.GetTagString(ImageMetaDataPropertyTagIds.DocumentName)) + "<br>");
					Response.Write("MDImageDescription :" + Server.HtmlEncode(metadata.GetTagString(ImageMetaDataPropertyTagIds.ImageDescription)) + "<br>");
					Response.Write("MDEquipMake :" + Server.HtmlEncode(metadata.GetTagString(ImageMetaDataPropertyTagIds.EquipMake)) + "<br>");
					Response.Write("MDEquipModel :" + Server.HtmlEncode(metadata.GetTagString(ImageMetaDataPropertyTagIds.EquipModel)) + "<br>");
					Response.Write("MDSoftwareUsed :" + Server.HtmlEncode(metadata.GetTagString(ImageMetaDataPropertyTagIds.SoftwareUsed)) + "<br>");
					Response.Write("MDDateTime :" + Server.HtmlEncode(metadata.GetTagString(ImageMetaDataPropertyTagIds.DateTime)) + "<br>");
					Response.Write("MDArtist :" + Server.HtmlEncode(metadata.GetTagString(ImageMetaDataPropertyTagIds.Artist)) + "<br>");
					Response.Write("MDExifShutterSpeed :" + Server.HtmlEncode(metadata.GetTagString(ImageMetaDataPropertyTagIds.ExifShutterSpeed)) + "<br>");
					Response.Write("MDExifExposureTime :" + Server.HtmlEncode(metadata.GetTagString(ImageMetaDataPropertyTagIds.ExifExposureTime)) + "<br>");
					Response.Write("MDExifFNumber :" + Server.HtmlEncode(metadata.GetTagString(ImageMetaDataPropertyTagIds.ExifFNumber)) + "<br><br>");

					// Save is reached only for files that passed the IsImage check. The path it
					// returns is what the report shows as the server path.
					string saveName = fileUpload.GetSingleFileElement().Save();
					Response.Write("<b>File Upload Information</b><br>");
					Response.Write("Original Path (Client) :" + Server.HtmlEncode(fileUpload.GetSingleFileElement().FullName) + "<br>");
					Response.Write("Uploaded Path (Server) :" + Server.HtmlEncode(saveName) + "<br>");//server path
					Response.Write("File Length :" + fileUpload.GetSingleFileElement().FileLength + " byte(s)<br>");
					Response.Write("File MimeType :" + Server.HtmlEncode(fileUpload.GetSingleFileElement().MimeType) + "<br>");
				}
				else
				{
					// For a mismatch nothing is read or saved, and only the HTML-encoded client
					// file name is echoed.
					Response.Write("<b>Image File Mismatch!!</b><br><br>");
					Response.Write(Server.HtmlEncode(fileUpload.GetSingleFileElement().FileName) + ": Image File Type is mismatch");
				}
			}
		}

		#region Web Form 디자이너에서 생성한 코드
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 이 호출은 ASP.NET Web Form 디자이너에 필요합니다.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 디자이너 지원에 필요한 메서드입니다.
		/// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
