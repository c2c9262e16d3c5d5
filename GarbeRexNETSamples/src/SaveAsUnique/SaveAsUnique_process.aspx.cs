using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using GarbeRex.NET;

namespace GarbeRexNETSamples.SaveAsUnique {
	/// <summary>
	/// Saves the upload to the temp directory with timestamp naming turned off.
	/// </summary>
	public class SaveAsUnique_process : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			// FileSaveOption(false) drops the timestamp that keeps saved names apart. Two uploads
			// with the same file name then target the same file, and what happens then is up to
			// FileUpload.
			using (GarbeRex.NET.FileUpload fileupload = new GarbeRex.NET.FileUpload())
			{
				//use the Save(false) to avoid the timestamp filename and save to your temp directory
				string fullfilename = fileupload.GetSingleFileElement().Save(new FileSaveOption(false));
				Response.Write("<b>Upload successfully !!</b><br><br>");
				Response.Write("LastSavedFileName(Server) :"+Server.HtmlEncode(fileupload.GetSingleFileElement().LastSavedFileName)+"<br>");
				Response.Write("Original Path (Client) :"+Server.HtmlEncode(fileupload.GetSingleFileElement().FullName)+"<br>");
				// fullfilename is the path Save returned. It is written HTML-encoded like the
				// client values.
				Response.Write("Uploaded Path (Server) :"+Server.HtmlEncode(fullfilename)+"<br>");
				Response.Write("File Length :"+fileupload.GetSingleFileElement().FileLength+" byte(s)<br>");
				Response.Write("File MimeType : </td><td>"+Server.HtmlEncode(fileupload.GetSingleFileElement().MimeType));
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
