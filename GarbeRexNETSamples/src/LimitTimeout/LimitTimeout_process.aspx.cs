using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using GarbeRex.NET;

namespace GarbeRexNETSamples.LimitTimeout {
	/// <summary>
	/// Saves one uploaded file after raising the script timeout for this request.
	/// </summary>
	public class LimitTimeout_process : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
            // ScriptTimeout is raised inside the block and before Save, so the 1200-second limit
            // already applies while the file is written. Moving it after Save leaves the save
            // under the default timeout.
            using (GarbeRex.NET.FileUpload fileupload = new GarbeRex.NET.FileUpload())
            {
                //set upload timeout to 1200 seconds (20 minutes)
                Server.ScriptTimeout = 1200;
                //Use Save Method to save the upload file
                //FileUpload will rename your upload file to unique filename 
                //with a timestamp and save to your temp directory
                //ex: c:\temp\20040517151555_0Sample.jpg
                string fullfilename = fileupload.GetSingleFileElement().Save();

                // Only fullfilename comes from Save. The other values are read back from the same
                // file element.
                Response.Write("<b>Upload successfully !!</b><br><br>");
                Response.Write("LastSavedFileName(Server) :" + Server.HtmlEncode(fileupload.GetSingleFileElement().LastSavedFileName) + "<br>");
                Response.Write("Original Path (Client) :" + Server.HtmlEncode(fileupload.GetSingleFileElement().FullName) + "<br>");
                Response.Write("Uploaded Path (Server) :" + Server.HtmlEncode(fullfilename) + "<br>");
                Response.Write("File Length :" + fileupload.GetSingleFileElement().FileLength + " byte(s)<br>");
                Response.Write("File MimeType : </td><td>" + Server.HtmlEncode(fileupload.GetSingleFileElement().MimeType));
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
