/*
 * Serves as a transactional COM+ base component for ASP.NET pages. The constructor captures the
 * current request's Request, Response, Server, Application and Session objects, then runs
 * CheckLicense, which reads registry values and sets the evaluation flag and expiration text. Any
 * constructor failure sets IsError, which disables the COM+ commit, and the exception is rethrown.
 * The static constructor runs once per type before the first instance is created. Dispose clears
 * the captured references only once.
 */
using System;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Net;
using Microsoft.Win32;

namespace GarbeRex.NET
{
	/// <summary>
	/// Summary description for Base.
	/// </summary>
	/// 
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Transaction(TransactionOption.Required)]
	[SecurityRole("FileUploadRole", SetEveryoneAccess=true)]
	[Guid("90ECC396-C4E2-4fb1-94D1-A93511FF70B5"), ComVisible(true),
		ComponentAccessControl(true)]	
	public class Base : ServicedComponent
	{
		//Version
		protected const string PRODUCTVERSION = "3.6.2.0";

    //Buffer Size
    protected const int SBUFFERSIZE = 16384;
    protected const int LBUFFERSIZE = 65536;

    //Progress ID
    protected const int MAXPROGRESSID = 100000;
		
		//ASP.NET Objects
		internal HttpRequest          _Request;
		internal HttpResponse         _Response;
		internal HttpServerUtility    _Server; 
		internal HttpApplicationState _Application; 
		internal HttpSessionState     _Session; 
		/// <summary>
		/// Set through IsError rather than directly, so that a true value also disables the COM+
		/// transaction commit.
		/// </summary>
		internal bool                 _isError;
		/// <summary>
		/// A missing session is not an error; this only records whether HttpContext.Current.Session
		/// was available.
		/// </summary>
		internal bool                 _enableSession;
		
		//Bool Flag for Disposed Object
    private bool Disposed = false;
		
		//License
		protected bool EVALVERSION = true;
		/// <summary>
		/// Stays empty until CheckLicense matches a key. It then holds "Unlimited" for a full key,
		/// or a short date string for a trial key.
		/// </summary>
		protected string _expirationDate = String.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="Base"></see> class.
    /// </summary>
    public Base()
    {
      _isError = false;
		
			try
			{
				// When there is no current HTTP request, HttpContext.Current is null, so this
				// throws NullReferenceException, which the catch below handles like the explicit
				// checks.
				_Request = HttpContext.Current.Request;
				if (_Request == null)
					throw new GarbeRexException("Failed to get ASP.NET Request object reference.");

				_Response = HttpContext.Current.Response;
				if (_Response == null)
				  throw new GarbeRexException("Failed to get ASP.NET Response object reference.");

				_Server = HttpContext.Current.Server;
				if (_Server == null)
					throw new GarbeRexException("Failed to get ASP.NET Server object reference.");

				_Application = HttpContext.Current.Application;
				if (_Application == null)
					throw new GarbeRexException("Failed to get ASP.NET Application object reference.");

				_Session = HttpContext.Current.Session;
				if (_Session == null)
				{
          _enableSession = false;
        }
        else
        {
         _enableSession = true;
        }
				
				// Runs only after every context object has been captured, so a license failure
				// still marks the instance as errored through the catch.
				if (CheckLicense() == false) 
				{
					throw new GarbeRexException ("This Evaluation Version was expired.You can either download new Evaluation Version or purchase the Registered Version from GarbeRex Site (http://www.vendor.example).");
				}
			}
			catch (Exception e)
			{
				// Setting IsError to true calls ContextUtil.DisableCommit, so the surrounding
				// transaction cannot commit.
				IsError = true;
				throw e;
			}
		}
		
		//License
		protected bool CheckLicense() 
		{
			// Stays false when the registry key is absent, when any of PID, SN or AuthKey is
			// missing, or when neither the full-key nor the trial-key comparison matches.
			bool bResult = false;
			MD5 MD5Hash = null;
			byte[] HashedBytes;
			byte[] UniBytes = null;
			char c;
			
			RegistryKey RKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\PRIDANO\\GarbeRexNETPro");
			if (RKey != null) 
			{
				if ((RKey.GetValue("PID") != null) && (RKey.GetValue("SN") != null) && (RKey.GetValue("AuthKey") != null)) 
				{
					string AuthKey = RKey.GetValue("AuthKey").ToString().Trim();
					string PID = RKey.GetValue("PID").ToString().Trim();
					string SN = RKey.GetValue("SN").ToString().Trim();
					string MachineName = System.Environment.MachineName;
						
					MD5Hash = MD5.Create();
					UnicodeEncoding UE = new UnicodeEncoding();
					// The machine name is part of the hash input, so a key matches only on the
					// machine whose name was used to produce it.
					UniBytes = UE.GetBytes(PID + SN + MachineName + PID + SN + MachineName);
					HashedBytes = MD5Hash.ComputeHash(UniBytes);
						
					string strHashKey = "";
					// Each of the 16 MD5 bytes becomes an uppercase letter 'A' + byte % 26. For
					// example, byte 200 gives 200 % 26 = 18, which is 'S'.
					for (int i=0; i < 16; i++) 
					{
						c = (char)(65 + HashedBytes[i] % 26) ;
						strHashKey += c;
					}

					// An exact, case-sensitive comparison against the trimmed stored AuthKey.
					if (strHashKey == AuthKey) 
					{
						bResult = true;
						EVALVERSION = false;
						_expirationDate = "Unlimited";
					}
					else 
					{
						// check for evaluation : 30 days trial
						for (int i = 0; i < 30; i++) 
						{
							// Tries today and each of the previous 29 days. A match at i = 5
							// yields an expiration date 25 days from now, because dt is five days
							// back plus 30.
							DateTime dtToday = System.DateTime.Now;
							DateTime dt = dtToday.AddDays(-i);
							
							DateTime dtToday2 = System.DateTime.Now;
							DateTime dt2 = dtToday2.AddDays(-i);
							string day = dt2.ToString("yyyyMMdd");

							MD5Hash =  MD5.Create();
							UniBytes = new UnicodeEncoding().GetBytes(day + "GARBEREXNETPROFESSIONALExpireDate");
							HashedBytes = MD5Hash.ComputeHash(UniBytes);

							string strHashKey2 = "";
              
							for (int j=0; j < 16; j++) 
							{
								c=(char)(65 + HashedBytes[j] % 26) ;
								strHashKey2 += c;
							}

							if (strHashKey2 == AuthKey) 
							{
								bResult = true;
								EVALVERSION = true;
								_expirationDate = dt.AddDays(30).ToShortDateString();
								break;
							}
						}
					} // evalution
				}
				// Reached whether or not any values matched, so the key handle is closed on both
				// paths.
				RKey.Close();
			}
			return bResult;
		}

		/// <summary>
		/// Runs once before the first use of the type. An exception thrown from here reaches
		/// callers wrapped in a TypeInitializationException.
		/// </summary>
		static Base() 
		{
			Microsoft.Win32.RegistryKey RKey;
			
			try 
			{
				RKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\PRIDANO\\GarbeRexNETPro");
				
				if (RKey != null) 
				{					
					// A missing PID value makes ToString throw NullReferenceException, which the
					// catch below swallows unless the message test matches.
					string PID = RKey.GetValue("PID").ToString();

					if(PID != "PRIDANO")
					{
						string strServerName = System.Environment.MachineName;
						string strURL = System.Web.HttpContext.Current.Request.ServerVariables["SERVER_NAME"].ToString();
						
						// set an outgoing request to track installation
						// by site

						HttpWebRequest myHttpWebRequest = (HttpWebRequest) WebRequest.Create("http://www.vendor.example/GartefenNetProSetup.asp?Type=2&PID=" + PID + "&Ver=3.5&Host=" + strServerName + "&Url=" + strURL) ;

						// set the timeout to 3 seconds
						myHttpWebRequest.Timeout = 3000;
						// With the 3000 ms timeout, a slow or failed request throws WebException
						// into the catch instead of blocking indefinitely.
						myHttpWebRequest.GetResponse();
					}
				}
			}
			catch (Exception e)
			{
				// IndexOf returns -1 when the message has no "(", which makes startpos 0. For the
				// message "Error (610)", "(" is at index 6, so startpos is 7.
				int startpos = e.Message.IndexOf("(") + 1;
				
				if (e.Message.Substring(startpos, 3) == "610")
				{
					throw new GarbeRexException("Invalid License. Failed to upload");
				}
			}
		}

		//Methods

		/// <summary>
    /// reqests to close the current component.
    /// </summary>
    public void Close()
    { 
      // Lets callers release the component explicitly, without going through IDisposable.
      Dispose();
    }
    
    /// <summary>
    /// Releases the resources associated with the <see cref="Base"></see> class.
    /// </summary>
    /// <param name="disposing"><b>true</b> if disposing; otherwise <b>false</b>.</param>
    /// <seealso cref="Base.Close"></seealso>
    protected override void Dispose(bool disposing) 
    {
      // Makes repeated Close or Dispose calls no-ops after the first one.
      if (Disposed == false)
      {
        Disposed = true;
        _Request = null;
        _Response = null;
        _Server = null;
        _Application = null;
        _Session = null;
        base.Dispose(disposing);
      }
    }

		/// <summary>
		/// boolean flag that indicates whether the current caller is in the 
		/// application-defined FileUploadRole
		/// </summary>
		public bool IsCallerInRole()
		{
			// Returns false whenever COM+ security is disabled, whatever the caller's actual role.
			if (System.EnterpriseServices.ContextUtil.IsSecurityEnabled)
			{
				if (ContextUtil.IsCallerInRole("FileUploadRole") == true)
					return true;
			}
			return false;
		}

		/// <summary>
		/// returns the user account name of the caller (Domain\User)  
		/// </summary>
		public string	WhoIsCaller()
		{
			if (System.EnterpriseServices.ContextUtil.IsSecurityEnabled)
			{	
				SecurityCallContext context = SecurityCallContext.CurrentCall;
				return context.DirectCaller.AccountName;
			}
			return "Unknown caller (Security is not enabled)";
		}

    /// <summary>
    /// boolean flag that flags if there was an error (i.e. exception thrown)
    /// </summary>
    internal bool IsError 
    {
      get 
      {
        return _isError;
      }
      set
      {
        _isError = value;
        // Only a true value touches the transaction; setting false afterwards does not re-enable
        // the commit.
        if (value == true)
          ContextUtil.DisableCommit();
      }
    }
		/// <summary>
		/// Reflects the evaluation flag as last set by CheckLicense; it is false only after a
		/// full-key match.
		/// </summary>
		internal bool IsEvalVersion
		{
			get 
			{
				return EVALVERSION;
			}
		}
		internal string BaseExpirationDate
		{
			get
			{
				return _expirationDate;
			}
		}
	}
}
