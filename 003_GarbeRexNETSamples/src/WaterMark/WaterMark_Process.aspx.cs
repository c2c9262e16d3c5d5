using System;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


using GarbeRex.NET;

namespace GarbeRexNETSamples.WaterMark
{
	public class WaterMark_Process : System.Web.UI.Page
	{

		private void Page_Load(object sender, System.EventArgs e)
		{
			using(FileUpload fileUpload = new FileUpload())
			{
				// ImageProcessing : 
				// SetSourceFile(ImagePath)를 이용하여 사용자의 
				// 이미지 파일이 실제 이미지타입과 일치하지 않으면 False 값 반환
				
				//ImageProcessing 생성
				GarbeRex.NET.ImageProc ImageProcessing = new GarbeRex.NET.ImageProc();
	
				if (ImageProcessing.SetSourceFile(fileUpload.TempFilePath))
				{

					string strWaterMarkFilePath = "/GarbeRexNETProSamples/ImageProc/WaterMark/watermark.bmp";

					string strFileName;

					int nPoint = fileUpload.FileName.LastIndexOf(".");
					if (nPoint > 0)
						strFileName = fileUpload.FileName.Substring(0, nPoint);
					else
						strFileName = fileUpload.FileName;

					string strTemp_FilePath = fileUpload.TempFilePath;
					//이미지 워터마크 이미지 저장
					string strImageWaterMark_FilePath = ImageProcessing.SaveAsWaterMarkImage(
						// 원본_파일_경로 ,워터마크이미지_파일_경로 ,저장_파일_경로 ,LEFT,TOP , 가상경로여부
						strTemp_FilePath, strWaterMarkFilePath, @"C:\temp\" + strFileName + "(image).jpg",
						-10, 10, false	
					);
					//텍스트 워터마크 저장

					//원본  이미지 문자워터마크 이미지 저장				
					string strTextWaterMark_FilePath = ImageProcessing.SaveAsWaterMarkText(
						//이미지경로, 워터마크_텍스트, 저장경로, left, top, 폰트사이즈, 폰트스타일("Regular", "Italic", "Bold"), IsSavedVirtualPath								
						strImageWaterMark_FilePath	, "PRIDANO(Developer Utopia!!!)", @"C:\temp\" + strFileName + "(text).jpg",
						0, 0, 20, "Bold", false);

					string strSavedName = ImageProcessing.SavedFileName;
	
					Response.Write("<b>Upload successfully !!</b><br><br>");
					Response.Write("Original Path (Client) :" + fileUpload.FilePath + "<br>");
					Response.Write("Image WaterMark Uploaded Path (Server) :" + strImageWaterMark_FilePath + "<br>");//server path
					Response.Write("Text WaterMark Uploaded Path (Server) :" + strTextWaterMark_FilePath + "<br>");//server path
					Response.Write("File Length :" + fileUpload.FileLength + " byte(s)<br>");
					Response.Write("File MimeType :" + fileUpload.MimeType + "<br>");
					Response.Write("Saved File Name :" + strSavedName + "<br>");
				}
				else
				{
					Response.Write("<b>Image File Mismatch!!</b><br><br>");
					Response.Write(fileUpload.FileName + ": Image File Type is mismatch");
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
