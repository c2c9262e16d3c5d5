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
	public class Upload_process : System.Web.UI.Page
	{
		private static readonly object FileIdLock = new object();

		private void Page_Load(object sender, System.EventArgs e)
		{
			using(GarbeRex.NET.FileUpload fileUpload = new GarbeRex.NET.FileUpload())
			{
				System.Data.OleDb.OleDbConnection			objOleDbConnection;								
				// Connection 개체를 선언
				if(fileUpload.GetSingleFileElement().FileName != "")
				{
					// Database Oleconnection 경로 입력공간.
					string strDBConn = @"Provider=Microsoft.Jet.OLEDB.4.0;Password="""";User ID=Admin;Data Source=C:\Program Files\Pridano\GarbeRex.NET Professional\NET1\Samples\GARBEREX.mdb";
					objOleDbConnection = new	System.Data.OleDb.OleDbConnection(strDBConn);
					// 이미지 데이터를 데이터베이스에 저장할 때 필요한 Connection 개체 생성 
					try
					{
						objOleDbConnection.Open();				
						// Connection을 엶 
						string strSQL = "SELECT filename, filesize, filedata FROM GARBEREX";		
						// 데이터셋 채우기 위한 명령 개체(Command Object) 만들기 
						System.Data.OleDb.OleDbDataAdapter objDataAdapter = new System.Data.OleDb.OleDbDataAdapter(strSQL, objOleDbConnection); 
						// ADO.NET 명령 개체 생성
						objDataAdapter.InsertCommand = new System.Data.OleDb.OleDbCommand("INSERT INTO GARBEREX(filedata, filename, filesize) VALUES (?, ?, ?)",objOleDbConnection); 				
						// 데이터 저장을 위한 파라미터 배열(parameterized CommandObject) 초기화
						objDataAdapter.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("filedata", System.Data.OleDb.OleDbType.VarBinary, 0, "filedata"));// 입력할 컬럼의 파라미터 길이
						objDataAdapter.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("filename", System.Data.OleDb.OleDbType.VarWChar, 50, "filename"));
						objDataAdapter.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("filesize", System.Data.OleDb.OleDbType.Integer, 0, System.Data.ParameterDirection.Input, false, ((System.Byte)(10)), ((System.Byte)(0)), "filesize", DataRowVersion.Current, null));				
						objDataAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;// 없는 스키마는 허용한다
						System.Data.DataSet objDataSet = new System.Data.DataSet ();// 새로금 DataSet을 초기화 
						objDataAdapter.Fill(objDataSet);// DataAdapter에 명령을 채운다
						System.Data.DataRow objDataRow = objDataSet.Tables[0].NewRow();// 테이블에 데이터로우(한줄)를 채운다.
						objDataRow[0] = fileUpload.GetSingleFileElement().FileName;
						objDataRow[1] = fileUpload.GetSingleFileElement().FileLength; 
						objDataRow[2] = System.IO.File.ReadAllBytes(fileUpload.GetSingleFileElement().TempFilePath);
						objDataSet.Tables[0].Rows.Add(objDataRow);// 데이터를 채운다.
						// 업데이트된 데이터셋을 데이터베이스로 다시 반영하여 저장된다.
						// The row is added and its number read back as one step, so another upload's row is not taken for it.
						string strFileid;
						lock (FileIdLock)
						{
							objDataAdapter.Update(objDataSet);// 데이터셋의 내용을 데이터베이스에 저장한다
							// 데이터 저장이 정상적으로 처리되면 최대고유번호를 가져온다.
							strSQL = "SELECT MAX(fileid) FROM GARBEREX"; // Database에 저장할 String
							System.Data.OleDb.OleDbDataAdapter newobjDataAdapter = new System.Data.OleDb.OleDbDataAdapter(strSQL, objOleDbConnection); 
							// 데이터셋 채우기 위한 명령 개체(Command Object) 만들기 
							System.Data.DataSet newobjDataSet = new System.Data.DataSet ();
							// 새로금 DataSet을 초기화 
							newobjDataAdapter.Fill(newobjDataSet);// 데이터어댑터 명령을 채운다
							strFileid = newobjDataSet.Tables[0].Rows[0][0].ToString();//고유번호
						}
						Response.Write("<b>Upload successfully !!</b><br><br>");
						Response.Write("Original Path (Client) : " + Server.HtmlEncode(fileUpload.GetSingleFileElement().FullName) + "<br>");
						Response.Write("Uploaded Path (Server) : Database<br>");
						Response.Write("File Length : " + fileUpload.GetSingleFileElement().FileLength + " byte(s)<br>");
						Response.Write("File MimeType : " + Server.HtmlEncode(fileUpload.GetSingleFileElement().MimeType) + "<br>");
						Response.Write("<b><a href='DownloadBlob.aspx?fileid=" + strFileid +"'>DOWNLOAD DATA!!</a></b>");
					}
					finally
					{
						objOleDbConnection.Close();				
					}
					// Connection 닫음 
						
				}
				else
					Response.Write("Upload File is Not Specified.");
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
