// ######################## DOWNLOAD BASED EXAMPLE ########################
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using GarbeRex.NET;

namespace GarbeRexNETSamples.DownloadBlob
{
	public class Download : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			System.Data.OleDb.OleDbConnection			objOleDbConnection=null;					System.Data.OleDb.OleDbDataReader			myDataReader=null;


			// 다운로드할 데이터의 대한 식물번호에 대한 인수를 가져온다.
			string strfileid  = Request.QueryString["fileid"];

			// Database Oleconnection 경로 입력공간.
			string strDBConn = @"Provider=Microsoft.Jet.OLEDB.4.0;Password="""";User ID=Admin;Data Source=C:\Program Files\Pridano\GarbeRex.NET Professional\NET1\Samples\GARBEREX.mdb";

			// 데이터베이스의 데이터를 가져오기 위해 Connection 개체를 선언
			objOleDbConnection = new	System.Data.OleDb.OleDbConnection(strDBConn);
			// 이미지 데이터를 데이터베이스에서 가져올 때 필요한 Connection 개체 생성 
			try
			{
				objOleDbConnection.Open();// Connection을 열기
				string strSQL = "SELECT filename, filesize, filedata FROM GARBEREX WHERE fileid = ?";// Fileid의 조건에 맞는 해당 이미지 데이터 생성
				// 데이터셋 채우기 위한 명령 개체(Command Object) 만들기 
				System.Data.OleDb.OleDbCommand objOleDbCommand = new System.Data.OleDb.OleDbCommand(strSQL, objOleDbConnection); 
				objOleDbCommand.Parameters.Add("fileid", System.Data.OleDb.OleDbType.Integer).Value = strfileid;

				//리턴 결과값을 SequentialAccess로 꺼내온다.
				myDataReader = objOleDbCommand.ExecuteReader(CommandBehavior.SequentialAccess);

				//리턴 결과값을 fileName에 읽어오고 데이터 리더를 닫는다
				if(myDataReader.Read()) 
				{
					string strFileName	= myDataReader.GetString(0);
					int nFileSize		= myDataReader.GetInt32(1);

					using(FileDownload fileDownload = new FileDownload())				
					{
						fileDownload.Download(myDataReader, 2, strFileName);
					}

				}
			}
			finally
			{
				if(myDataReader != null) myDataReader.Close();// 데이터 읽기의 끝을 표시한다
				objOleDbConnection.Close();// DB 연결을 닫는다	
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
