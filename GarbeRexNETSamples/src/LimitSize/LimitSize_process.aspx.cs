using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using GarbeRex.NET;

namespace GarbeRexNETSamples.LimitSize {
	/// <summary>
	/// Handles the upload post and saves the file only when it is within the size limit.
	/// </summary>
	public class LimitSize_process : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
            using (GarbeRex.NET.FileUpload fileupload = new GarbeRex.NET.FileUpload())
            {
                //limit file size to 1MB
                long maxFileLength = 1 * 1024 * 1024;
                // FileLength is in bytes and the limit is 1 * 1024 * 1024 = 1,048,576. A file of
                // exactly 1,048,576 bytes is still saved, and one byte more is refused.
                if (fileupload.GetSingleFileElement().FileLength > maxFileLength)
                {
                    // Nothing is saved on this branch. The link only sends the browser back to the
                    // form.
                    Response.Write("<b>Upload Aborted !!</b><br><br>");
                    Response.Write("Sorry !! File size is too large.!!<br><br>");
                    Response.Write("<a href=\"javascript:history.go(-1)\">[ back ]</a>");
                }
                else
                {
                    //Use Save Method to save the upload file
                    //FileUpload will rename your upload file to unique filename 
                    //with a timestamp and save to your temp directory
                    //ex: c:\temp\20040517151555_0Sample.jpg
                    string fullfilename = fileupload.GetSingleFileElement().Save();
                    Response.Write("<b>Upload successfully !!</b><br><br>");
                    // Names and the MIME type are HTML-encoded before being written. FileLength is
                    // a number and is written as is.
                    Response.Write("LastSavedFileName(Server) :" + Server.HtmlEncode(fileupload.GetSingleFileElement().LastSavedFileName) + "<br>");
                    Response.Write("Original Path (Client) :" + Server.HtmlEncode(fileupload.GetSingleFileElement().FullName) + "<br>");
                    Response.Write("Uploaded Path (Server) :" + Server.HtmlEncode(fullfilename) + "<br>");
                    Response.Write("File Length :" + fileupload.GetSingleFileElement().FileLength + " byte(s)<br>");
                    Response.Write("File MimeType : </td><td>" + Server.HtmlEncode(fileupload.GetSingleFileElement().MimeType));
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
