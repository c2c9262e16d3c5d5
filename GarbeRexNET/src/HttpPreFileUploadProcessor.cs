/*
 * Intercepts a multipart/form-data request before ASP.NET parses its body. Each uploaded file's
 * bytes are copied into a numbered temporary file on disk, and a much smaller substitute body is
 * built in which each file's content is replaced by one line naming its temp file. FileUploadProc
 * drives the work: it loads the configuration and pulls the raw body line by line through
 * HttpWorkerRequestReader, which serves the preloaded part first and then calls ReadEntityBody.
 * Headers, field values and boundaries are appended to a DummyEntityBody, which reflection then
 * writes into the worker request's non-public content fields. Any exception closes the open temp
 * file, deletes the temp files created so far and is rethrown.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;       
using System.Web;
using System.IO;
using System.Text;
using System.Data;
using System.Threading;

namespace GarbeRex.NET
{
	internal class HttpPreFileUploadProcessor
	{
		private bool            _enableLargeFileUpload;
		private string          _defaultPath;
		private int             _maxRequestLength;
		private int             _maxFileLength;
		/// <summary>
		/// Set on the first FileUploadProc call, so later calls on the same instance return at
		/// once.
		/// </summary>
		private bool            _isFileUploadProcessed;
		/// <summary>
		/// Full paths of every temp file created, so that DeleteAllTempFiles can remove them when
		/// processing fails.
		/// </summary>
		private StringCollection _tempFilenameCollection;

		/// <summary>
		/// These defaults do not last: FileUploadProc replaces all four settings from configuration
		/// before any of them is read.
		/// </summary>
		public HttpPreFileUploadProcessor()
		{
			_enableLargeFileUpload = false;
			_defaultPath           = @"C:\";
			_maxRequestLength      = 4*1024;
			_maxFileLength         = 4*1024;
			_isFileUploadProcessed = false;
			_tempFilenameCollection = new StringCollection();
		}

		/// <summary>
		/// Does nothing unless enableLargeFileUpload is true and the body length is nonzero and at
		/// most maxFileLength*1024 bytes. The body is walked line by line. A Content-Disposition
		/// line starts a part. A field part is copied up to its boundary. A file part has its two
		/// following header lines copied and its data streamed to disk. The worker request is
		/// rewritten only after the whole body has been read, so the lengths it is given match
		/// everything appended.
		/// </summary>
		public void  FileUploadProc(HttpApplication application)
		{
			FileStream  fs         = null;
			try
			{
				// ===============================
				// Process Only First Request
				// ===============================
				if (!_isFileUploadProcessed)
				{
					// The flag is per instance, so only the first call on an object does any work,
					// even when that call returns early below.
					_isFileUploadProcessed = true;
				}
				else
				{
					return;
				}            

				// ==============================
				// Get Configuration Settings
				// ==============================
				HttpContext  context  = application.Context;
				// Settings are reloaded from configuration here, so the constructor defaults never
				// reach the checks below.
				GetConfigurationSettings(application);

				// When large uploads are disabled, the body is left unread and the request
				// untouched.
				if (!_enableLargeFileUpload)
					return;

 
				HttpRequest  request  = context.Request;
				if (request == null)
					throw new GarbeRexException("Failed to get ASP.NET Request object reference.");


				HttpResponse response = context.Response;
				if (response == null)
					throw new GarbeRexException("Failed to get ASP.NET Response object reference.");
                        

				// HttpContext exposes its HttpWorkerRequest only through a non-public instance
				// property, so it is fetched by reflection. Both the reader and the final field
				// rewrite work on this object.
				PropertyInfo propertyInfo = context.GetType().GetProperty("WorkerRequest", 
					BindingFlags.NonPublic | BindingFlags.Instance);
					HttpWorkerRequest workerRequest = (HttpWorkerRequest)propertyInfo.GetValue(
						context, null);

				int     contentLength       = request.ContentLength;
				string  contentType         = request.ContentType;
				// An empty body has nothing to split, so the request is left untouched.
				if (contentLength == 0)
					return;

				// ===========================================
				// Requests larger than MaxFileLength(KB)
				// are left to ASP.NET, which refuses them.
				// ===========================================

				if (contentLength > _maxFileLength*1024)
					return;         

				// ========================================
				// Valid Content Type == multipart/form-data
				// ========================================
				if (!IsValidContentType(contentType))
					throw new GarbeRexException("The encoding type of the form must be [multipart/form-data].");


				// ======================================
				// Get boundary
				// ======================================
				string  boundary     = GetBoundary(contentType);
				// The request's own encoding turns boundary and header bytes into text for the
				// string searches below.
				Encoding ContentEncoding = request.ContentEncoding;
				// A line longer than the boundary's byte count plus 8 cannot be a boundary line,
				// so only shorter lines are decoded and searched. For example, a 10-byte boundary
				// gives 18, which still fits the closing line "--" + boundary + "--" of 14 bytes.
				int     boundaryLength= ContentEncoding.GetByteCount(boundary) + 8;
                
				// ===========================================
				// Get HttpWorkerReqeust Reader
				// ===========================================
				HttpWorkerRequestReader  reader = new HttpWorkerRequestReader(workerRequest, contentLength);
				// Collects everything that will stand in for the original body. ReadLine strips
				// CRLF, so each AddData call says whether to put it back.
				DummyEntityBody      dummyEntityBody = new DummyEntityBody();
            
				while (!reader.IsEOS)
				{
					// ========================================
					// If Client was disconnected, Exit 
					// ========================================
					if (!response.IsClientConnected)
					{
						throw new GarbeRexException("The Application was disconnected");         
					}

					// ========================================
					// Read a Line to find GarbeRex cotrol 
					// ========================================
					byte[]   entityBody;
					int      bytesRead;
					bool     isFindEOL;
					// ReadLine reuses one buffer for every call, so each line is copied into the
					// substitute body before the next read.
					entityBody = reader.ReadLine(out bytesRead, out isFindEOL);
					// Lines at this level always get CRLF appended. An empty line, or null at the
					// end of the body, is recorded as a bare CRLF.
					dummyEntityBody.AddData(entityBody, bytesRead, true);

					if (bytesRead == 0)
						continue;

					// Decoding happens only after the empty-line check, because a zero-length line
					// has nothing to search.
					string curBuffer = ContentEncoding.GetString(entityBody, 0, bytesRead);
					// Only a part's Content-Disposition header starts a part. Boundary lines and
					// anything else at this level are just copied.
					if (curBuffer.IndexOf("Content-Disposition: form-data") < 0)
					{
						continue;
					}

					string nameToken;
					string filenameToken;
					bool   isFilenameToken;
					// For a field header ending in name="x", isFilenameToken stays false. A header
					// where a quote and semicolon follow the name, as in name="f";
					// filename="a.txt", sets it true.
					GetNameToken(curBuffer, out nameToken, out filenameToken, out isFilenameToken);
					if (!isFilenameToken)
					{
						// The next line, normally the blank line that ends the part headers, is
						// copied as is before the value is scanned.
						entityBody = reader.ReadLine(out bytesRead, out isFindEOL);
						dummyEntityBody.AddData(entityBody, bytesRead, true);

						// ========================================
						// Copy the field value up to the boundary
						// ========================================
						while (!reader.IsEOS)
						{
							if (!response.IsClientConnected)
							{
								throw new GarbeRexException("The Application was disconnected");
							}

							entityBody = reader.ReadLine(out bytesRead, out isFindEOL);
							// Value lines keep their real end-of-line state, so a value split at
							// the reader's 64 KB limit is rejoined without an extra CRLF.
							dummyEntityBody.AddData(entityBody, bytesRead, isFindEOL);

							// The loop ends only after the boundary line has been copied, so the
							// outer loop resumes at the next part's header.
							if (bytesRead > 0 && bytesRead <= boundaryLength)
							{
								curBuffer = ContentEncoding.GetString(entityBody, 0, bytesRead);
								if (curBuffer.IndexOf(boundary) >= 0)
									break;
							}
						}
						continue;
					}


					// ========================================
					// If FilenameToken is not Empty, 
					// It shall be GarbeRex cotrol
					// ========================================
					entityBody = reader.ReadLine(out bytesRead, out isFindEOL);
					// These two reads take what normally follows a file part's header, the
					// Content-Type line and the blank line, and copy both unchanged.
					dummyEntityBody.AddData(entityBody, bytesRead, true);
					entityBody = reader.ReadLine(out bytesRead, out isFindEOL);
					dummyEntityBody.AddData(entityBody, bytesRead, true);

					// No temp file is made for an empty filename. The one line read below, the
					// part's empty content, is copied, and the outer loop then takes the boundary.
					if (filenameToken == "")
					{
						// ========================================
						// In case of <INPUT type="FILE" ...> object,
						// It shall not be submitted. So Filename
						// token is empty.
						// ========================================
						entityBody = reader.ReadLine(out bytesRead, out isFindEOL);
						dummyEntityBody.AddData(entityBody, bytesRead, true);
						continue;              
					}


					// ========================================
					// Processings for GarbeRex control  
					// ========================================
					if (!System.IO.Directory.Exists(_defaultPath))
						System.IO.Directory.CreateDirectory(_defaultPath);

					int  nCount = 0;
					string tmpFilename;
					while (true)
					{
						// Names are probed upward from zero until one is free, e.g. with (0) and
						// (1) taken the file becomes "GarbeRex$$(2).tmp". The file is created only
						// if it does not exist yet, so a name that another request takes between
						// the check and the create is passed over.
						tmpFilename = _defaultPath + "GarbeRex$$(" + nCount + ").tmp";
						if (!File.Exists(tmpFilename))
						{
							try
							{
								fs = new FileStream(tmpFilename, FileMode.CreateNew, FileAccess.Write);
								break;
							}
							catch (IOException)
							{
								// Any other I/O failure, where the name is still free, is rethrown
								// to the outer catch.
								if (!File.Exists(tmpFilename))
									throw;
							}
						}
						nCount++;
					}

					// The name is recorded before any data is written, so a failure partway
					// through the file still lets DeleteAllTempFiles remove it.
					_tempFilenameCollection.Add(tmpFilename);

					// This line replaces the file's bytes in the substitute body, so the part's
					// content there becomes the temp file path.
					curBuffer = "Uploaded Temporary File : " + tmpFilename;
					entityBody = ContentEncoding.GetBytes(curBuffer);
					dummyEntityBody.AddData(entityBody, entityBody.Length, true);

					// ========================================
					// Read First Block, And process
					// an empty line between a header and data
					// ========================================
					entityBody = reader.ReadLine(out bytesRead, out isFindEOL);
					// isPrevEOL records whether the last data line ended in CRLF. That CRLF is
					// written only when another data line follows, so the one before the closing
					// boundary never reaches the file. For example, lines "A" and "B" followed by
					// the boundary give a file holding A, CR, LF, B.
					bool  isPrevEOL = isFindEOL;

					if (bytesRead > 0)
						fs.Write(entityBody, 0, bytesRead);

					// ========================================
					// Read Blocks
					// ========================================
					while (!reader.IsEOS)
					{
						// ========================================
						// If Client was disconnected, Exit 
						// ========================================
						if (!response.IsClientConnected)
						{
							throw new GarbeRexException("The Application was disconnected");        
						}

						entityBody = reader.ReadLine(out bytesRead, out isFindEOL);

						// The boundary check comes before the pending CRLF is written, which is
						// what keeps that CRLF out of the file.
						if (bytesRead > 0 && bytesRead <= boundaryLength)
						{
							curBuffer = ContentEncoding.GetString(entityBody, 0, bytesRead);
							if (curBuffer.IndexOf(boundary) >= 0)
							{
								// Of a file part's body, only its boundary line goes into the
								// substitute body. The data lines go only to disk.
								dummyEntityBody.AddData(entityBody, bytesRead, true);
								break;
							}
						}

						if (isPrevEOL)
						{
							fs.WriteByte(13);  // CR
							fs.WriteByte(10);  // LF
						}

						isPrevEOL = isFindEOL;
						if (bytesRead > 0)
							fs.Write(entityBody, 0, bytesRead);
					}

					// The stream is closed and cleared for each file, so the catch below closes
					// only a stream still open, and the next file part opens its own.
					fs.Close();
					fs = null;
				}

				// ==========================
				// Modify Reader's Variable
				// ==========================
				Type  workerRequestType = workerRequest.GetType().BaseType.BaseType;
				// The private fields are looked up two base types above the runtime worker request
				// type, then one level up if not found there. The type that holds
				// _contentAvailLength is reused for the other three fields.
				FieldInfo fieldInfo     = workerRequestType.GetField("_contentAvailLength", 
					BindingFlags.NonPublic | BindingFlags.Instance);
				if (fieldInfo == null)
				{
					workerRequestType = workerRequest.GetType().BaseType;
					fieldInfo = workerRequestType.GetField("_contentAvailLength", 
						BindingFlags.NonPublic | BindingFlags.Instance);
				}

				// Both the available and the total content length become the substitute's Length,
				// the count of bytes added, not the larger size of the backing array.
				fieldInfo.SetValue(workerRequest, dummyEntityBody.Length);

				fieldInfo = workerRequestType.GetField("_contentTotalLength", 
					BindingFlags.NonPublic | BindingFlags.Instance);
				fieldInfo.SetValue(workerRequest, dummyEntityBody.Length);          

				// The backing array, which can be longer than Length and is zero-filled past it,
				// becomes the preloaded content, and _preloadedContentRead is set to true.
				fieldInfo = workerRequestType.GetField("_preloadedContent", 
					BindingFlags.NonPublic | BindingFlags.Instance);
				fieldInfo.SetValue(workerRequest, dummyEntityBody.EntityBody);          

				fieldInfo = workerRequestType.GetField("_preloadedContentRead", 
					BindingFlags.NonPublic | BindingFlags.Instance);
				fieldInfo.SetValue(workerRequest, true);       
			}
			catch (Exception ex)
			{
				// fs is non-null only while a temp file is being written, so a failure partway
				// through a file closes it before deletion is attempted.
				if (fs != null)
					fs.Close();
				// Every temp file from this request is removed, including ones already completed,
				// because the request fails.
				DeleteAllTempFiles();
				throw ex;
			}
		}

		/// <summary>
		/// A case-sensitive substring test, so the header may carry parameters such as the boundary
		/// after the media type.
		/// </summary>
		private bool  IsValidContentType(string contentType)
		{
			if (contentType.IndexOf("multipart/form-data") >= 0)
			{
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Takes everything after the last '=' in the Content-Type header. For example,
		/// "multipart/form-data; boundary=----xyz" yields "----xyz". An empty result, or one
		/// containing ';', is rejected with an exception.
		/// </summary>
		private string GetBoundary(string contentType)
		{
			try
			{
				int      i;
				string   boundary;
             
				i = contentType.LastIndexOf("=");
				if (i >= 0)
				{
					boundary = contentType.Substring(i+1);
					if (boundary != "" && boundary.IndexOf(";") < 0)
					{
						return boundary;
					}
					else
						throw new GarbeRexException("Invalid Boundary string. : " + boundary);
				}
				else
					throw new GarbeRexException("Boundary string Not Found.");
			}
			catch (Exception ex)
			{
				throw ex;
			}
     
		}

		/// <summary>
		/// Extracts values at fixed offsets. nameToken starts 6 characters after "name", past
		/// name=". filenameToken starts 10 after "filename", past filename=". Each ends one
		/// character before the closing quote. For name="f"; filename="a.txt" at the end of the
		/// line, this gives f and a.txt. filename="" gives k = 0 and an empty filename. If no
		/// quote-semicolon follows the name, everything up to the last character becomes the name
		/// and isFilenameToken stays false.
		/// </summary>
		private void  GetNameToken(string lineString, out string nameToken, out string filenameToken, 
			out bool isFilenameToken)
		{
			nameToken          = "";
			filenameToken      = "";
			isFilenameToken    = false;

			int   i, j, k;
			i = lineString.IndexOf("name");
			if (i >= 0)
			{
				j = lineString.IndexOf("\";", i);
				if (j < 0)
				{
					nameToken = lineString.Substring(i+6, lineString.Length-i-7);
				}
				else
				{
					isFilenameToken = true;
					j++;
					nameToken = lineString.Substring(i+6, j-i-7);

					i = j+1;
					i = lineString.IndexOf("filename", i);
					if (i >= 0)
					{
						k = lineString.Length - i -10 -1;
						if (k < 1)
						{
							filenameToken = "";
							return;
						}
						filenameToken = lineString.Substring(i+10, k);
					}
					else
					{
						// A quote-semicolon after the name with no filename clears both tokens but
						// leaves isFilenameToken true.
						nameToken     = "";
						filenameToken = "";
						return;
					}
				}
			}
		}

		/// <summary>
		/// A trailing backslash is added because temp file names are appended to _defaultPath by
		/// plain concatenation.
		/// </summary>
		private void GetConfigurationSettings(HttpApplication application)
		{
			_maxRequestLength      = GetMaxRequestLength(application);
			_maxFileLength         = GetMaxFileLength(application);
			_enableLargeFileUpload = IsEnableLargeFileUpload(application);
			_defaultPath           = GetDefaultPath(application);
			if (!_defaultPath.EndsWith(@"\"))
				_defaultPath = _defaultPath + @"\";
		}

		/// <summary>
		/// Reads MaxRequestLength through reflection from whatever object the httpRuntime section
		/// returns. Any failure, including a missing section, yields 4*1024.
		/// </summary>
		private int   GetMaxRequestLength(HttpApplication application)
		{
			try
			{
				System.Object obj = application.Context.GetSection("system.web/httpRuntime");

				// Using Reflection
				Type t = obj.GetType();
				PropertyInfo p = t.GetProperty("MaxRequestLength");
				int maxRequestLength = (Int32)p.GetValue(obj,null);
				return maxRequestLength;
			}
			catch (Exception )
			{
				return 4*1024;
			}
		}

		/// <summary>
		/// The value is in kilobytes, since FileUploadProc multiplies it by 1024. Every failure,
		/// whether a missing section, a missing key or a non-integer, surfaces as one exception
		/// whose message carries the inner one.
		/// </summary>
		private int   GetMaxFileLength(HttpApplication application)
		{
			try
			{
				System.Collections.IDictionary http = (System.Collections.IDictionary)application.Context.GetSection("garberex.net/settings");
				if (http != null)
				{
					return Int32.Parse(http["maxFileLength"].ToString());
				}
				else
					throw new GarbeRexException("<garberex.net><settings maxFileLength=...> setting is not found."); 
			}
			catch (Exception ex)
			{
				throw new GarbeRexException("<garberex.net><settings maxFileLength=...> setting is wrong. " + ex.Message);
			}
		}

		/// <summary>
		/// Parsed with bool.Parse, so only "true" or "false", ignoring case, is accepted. Any other
		/// value fails in the same way as a missing setting.
		/// </summary>
		private bool  IsEnableLargeFileUpload(HttpApplication application)  
		{
			try
			{
				System.Collections.IDictionary http = (System.Collections.IDictionary ) application.Context.GetSection("garberex.net/settings");
				if (http != null)
				{
					return bool.Parse(http["enableLargeFileUpload"].ToString());
				}
				else
					throw new GarbeRexException("<garberex.net><settings enableLargeFileUpload=...> setting is not found.");    
			}
			catch (Exception ex)
			{
				throw new GarbeRexException("<garberex.net><settings enableLargeFileUpload=...> setting is wrong. " + ex.Message);
			}
		}

		/// <summary>
		/// A value beginning with "/" is treated as a virtual path and mapped to a physical one
		/// with Server.MapPath after trimming. Any other value is used as written.
		/// </summary>
		private string GetDefaultPath(HttpApplication application)	
		{
			try
			{
				System.Collections.IDictionary http = (System.Collections.IDictionary ) application.Context.GetSection("garberex.net/settings");
				if (http != null)
				{
					string path = http["defaultPath"].ToString();
					if (path.StartsWith("/")) 
					{
						return application.Server.MapPath(path.Trim());
					}
					else
						return http["defaultPath"].ToString();
				}
				else
					throw new GarbeRexException("<garberex.net><settings defaultPath=...> setting is not found.");   
			}
			catch (Exception ex)
			{
				throw new GarbeRexException("<garberex.net><settings defaultPath=...> setting is wrong. " + ex.Message);
			}
		}

		/// <summary>
		/// Deletes each recorded temp file in order and returns how many names were processed. On
		/// the first failure it stops and returns 0. The list itself is not cleared.
		/// </summary>
		private int  DeleteAllTempFiles()
		{
			if (_tempFilenameCollection == null || _tempFilenameCollection.Count == 0)
				return 0;

			try
			{
				int  i = 0;
				for (; i<_tempFilenameCollection.Count; i++)
				{
					File.Delete(_tempFilenameCollection[i]);
				}
				return i;
			}
			catch (Exception )
			{
				return 0;
			}
		}    

		/// <summary>
		/// Splits the request body into CRLF-terminated lines without holding the whole body in
		/// memory. GetBuffer refills a 16 KB reading buffer, first from the preloaded body and then
		/// from ReadEntityBody. ReadLine copies bytes into a 64 KB output buffer until it finds
		/// CRLF or fills up. Progress figures for two monitors are updated on refills.
		/// </summary>
		internal class HttpWorkerRequestReader
		{
			// ===============================
			// Member Variables
			// ==============================
			private const int    READINGBUFFERSIZE  = 16384;     
			/// <summary>
			/// The longest piece ReadLine returns. Longer lines come back in 64 KB pieces with
			/// isFindEOL false.
			/// </summary>
			private const int    OUTBUFFERSIZE      = 65536;     

			private HttpWorkerRequest _WorkerRequest;
        
			private System.Int32   _ContentLength;

			// upload monitor
			private FileUploadMonitor  _FileUploadMonitor;
			private System.DateTime _MonitoringStartTime;

			// Progress Monitor
			private Progress		_progress;
			private System.DateTime	_progressStartTime;

			// Preloaded Entity Body Variables
			private byte[]   _PreloadedEntityBody;
			private System.Int32   _PreloadedEntityBodyLength;
			/// <summary>
			/// Bytes of the body that arrived with the request headers, and how far GetBuffer has
			/// copied from them.
			/// </summary>
			private System.Int32   _PreloadedEntityBodyPos;
        
			// Preloaded Entity Body flag
			private bool  _IsEntireEntityBodyIsPreloaded;
        
			// Unpreloaded Entity Body Variables
			private System.Int32   _UnpreloadedEntityBodyLength;
			/// <summary>
			/// The rest of ContentLength must come through ReadEntityBody. The position counts the
			/// bytes that ReadEntityBody has actually returned.
			/// </summary>
			private System.Int32   _UnpreloadedEntityBodyPos;

			// Reading Buffer Variables
			private byte[]   _ReadingBuffer;
			private System.Int32   _ReadingBufferSize;
			/// <summary>
			/// The count of valid bytes in _ReadingBuffer and the next byte ReadLine will take.
			/// Equal values mean a refill is needed.
			/// </summary>
			private System.Int32   _ReadingBufferPos;

			// Out Buffer Variables
			private byte[]   _OutBuffer;
			private System.Int32   _OutBufferSize;
			private System.Int32   _OutBufferPos;            
        
			// Reached EOS
			private bool  _IsEntireEntityBodyRead;
        
			// Processed preloaded EntityBody
			private bool  _IsPreloadedEntityBodyProcessed;
        
        
			/// <summary>
			/// The unpreloaded length is derived as contentLength minus the preloaded length. For
			/// example, 100000 bytes with 49152 preloaded leaves 50848 to read. No body bytes are
			/// read here.
			/// </summary>
			public HttpWorkerRequestReader(HttpWorkerRequest workerRequest, System.Int32 contentLength)
			{
				_WorkerRequest           = workerRequest;
				_ContentLength           = contentLength;
            
				_PreloadedEntityBody     = _WorkerRequest.GetPreloadedEntityBody();
				_PreloadedEntityBodyLength= _PreloadedEntityBody.Length;
				_PreloadedEntityBodyPos  = 0;
            
				_IsEntireEntityBodyIsPreloaded  = _WorkerRequest.IsEntireEntityBodyIsPreloaded();
        	

				_UnpreloadedEntityBodyLength = contentLength - _PreloadedEntityBodyLength;
				_UnpreloadedEntityBodyPos    = 0;

				_ReadingBuffer           = new byte[READINGBUFFERSIZE];
				_ReadingBufferSize       = 0;
				_ReadingBufferPos        = 0;
            

				_OutBuffer               = new byte[OUTBUFFERSIZE];
				_OutBufferSize           = 0;
				_OutBufferPos            = 0;

				_IsEntireEntityBodyRead  = false;
				_IsPreloadedEntityBodyProcessed = false;

				// ====================================
				// Upload Monitor
				// ====================================				
				_FileUploadMonitor       = new FileUploadMonitor();
				// Start times are taken here, so the elapsed times in GetBuffer include the time
				// between construction and the first read.
				if (_FileUploadMonitor.IsUseMonitor)
				{
					_FileUploadMonitor.InitializeProgressInfo();
					_FileUploadMonitor.Step1TotalSize = _ContentLength;
					_MonitoringStartTime     = System.DateTime.Now;
				}

				// ====================================
				// Progress Monitor
				// ====================================				
				_progress       = new Progress();
				if (_progress.IsUseMonitor)
				{
					_progress.InitializeProgressInfo();
					_progress.TotalSize = _ContentLength;
					_progressStartTime     = System.DateTime.Now;
				}
			}

			// ========================
			// IsEOS
			// ========================
			public bool  IsEOS
			{
				// True only when GetBuffer has nothing more to fetch and every buffered byte has
				// been consumed. A pending short read keeps it false.
				get
				{
					if (_IsEntireEntityBodyRead && _ReadingBufferPos == _ReadingBufferSize)
						return true;
					else
						return false;
				}
        
			}


			/// <summary>
			/// Returns the shared output buffer, whose first bytesRead bytes hold the line without
			/// its CRLF until the next call. isFindEOL says whether a CRLF ended the line. It
			/// returns null only at the end of the body with nothing gathered. When the output
			/// buffer fills at 64 KB, it returns with isFindEOL false, and the next call continues
			/// the same line.
			/// </summary>
			public byte[]  ReadLine(out int bytesRead, out bool isFindEOL)
			{
				bytesRead   = 0;
				isFindEOL   = false;
            
				_OutBufferSize = 0;
				_OutBufferPos  = 0;

				try
				{
					while (true)
					{
						// =====================
						// End of Stream
						// =======================
						if (_IsEntireEntityBodyRead && _ReadingBufferPos == _ReadingBufferSize)
						{
							if (_OutBufferSize > 0)
								return (byte[])_OutBuffer;
							else
								return null;
						}



						if (_ReadingBufferPos == _ReadingBufferSize)
						{
							GetBuffer();
						}
                                             
						// ==========================
						// Process CRLF
						// ==========================
						while (_ReadingBufferPos < _ReadingBufferSize)
						{
							// A CR counts as an end of line only when LF follows it. A lone CR is
							// copied as data.
							if (_ReadingBuffer[_ReadingBufferPos] == 13)
							{
								if (_ReadingBufferPos < _ReadingBufferSize-1)
								{
									if (_ReadingBuffer[_ReadingBufferPos+1] == 10)
									{
										_ReadingBufferPos += 2;
										isFindEOL = true;
										return (byte[])_OutBuffer;
									}
								}
								else
								{
									// When the CR is the last buffered byte, the buffer is
									// refilled to see the next byte. GetBuffer resets the position
									// to 0, so the increment below skips that LF.
									GetBuffer();
									if (_ReadingBufferSize > 0)
									{
										if (_ReadingBuffer[0] == 10)
										{
											_ReadingBufferPos++;
											isFindEOL = true;
											return (byte[])_OutBuffer;
										}
	                                
										// The CR was not part of a CRLF, so it joins the line
										// before the new buffer is scanned from its start.
										_OutBuffer[_OutBufferPos++]  = 13;
										_OutBufferSize++;
										bytesRead = bytesRead + 1;

										if (_OutBufferSize == OUTBUFFERSIZE)
										{
											isFindEOL = false;
											return (byte[])_OutBuffer;
										}
										continue;
									}
									else  // End of Stream
									{
										// The body ends right after the CR, and the line gathered
										// so far is returned with isFindEOL false.
										isFindEOL = false;
										return (byte[])_OutBuffer;
									}
								}
							}

							_OutBuffer[_OutBufferPos++]  = _ReadingBuffer[_ReadingBufferPos++];
							_OutBufferSize++;
							bytesRead = bytesRead + 1;

							if (_OutBufferSize == OUTBUFFERSIZE)
							{
								isFindEOL = false;
								return (byte[])_OutBuffer;
							}
						}
					}
                                    
				}                                
				catch (Exception ex)
				{
					throw ex;
				}         
			}


			/// <summary>
			/// Refills _ReadingBuffer from its start. The preloaded body is served in 16 KB chunks.
			/// The chunk that finishes it can be short; unless the whole body was preloaded, the
			/// same call then tops the buffer up from ReadEntityBody. For example, 20000 preloaded
			/// bytes give 16384 on the first call, then 3616 plus up to 12768 read bytes on the
			/// second.
			/// </summary>
			private void   GetBuffer()
			{         
				_ReadingBufferSize = 0;
				_ReadingBufferPos  = 0;
            
				if (_IsEntireEntityBodyRead)
					return;

				int   bufferSize;
				int   readingCount;
				int   readingSize;

				// ========================
				// Preloaded EntityBody
				// ========================
				if (!_IsPreloadedEntityBodyProcessed)
				{
					bufferSize = _PreloadedEntityBodyLength - _PreloadedEntityBodyPos;    
					if (bufferSize > READINGBUFFERSIZE)
					{
						readingCount = READINGBUFFERSIZE;
					}
					else
					{
						readingCount = bufferSize;

						// ============================
						// Processed PreloadedEntityBody
						// ============================
						_IsPreloadedEntityBodyProcessed = true;
                    
						// =====================================
						// If [Entire EntityBody is Preloaded],
						// We finish readings.
						// =====================================
						if (_IsEntireEntityBodyIsPreloaded)
							_IsEntireEntityBodyRead = true;
					}

					// =====================            
					// Copy entity body
					// =====================
					System.Array.Copy((System.Array)_PreloadedEntityBody, 
						_PreloadedEntityBodyPos, 
						(System.Array)_ReadingBuffer, 
						0,
						readingCount);
				
					// =========================
					// Update Pos
					// ========================
					_PreloadedEntityBodyPos += readingCount;
					_ReadingBufferSize       = readingCount;




					// ========================
					// Upload Monitor
					// ========================
					if (_FileUploadMonitor.IsUseMonitor)
					{
						System.Int32  bytesRead  = _PreloadedEntityBodyPos;
						System.DateTime curTime  = System.DateTime.Now;
						TimeSpan timeSpan        = curTime - _MonitoringStartTime;
						int step1TimeElapsed     = (int)Math.Round(timeSpan.TotalSeconds);					
						// The total time is extrapolated from the fraction read. For example, 4
						// seconds for 25% of the body gives 16 seconds in total and 12 left. The
						// percent is bytes read over ContentLength times 100, rounded.
						int estimatedTimeTotal   = (int)Math.Round(step1TimeElapsed * ((double)_ContentLength/(double)bytesRead));


						_FileUploadMonitor.Step1TimeElapsed = step1TimeElapsed;
						_FileUploadMonitor.Step1TimeLeft     = estimatedTimeTotal - step1TimeElapsed;
						// Within the first half second the elapsed time rounds to 0, so the rate
						// is reported as 0 instead of dividing by zero.
						if (step1TimeElapsed == 0)
						{
							_FileUploadMonitor.Step1TransferRate = 0;
						}
						else
							_FileUploadMonitor.Step1TransferRate = (int)Math.Round((double)bytesRead/(double)step1TimeElapsed);
						
						_FileUploadMonitor.Step1CurSize = bytesRead;

						_FileUploadMonitor.Step1Percent = (int)Math.Round(((double)bytesRead/(double)_ContentLength)*100);
					}            
					// ========================
					// Progress Monitor
					// ========================
					if (_progress.IsUseMonitor)
					{
						System.Int32  bytesRead  = _PreloadedEntityBodyPos;
						System.DateTime curTime  = System.DateTime.Now;
						TimeSpan deltaTime        = curTime - _progressStartTime;
						int timeElapsed     = (int)Math.Round(deltaTime.TotalSeconds);					
						int estimatedTimeTotal   = (int)Math.Round(timeElapsed * ((double)_ContentLength/(double)bytesRead));


						_progress.TimeElapsed = timeElapsed;					
						_progress.TimeLeft     = estimatedTimeTotal - timeElapsed;
						if (timeElapsed == 0)
						{
							_progress.BytesPerSec = 0;
						}
						else
							_progress.BytesPerSec = (int)Math.Round((double)bytesRead/(double)timeElapsed);
						
						_progress.TransferSize = bytesRead;

						_progress.Percent = (int)Math.Round(((double)bytesRead/(double)_ContentLength)*100);
					}



					// ============================
					// Branch
					// ============================    
					if (_IsEntireEntityBodyRead || _ReadingBufferSize == READINGBUFFERSIZE)
						return;
				}

            
				// ============================    
				// Unpreloaded EntityBody 
				// ============================    
				bufferSize = _UnpreloadedEntityBodyLength - _UnpreloadedEntityBodyPos;
				// A short preloaded chunk already sits at the front of the buffer, so only the
				// room left behind it is filled.
				if (_ReadingBufferSize > 0)
				{
					if (bufferSize > READINGBUFFERSIZE - _ReadingBufferSize)
					{
						readingCount = READINGBUFFERSIZE - _ReadingBufferSize;
					}
					else // Finished reading Entity Body
					{
						readingCount = bufferSize;
						_IsEntireEntityBodyRead = true;
					}
					// ReadEntityBody fills a separate array, which is then copied in after the
					// preloaded bytes.
					byte[]  buffer = new byte[readingCount];
					readingSize = _WorkerRequest.ReadEntityBody(
						buffer, 
						readingCount);

					// A request for bytes that returns none ends the read with an exception.
					if (readingCount > 0 && readingSize <= 0)
						throw new GarbeRexException("The Application was disconnected. Or Unknown Error!!");

					// =====================            
					// Copy entity body
					// =====================
					System.Array.Copy((System.Array)buffer, 
						0, 
						(System.Array)_ReadingBuffer, 
						_ReadingBufferSize,
						readingSize);
				
					// =========================
					// Update Pos
					// ========================
					_UnpreloadedEntityBodyPos += readingSize;
					_ReadingBufferSize       += readingSize;                        
					// A short read leaves the rest of the body to the next call.
					if (readingSize < readingCount)
						_IsEntireEntityBodyRead = false;
				}
				else
				{
					if (bufferSize > READINGBUFFERSIZE)
					{
						readingCount = READINGBUFFERSIZE;
					}
					else
					{
						readingCount = bufferSize;
						_IsEntireEntityBodyRead = true;
					}
             
					// =====================            
					// Copy entity body
					// =====================
					readingSize = _WorkerRequest.ReadEntityBody(_ReadingBuffer, readingCount);                
					// =========================
					// Update Pos
					// ========================
					_UnpreloadedEntityBodyPos += readingSize;                
					_ReadingBufferSize        = readingSize;                
					if (readingSize < readingCount)
						_IsEntireEntityBodyRead = false;

					// =======================
					// Upload Monitor
					// =======================
					if (_FileUploadMonitor.IsUseMonitor)
					{
						// The bytes received are the whole preloaded body plus what ReadEntityBody
						// has returned so far.
						System.Int32  bytesRead  = _PreloadedEntityBodyLength + _UnpreloadedEntityBodyPos;
						System.DateTime curTime  = System.DateTime.Now;
						TimeSpan timeSpan        = curTime - _MonitoringStartTime;
						int step1TimeElapsed     = (int)Math.Round(timeSpan.TotalSeconds);					
						int estimatedTimeTotal   = (int)Math.Round(step1TimeElapsed * ((double)_ContentLength/(double)bytesRead));

						_FileUploadMonitor.Step1TimeElapsed = step1TimeElapsed;
						_FileUploadMonitor.Step1TimeLeft     = estimatedTimeTotal - step1TimeElapsed;
						if (step1TimeElapsed == 0)
						{
							_FileUploadMonitor.Step1TransferRate = 0;
						}
						else
							_FileUploadMonitor.Step1TransferRate = (int)Math.Round((double)bytesRead/(double)step1TimeElapsed);
						
						_FileUploadMonitor.Step1CurSize = bytesRead;

						_FileUploadMonitor.Step1Percent = (int)Math.Round(((double)bytesRead/(double)_ContentLength)*100);
					}           
					// =======================
					// Progress Monitor
					// =======================
					if (_progress.IsUseMonitor)
					{
						System.Int32  bytesRead  = _PreloadedEntityBodyLength + _UnpreloadedEntityBodyPos;
						System.DateTime curTime  = System.DateTime.Now;
						TimeSpan deltaTime        = curTime - _progressStartTime;
						int timeElapsed     = (int)Math.Round(deltaTime.TotalSeconds);					
						int estimatedTimeTotal   = (int)Math.Round(timeElapsed * ((double)_ContentLength/(double)bytesRead));

						_progress.TimeElapsed = timeElapsed;					
						_progress.TimeLeft     = estimatedTimeTotal - timeElapsed;
						if (timeElapsed == 0)
						{
							_progress.BytesPerSec = 0;
						}
						else
							_progress.BytesPerSec = (int)Math.Round((double)bytesRead/(double)timeElapsed);
						
						_progress.TransferSize = bytesRead;

						_progress.Percent = (int)Math.Round(((double)bytesRead/(double)_ContentLength)*100);
					}           


					// Before the exception, both monitors are flagged as closed and their progress
					// info is destroyed.
					if (readingCount > 0 && readingSize <= 0)
					{
						_FileUploadMonitor.IsUploadClosed = true;
						System.Threading.Thread.Sleep(1000);
						_FileUploadMonitor.DestroyProgressInfo();
						
						_progress.IsUploadClosed = true;
						System.Threading.Thread.Sleep(1000);
						_progress.DestroyProgressInfo();

						throw new GarbeRexException("The Application was disconnected. Or Unknown Error!!");
					}            
				}            
			}
		}


		/// <summary>
		/// A growable byte buffer that holds the substitute body. Its array is zero-filled and
		/// grows in whole 1 KB segments, so EntityBody is usually longer than Length.
		/// </summary>
		internal class DummyEntityBody
		{
			private const int SEGMENTSIZE = 1024;
           
			private byte[]   _entityBody;
			private int      _length;
			private int      _position;

			public DummyEntityBody()
			{
				_entityBody = new byte[SEGMENTSIZE];
				_length     = SEGMENTSIZE;
				_position   = 0;
                
				Array.Clear(_entityBody, 0, _length);
			}

			public byte[] EntityBody
			{
				get {return _entityBody;}
			}


			/// <summary>
			/// The count of bytes added, not the room the buffer has.
			/// </summary>
			public int  Length
			{
				get {return _position;}
			}

			public void  AddData(byte[] buffer, int bufferLength)
			{
				AddData(buffer, bufferLength, false);
			}


			/// <summary>
			/// Copies bufferLength bytes from buffer, then CR and LF if asked. If they do not fit,
			/// the array grows by the shortfall rounded up to a multiple of 1024. For example, with
			/// 1000 of 1024 bytes used, adding 100 bytes plus CRLF needs 102, which is 78 short, so
			/// the array becomes 2048 bytes.
			/// </summary>
			public void  AddData(byte[] buffer, int bufferLength, bool isAddNewLineCharacters)
			{
				int   freeSize = _length - _position;
				int   newLineCharsLength = 0;
				if (isAddNewLineCharacters)
				{
					newLineCharsLength = 2;
				}



				// Add Segment
				if (freeSize < bufferLength+newLineCharsLength)
				{
					int    additionalSize = bufferLength + newLineCharsLength - freeSize;
					if ((additionalSize % SEGMENTSIZE) > 0)
					{
						additionalSize = ((additionalSize / SEGMENTSIZE) + 1) * SEGMENTSIZE;
					}
					else
						additionalSize = (additionalSize / SEGMENTSIZE) * SEGMENTSIZE;


					byte[]   tmpBuffer = new byte[_length+additionalSize];
					Array.Clear(tmpBuffer, 0, _length+additionalSize);

					if (_position > 0)
					{
						Array.Copy(_entityBody, 0, tmpBuffer, 0, _position);
					}
                    
					_entityBody = tmpBuffer;
					_length     += additionalSize;
				}


				// A zero-length call copies nothing, so null lines from ReadLine at the end of the
				// body add only the optional CRLF.
				if (bufferLength > 0)
				{
					Array.Copy(buffer, 0, _entityBody, _position, bufferLength);
					_position += bufferLength;
				}
                
				if (isAddNewLineCharacters)
				{
					_entityBody[_position++]  = 13;
					_entityBody[_position++]  = 10;
				}
			}
		}
	}
}
