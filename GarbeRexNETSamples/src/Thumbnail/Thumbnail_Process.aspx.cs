/*
 * Makes a thumbnail of an uploaded image. When the single uploaded file really is an image, its
 * temporary copy is resized to a tenth of its width and height. The result is saved as a JPEG
 * under C:\temp with the original base name. The response lists the client path, the thumbnail
 * path, the original length, the MIME type and the thumbnail's file name. A file that is not an
 * image gets only a mismatch message.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using GarbeRex.NET;

namespace GarbeRexNETSamples.Thumbnail
{
	public class Thumbnail_Process : System.Web.UI.Page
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
					string strFileName;
					// Only the last extension is cut off, so "cat.png" gives "cat". A name with no
					// dot, or with only a leading dot, is kept whole.
					int nPoint = fileUpload.GetSingleFileElement().FileName.LastIndexOf(".");
					if (nPoint > 0)
						strFileName = fileUpload.GetSingleFileElement().FileName.Substring(0, nPoint);
					else
						strFileName = fileUpload.GetSingleFileElement().FileName;
					// Integer division truncates, so a 1024×768 image gives 102×76, and any side
					// under 10 pixels gives 0.
					int nWidth = fileUpload.GetSingleFileElement().ImageWidth / 10;
					int nHeight = fileUpload.GetSingleFileElement().ImageHeight / 10;

					string strTemp_FilePath =	fileUpload.GetSingleFileElement().TempFilePath;

					string strThumbnail_FilePath = GarbeRex.NET.ImageProc.SaveImage(
//						원본_이미지 , 저장_파일_경로, JPEG
						GarbeRex.NET.ImageProc.Resize(strTemp_FilePath, new ResizingOption(nWidth, nHeight, ImageResizeUnit.Pixel, false, true)), @"C:\temp\" + strFileName + ".jpg", new ImageSaveOption());
	
					// The name is taken from the path SaveImage returns, which is also the path
					// the report shows as the server path.
					string strSavedName = System.IO.Path.GetFileName(strThumbnail_FilePath);
	
					Response.Write("<b>Upload successfully !!</b><br><br>");
					Response.Write("Original Path (Client) :" + Server.HtmlEncode(fileUpload.GetSingleFileElement().FullName) + "<br>");
					Response.Write("Uploaded Path (Server) :" + Server.HtmlEncode(strThumbnail_FilePath) + "<br>");//server path
					Response.Write("File Length :" + fileUpload.GetSingleFileElement().FileLength + " byte(s)<br>");
					Response.Write("File MimeType :" + Server.HtmlEncode(fileUpload.GetSingleFileElement().MimeType) + "<br>");
					Response.Write("Saved File Name :" + Server.HtmlEncode(strSavedName));
				}
				else
				{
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
