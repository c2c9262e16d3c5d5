using System;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using GarbeRex.NET;

namespace GarbeRexNETSamples.NewProgress
{
	/// <summary>
	/// Exposes the current upload progress as public fields for the page markup to read.
	/// </summary>
	public class ShowProgress : System.Web.UI.Page
	{
		/// <summary>
		/// TransferSize and TotalSize hold whole megabytes: bytes / 1048576, rounded half to even.
		/// For example, 3670016 bytes is 3.5, which shows as 4, and 2.5 shows as 2.
		/// </summary>
		public int TransferSize;
		public int Percent;
		public int TimeElapsed;
		public int TimeLeft;
		public int TotalSize;
		public int BytesPerSec;
		public bool isUploadClosed;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Every value is copied into a field before the Progress object is disposed at the end
			// of the block.
			using(GarbeRex.NET.Progress prProgress = new GarbeRex.NET.Progress())
			{

// Transfer Size
				TransferSize = (int)Math.Round(prProgress.TransferSize / 1048576.0);
// Percent :	0-100
				Percent = prProgress.Percent;
// Time Elapsed
				TimeElapsed = prProgress.TimeElapsed;
// Time Left
				TimeLeft = prProgress.TimeLeft;
// Total Size
				TotalSize = (int)Math.Round(prProgress.TotalSize / 1048576.0);
// Bytes/S
				BytesPerSec = prProgress.BytesPerSec;
// Progress closed flag
				isUploadClosed = prProgress.IsUploadClosed;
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
