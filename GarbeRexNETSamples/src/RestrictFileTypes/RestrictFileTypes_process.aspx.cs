/*
 * Accepts an upload from form field file1 only when both its client-declared MIME type and the
 * ImageFormat the library reports say JPEG or GIF. An accepted file is saved and reported with its
 * format, width and height. A rejected one gets an abort message with a back link and nothing is
 * saved.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using GarbeRex.NET;

namespace GarbeRexNETSamples.RestrictFileTypes {
	public class RestrictFileTypes_process : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
            using (GarbeRex.NET.FileUpload fileupload = new GarbeRex.NET.FileUpload())
            {
                //limit upload image file to *.JPG and *.GIF only: the declared type and the decoded format
                string mimetype = fileupload.GetFileElement("file1").MimeType;
                System.Drawing.Imaging.ImageFormat format = fileupload.GetFileElement("file1").ImageFormat;

                // Both tests must pass. For example, a file sent as image/gif whose ImageFormat is
                // Png passes the MIME test but fails the format test. A null ImageFormat makes
                // both Equals calls return false, so the file is rejected. image/pjpeg is listed
                // beside image/jpeg because some browsers send that form for JPEG files.
                if (((mimetype == "image/pjpeg") || (mimetype == "image/jpeg") || (mimetype == "image/gif"))
                    && (System.Drawing.Imaging.ImageFormat.Jpeg.Equals(format) || System.Drawing.Imaging.ImageFormat.Gif.Equals(format)))
                {
                    string fullfilename = fileupload.GetSingleFileElement().Save();
                    Response.Write("<b>Upload successfully !!</b><br><br>");
                    Response.Write("LastSavedFileName(Server) :" + Server.HtmlEncode(fileupload.GetSingleFileElement().LastSavedFileName) + "<br>");
                    Response.Write("Original Path (Client) :" + Server.HtmlEncode(fileupload.GetSingleFileElement().FullName) + "<br>");
                    Response.Write("Uploaded Path (Server) :" + Server.HtmlEncode(fullfilename) + "<br>");
                    Response.Write("File Length :" + fileupload.GetSingleFileElement().FileLength + " byte(s)<br>");
                    Response.Write("File MimeType : </td><td>" + Server.HtmlEncode(fileupload.GetSingleFileElement().MimeType) + "<br>");
                    // Format, width and height are reported only on this branch, where the format
                    // has already matched JPEG or GIF.
                    Response.Write("<b>Image Format : </b>" + fileupload.GetSingleFileElement().ImageFormat + "<br>");
                    Response.Write("<b>Image Width : </b>" + fileupload.GetSingleFileElement().ImageWidth + "<br>");
                    Response.Write("<b>Image Height : </b>" + fileupload.GetSingleFileElement().ImageHeight);
                }
                else
                {
                    // Nothing is saved on this branch, but fileupload is still disposed when the
                    // using block ends.
                    Response.Write("<b>Upload Aborted !!</b><br><br>");
                    Response.Write("Sorry !! You can upload only .JPG or .GIF file.<br><br>");
                    Response.Write("<a href=\"javascript:history.go(-1)\">[ back ]</a>");
                }
            }
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
