/*
 * Intercepts a multipart/form-data request body once per instance and builds a substitute entity
 * body from it in a growable byte buffer. FileUploadProc reads settings from the
 * garberex.net/settings and system.web/httpRuntime configuration sections. It then takes one of
 * two paths: if large uploads are enabled and the query string has a non-empty ProgressID, it
 * copies the raw body unchanged in 16 KB chunks; otherwise it parses the body line by line. In the
 * parsing path, each file part's content goes to a numbered temporary file under the configured
 * directory, and the substitute body gets a line naming that file in its place, while other lines
 * are copied with CRLF appended. HttpRequestReader supplies the lines and publishes transfer
 * progress. On a failure the parser closes the open file, deletes the temporary files it recorded
 * and rethrows.
 */
using System;
using System.Web;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Web.Configuration;
using System.Threading;
using System.Reflection;

namespace GarbeRex.NET
{
	/// <summary>
	/// A second FileUploadProc call on the same instance returns at once, so each request body
	/// needs a fresh instance.
	/// </summary>
	internal class HttpPostFileUploadProcessor
	{
		private bool           _enableLargeFileUpload     = false;
		/// <summary>
		/// Overwritten by configuration; GetConfigurationSettings adds a trailing backslash because
		/// temporary file names are appended to it directly.
		/// </summary>
		private string         _defaultPath               = "C:\\";
		private int            _maxRequestLength          = 4096;
		private bool           _isFileUploadProcessed     = false;
		/// <summary>
		/// Records each temporary file this instance created, so DeleteAllTempFiles can remove them
		/// when parsing fails.
		/// </summary>
		private StringCollection _tempFilenameCollection    = new StringCollection();
		/// <summary>
		/// Receives either the raw body (pre-processing path) or the rewritten body (parsing path).
		/// </summary>
		private DummyEntityBody _dummyEntityBody           = new DummyEntityBody();

		public HttpPostFileUploadProcessor()
		{
		}

		/// <summary>
		/// Returns the whole backing array, including its zero-filled unused tail; only the first
		/// EntityBodyLength bytes are data, and growth swaps in a new array, so read this after
		/// processing.
		/// </summary>
		public byte[] EntityBody
		{
			get
			{
				return _dummyEntityBody.EntityBody;
			}
		}

		public int EntityBodyLength
		{
			get
			{
				return _dummyEntityBody.Length;
			}
		}

		public void FileUploadProc(HttpApplication application)
		{
			try
			{
				// The flag is set before any work, so a call after a failed attempt also returns
				// without retrying.
				if (_isFileUploadProcessed == false)
				{
					_isFileUploadProcessed = true;
				}
				else
				{
					return;
				}

				GetConfigurationSettings(application);

				bool isProgressIDExists;
				// Both null and an empty ProgressID count as absent.
				if (HttpContext.Current.Request.QueryString["ProgressID"] == null || HttpContext.Current.Request.QueryString["ProgressID"] == "")
				{
					isProgressIDExists = false;
				}
				else
				{
					isProgressIDExists = true;
				}

				if (_enableLargeFileUpload && isProgressIDExists != false)
				{
					FileUploadWithPreProcessing(application);
				}
				else
				{
					FileUploadWithoutPreProcessing(application);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		private void FileUploadWithPreProcessing(HttpApplication application)
		{
			try
			{
				int readingBufferSize;
				int bufferSize;
				int bytesRead;

				HttpContext  context = application.Context;

				HttpRequest request = context.Request;
				if (request == null)
				{
					throw (new GarbeRexException("Failed to get ASP.NET Request object reference."));
				}

				HttpResponse response = context.Response;
				if (response == null)
				{
					throw (new GarbeRexException("Failed to get ASP.NET Response object reference."));
				}

				// TotalBytes sets how many bytes the loop must drain from the input stream.
				readingBufferSize = request.TotalBytes;

				string contentType = request.ContentType;
				if (!IsValidContentType(contentType))
				{
					throw (new GarbeRexException("The encoding type of the form must be [multipart/form-data]."));
				}

				// One 16 KB buffer is reused for every chunk; AddData copies out of it before the
				// next read.
				byte[] readingBuffer = new byte[16 * 1024];

				while (readingBufferSize > 0)
				{
					if (response.IsClientConnected == false)
					{
						throw (new GarbeRexException("The Application was disconnected"));
					}

					if (readingBufferSize > 16 * 1024)
					{
						bufferSize = 16 * 1024;
					}
					else
					{
						bufferSize = readingBufferSize;
					}
					
					// A read may return fewer bytes than asked, so the remaining count drops by
					// the actual count and the loop asks again.
					bytesRead = request.InputStream.Read(readingBuffer, 0, bufferSize);
					readingBufferSize -= bytesRead;

					// A zero-byte read while bytes are still owed is treated as a disconnect;
					// without this the loop would spin forever.
					if (bufferSize > 0 && bytesRead <= 0)
					{
						throw (new GarbeRexException("The Application was disconnected. Or Unknown Error!!"));
					}

					// Raw bytes are appended with no added CRLF, so this path reproduces the
					// request body byte for byte.
					_dummyEntityBody.AddData(readingBuffer, bytesRead);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		private void FileUploadWithoutPreProcessing(HttpApplication application)
		{
			string  lineString;
			byte[]  lineBuffer;
			int     lineBufferLength;
			bool    isEndOfLineFound;
			bool    isEndOfLineFoundPrevious;
			string  nameToken, filenameToken;
			bool    isFilenameToken;
			string  filename = null;
			FileStream fs = null;

			try
			{
				HttpContext context = application.Context;
				HttpRequest request = context.Request;
				if (request == null)
				{
					throw (new GarbeRexException("Failed to get ASP.NET Request object reference."));
				}

				HttpResponse response = context.Response;
				if (response == null)
				{
					throw (new GarbeRexException("Failed to get ASP.NET Response object reference."));
				}

				int contentLength = request.ContentLength;
				string contentType = request.ContentType;
				// An empty body leaves the substitute body empty.
				if (contentLength == 0)
				{
					return;
				}

				if (!IsValidContentType(contentType))
				{
					throw (new GarbeRexException("The encoding type of the form must be [multipart/form-data]."));
				}

				string boundary = GetBoundary(contentType);
				
				Encoding encoding = request.ContentEncoding;
				// Lines longer than the boundary plus eight bytes are never checked for it; for a
				// 30-byte boundary, only lines of 1 to 38 bytes are decoded and searched, which
				// covers the leading "--" and trailing "--" of the delimiter.
				int lenBoundary = encoding.GetByteCount(boundary) + 4 + 4;

				HttpRequestReader reader = new HttpRequestReader(request, contentLength);
				while (!reader.IsEOS)
				{
					if (response.IsClientConnected == false)
					{
						throw (new GarbeRexException("The Application was disconnected"));
					}

					lineBuffer = reader.ReadLine(out lineBufferLength, out isEndOfLineFound);
					// ReadLine strips the CRLF, so each line read here is copied with a CRLF
					// restored; at the end of the stream the null, zero-length line adds just a
					// CRLF.
					_dummyEntityBody.AddData(lineBuffer, lineBufferLength, true);
					// Empty lines are copied above but not parsed.
					if (lineBufferLength == 0)
					{
						continue;
					}
					lineString = encoding.GetString(lineBuffer, 0, lineBufferLength);
					
					if (lineString.IndexOf("Content-Disposition: form-data") >= 0)
					{
						// Decides from the header line whether this part carries a filename
						// attribute.
						GetNameToken(lineString, out nameToken, out filenameToken, out isFilenameToken);
						
						if (isFilenameToken)
						{
							if (!Directory.Exists(_defaultPath))
							{
								Directory.CreateDirectory(_defaultPath);
							}

							// The next two lines are copied unchanged; in a file part these are
							// normally the part's Content-Type header and the blank line before
							// the content.
							lineBuffer = reader.ReadLine(out lineBufferLength, out isEndOfLineFound);
							_dummyEntityBody.AddData(lineBuffer, lineBufferLength, true);
							lineBuffer = reader.ReadLine(out lineBufferLength, out isEndOfLineFound);
							_dummyEntityBody.AddData(lineBuffer, lineBufferLength, true);

							// An empty filename (no file chosen) creates no temporary file.
							if (filenameToken != "")
							{
								// avoid overwrite: a name that another request creates between the
								// check and the create is passed over
								int index = 0;
								while (true)
								{
									filename = _defaultPath + "GarbeRex$$(" + index + ").tmp";
									if (File.Exists(filename) == false)
									{
										try
										{
											fs = new FileStream(filename, FileMode.CreateNew, FileAccess.Write);
											break;
										}
										catch (IOException)
										{
											// CreateNew throws IOException when the name now
											// exists; if the file is still missing the failure has
											// another cause and is rethrown.
											if (File.Exists(filename) == false)
											{
												throw;
											}
										}
									}
									index++;
								}

								_tempFilenameCollection.Add(filename);

								// debugging info
								lineString = "Uploaded Temporary File : " + filename;
								// This line stands in the substitute body where the file's bytes
								// would have been.
								lineBuffer = encoding.GetBytes(lineString);
								_dummyEntityBody.AddData(lineBuffer, lineBuffer.Length, true);
							
								// The first content line is written with no leading CRLF; whether
								// it ended in CRLF is remembered for the next iteration.
								lineBuffer = reader.ReadLine(out lineBufferLength, out isEndOfLineFoundPrevious);
								if (lineBufferLength > 0)
								{
									fs.Write(lineBuffer, 0, lineBufferLength);
								}
								while (!reader.IsEOS)
								{
									if (response.IsClientConnected == false)
									{
										throw (new GarbeRexException("The Application was disconnected"));
									}

									lineBuffer = reader.ReadLine(out lineBufferLength, out isEndOfLineFound);
									// Only short lines are decoded and searched, so long binary
									// lines are written without string conversion.
									if (lineBufferLength > 0 && lineBufferLength <= lenBoundary)
									{
										lineString = encoding.GetString(lineBuffer, 0, lineBufferLength);
										if (lineString.IndexOf(boundary) >= 0)
										{
											_dummyEntityBody.AddData(lineBuffer, lineBufferLength, true);
											break;
										}
									}
									
									// The CRLF ending the previous line is written only once this
									// line proves not to be the boundary, so the CRLF just before
									// the delimiter stays out of the file; 64 KB fragments without
									// CRLF are joined with nothing between.
									if (isEndOfLineFoundPrevious)
									{
										fs.WriteByte(13);
										fs.WriteByte(10);
									}
									isEndOfLineFoundPrevious = isEndOfLineFound;

									if (lineBufferLength > 0)
									{
										fs.Write(lineBuffer, 0, lineBufferLength);
									}
								}
								// Nulling fs keeps the catch block from closing it a second time.
								fs.Close(); fs = null;
							}
							else
							{
								// With an empty filename only one more line is copied here; the
								// outer loop copies the rest.
								lineBuffer = reader.ReadLine(out lineBufferLength, out isEndOfLineFound);
								_dummyEntityBody.AddData(lineBuffer, lineBufferLength, true);
							}
						}
						else
						{
							// For a plain field, the blank separator line is copied, then value
							// lines until a boundary line.
							lineBuffer = reader.ReadLine(out lineBufferLength, out isEndOfLineFound);
							_dummyEntityBody.AddData(lineBuffer, lineBufferLength, true);
							while (!reader.IsEOS)
							{
								if (response.IsClientConnected == false)
								{
									throw (new GarbeRexException("The Application was disconnected"));
								}

								lineBuffer = reader.ReadLine(out lineBufferLength, out isEndOfLineFound);
								// A CRLF is restored only if the line really ended with one, so 64
								// KB fragments of a long value are rejoined without it.
								if (isEndOfLineFound)
								{
									_dummyEntityBody.AddData(lineBuffer, lineBufferLength, true);
								}
								else
								{
									_dummyEntityBody.AddData(lineBuffer, lineBufferLength, false);
								}

								// The boundary line was already appended above, so breaking here
								// leaves it in the body exactly once.
								if (lineBufferLength > 0 && lineBufferLength <= lenBoundary)
								{
									lineString = encoding.GetString(lineBuffer, 0, lineBufferLength);
									if (lineString.IndexOf(boundary) >= 0)
									{
										break;
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// On any failure the open file is closed first so DeleteAllTempFiles can remove it
				// along with the others.
				if (fs != null)
				{
					fs.Close();
				}
				DeleteAllTempFiles();
				throw ex;
			}
		}

		private bool IsValidContentType(string contentType)
		{
			// Matches the media type anywhere in the header, so parameters after it do not matter.
			if (contentType.IndexOf("multipart/form-data") >= 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Takes everything after the last '=', e.g. "multipart/form-data; boundary=--abc" gives
		/// "--abc"; an empty result or one containing ';' is rejected.
		/// </summary>
		private string GetBoundary(string contentType)
		{
			try
			{
				string boundaryString;

				int index = contentType.LastIndexOf("=");
				if (index >= 0)
				{
					boundaryString = contentType.Substring(index + 1);
					if (boundaryString != "" && boundaryString.IndexOf(";") < 0)
					{
						return boundaryString;
					}
					else
					{
						throw (new GarbeRexException("Invalid Boundary string. : " + boundaryString));
					}
				}
				else
				{
					throw (new GarbeRexException("Boundary string Not Found."));
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// For `Content-Disposition: form-data; name="f"; filename="a.txt"` this yields nameToken
		/// "f", filenameToken "a.txt" and isFilenameToken true; offsets assume the exact `name="`
		/// and `filename="` layout.
		/// </summary>
		private void GetNameToken(string lineString, out string nameToken, out string filenameToken, out bool isFilenameToken)
		{
			nameToken = "";
			filenameToken = "";
			isFilenameToken = false;

			int index = lineString.IndexOf("name");
			if (index >= 0)
			{
				int index2 = lineString.IndexOf("\";", index);
				if (index2 < 0)
				{
					// Without `";` only a name is present: index+6 skips `name="` and the length
					// drops the closing quote, e.g. `name="f"` gives "f".
					nameToken = lineString.Substring(index + 6, lineString.Length - index - 7);
					return;
				}
				else
				{
					isFilenameToken = true;
					// index2 moves from the closing quote to the semicolon, so the length
					// index2-index-7 stops before that quote.
					index2++;
					nameToken = lineString.Substring(index + 6, index2 - index - 7);

					index = index2 + 1;
					index = lineString.IndexOf("filename", index);
					if (index >= 0)
					{
						// Eleven is the ten characters of `filename="` plus the closing quote;
						// `filename=""` gives length 0 and an empty token.
						int lenfilenameToken = lineString.Length - index - 11;
						if (lenfilenameToken < 1)
						{
							filenameToken = "";
							return;
						}
						filenameToken = lineString.Substring(index + 10, lenfilenameToken);
						return;
					}
					else
					{
						// If "filename" is missing, both tokens are cleared but isFilenameToken
						// stays true.
						nameToken = "";
						filenameToken = "";
						return;
					}
				}
			}
		}

		private void GetConfigurationSettings(HttpApplication application)
		{
			// Errors from the two garberex.net readers propagate and stop processing; only the
			// request-length reader falls back to a default.
			_maxRequestLength = GetMaxRequestLength(application);
			_enableLargeFileUpload = IsEnableLargeFileUpload(application);
			_defaultPath = GetDefaultPath(application);
			if (!_defaultPath.EndsWith(("\\")))
			{
				_defaultPath += "\\";
			}
		}

		private int GetMaxRequestLength(HttpApplication application)
		{
			try
			{
				object section = application.Context.GetSection("system.web/httpRuntime");
				
				// Reads the section's non-public MaxRequestLength property by reflection and
				// divides it by 1024; any failure, including a missing property, yields 4096.
				PropertyInfo myInfo = section.GetType().GetProperty("MaxRequestLength",BindingFlags.Instance | BindingFlags.NonPublic);
				int maxRequestLength = (int)myInfo.GetValue(section, null);
				return (maxRequestLength / 1024);
			}
			catch (Exception)
			{
				return 4096;
			}
		}

		private bool IsEnableLargeFileUpload(HttpApplication application)
		{
			try
			{
				IDictionary gartefenDictionary = (IDictionary)application.Context.GetSection("garberex.net/settings");
				if (gartefenDictionary != null)
				{
					return (bool.Parse(gartefenDictionary["enableLargeFileUpload"].ToString()));
				}
				else
				{
					// This exception is caught just below and rewrapped, so the caller sees the
					// "setting is wrong" message with this one appended.
					throw (new GarbeRexException("<garberex.net><settings enableLargeFileUpload=...> setting is not found."));
				}
			}
			catch (Exception ex)
			{
				throw (new GarbeRexException("<garberex.net><settings enableLargeFileUpload=...> setting is wrong. " + ex.Message));
			}
		}

		private string GetDefaultPath(HttpApplication application)
		{
			try
			{
				IDictionary gartefenDictionary = (IDictionary)application.Context.GetSection("garberex.net/settings");
				if (gartefenDictionary != null)
				{
					string pathname = gartefenDictionary["defaultPath"].ToString();
					// Values starting with "/" are mapped as virtual paths after trimming; others
					// are returned as stored, untrimmed.
					if (pathname.StartsWith("/"))
					{
						return (application.Server.MapPath(pathname.Trim()));
					}
					else
					{
						return (gartefenDictionary["defaultPath"].ToString());
					}
				}
				else
				{
					throw (new GarbeRexException("<garberex.net><settings defaultPath=...> setting is not found."));
				}
			}
			catch (Exception ex)
			{
				throw (new GarbeRexException("<garberex.net><settings defaultPath=...> setting is wrong. " + ex.Message));
			}
		}

		/// <summary>
		/// Returns how many files were deleted; the first failing delete stops the loop and returns
		/// 0, and the collection is not cleared.
		/// </summary>
		private int DeleteAllTempFiles()
		{
			if (_tempFilenameCollection == null || _tempFilenameCollection.Count == 0)
			{
				return 0;
			}

			try
			{
				int i = 0;
				for (i = 0; i < _tempFilenameCollection.Count; i++)
				{
					File.Delete(_tempFilenameCollection[i]);
				}
				return i;
			}
			catch (Exception)
			{
				return 0;
			}
		}

#region HttpRequestReader

		/// <summary>
		/// Serves the body as CRLF-delimited lines, reading ContentLength bytes from the input
		/// stream in 16 KB chunks and updating two progress objects after each read.
		/// </summary>
		internal class HttpRequestReader
		{
			private const int READINGBUFFERSIZE = 16 * 1024;
			private const int OUTBUFFERSIZE = 64 * 1024;

			private HttpRequest    _Request              = null;
			private int            _ContentLength        = 0;
			private FileUploadMonitor _FileUploadMonitor = null;
			private DateTime       _MonitoringStartTime  = new DateTime();
			private Progress       _progress             = null;
			private DateTime       _progressStartTime    = new DateTime();
			
			private int            _EntityBodyLength     = 0;
			private int            _EntityBodyPos        = 0;

			private byte[]         _ReadingBuffer        = null;
			private int            _ReadingBufferSize    = 0;
			private int            _ReadingBufferPos     = 0;
			
			/// <summary>
			/// One 64 KB output buffer serves every ReadLine call, so a returned line is
			/// overwritten by the next call.
			/// </summary>
			private byte[]         _OutBuffer            = null;
			private int            _OutBufferSize        = 0;
			private int            _OutBufferPos         = 0;

			/// <summary>
			/// Set once the final chunk has been requested; a short read clears it again.
			/// </summary>
			private bool           _IsEntireEntityBodyRead = false;

			public HttpRequestReader(HttpRequest request, int contentLength)
			{
				_Request = request;
				_ContentLength = contentLength;

				_EntityBodyLength = contentLength;
				_EntityBodyPos = 0;

				_ReadingBuffer = new byte[READINGBUFFERSIZE];
				_ReadingBufferSize = 0;
				_ReadingBufferPos = 0;
			
				_OutBuffer = new byte[OUTBUFFERSIZE];
				_OutBufferSize = 0;
				_OutBufferPos = 0;

				_IsEntireEntityBodyRead = false;

				_FileUploadMonitor = new FileUploadMonitor();
				// Each monitor is initialised and timed only when its IsUseMonitor is true.
				if (_FileUploadMonitor.IsUseMonitor == true)
				{
					_FileUploadMonitor.InitializeProgressInfo();
					_FileUploadMonitor.Step1TotalSize = _ContentLength;
					_MonitoringStartTime = DateTime.Now;
				}
				
				_progress = new Progress();
				if (_progress.IsUseMonitor == true)
				{
					_progress.InitializeProgressInfo();
					_progress.TotalSize = _ContentLength;
					_progressStartTime = DateTime.Now;
				}
			}

			/// <summary>
			/// True only when the last chunk has been read and fully consumed.
			/// </summary>
			public bool IsEOS
			{
				get
				{
					if (_IsEntireEntityBodyRead == true && _ReadingBufferPos == _ReadingBufferSize)
					{
						return true;
					}
					return false;
				}
			}

			/// <summary>
			/// Copies bytes until CRLF, which is consumed but not returned; bytesRead gives the
			/// length, isFindEOL reports whether CRLF ended the line, and a line over 64 KB comes
			/// back in full-buffer pieces with isFindEOL false.
			/// </summary>
			public byte[] ReadLine(out int bytesRead, out bool isFindEOL)
			{
				bytesRead = 0;
				isFindEOL = false;

				_OutBufferSize = 0;
				_OutBufferPos = 0;
				
				try
				{
					while (true)
					{
						// At end of input, gathered bytes are returned as a last unterminated
						// line; otherwise null with bytesRead 0.
						if (_IsEntireEntityBodyRead == true && _ReadingBufferPos == _ReadingBufferSize)
						{
							if (_OutBufferSize > 0)
							{
								return _OutBuffer;
							}
							return null;
						}
					
						if (_ReadingBufferPos == _ReadingBufferSize)
						{
							GetBuffer();
						}
					
						while (_ReadingBufferPos < _ReadingBufferSize)
						{
							if (_ReadingBuffer[_ReadingBufferPos] == (byte)13)
							{
								// A CR in the last slot of a chunk needs the next chunk to tell
								// whether LF follows.
								if (_ReadingBufferPos < _ReadingBufferSize - 1)
								{
									if (_ReadingBuffer[_ReadingBufferPos + 1] == (byte)10)
									{
										_ReadingBufferPos += 2;
										isFindEOL = true;
										return _OutBuffer;
									}
								}
								else
								{
									GetBuffer();
									if (_ReadingBufferSize > 0)
									{
										// LF at the start of the new chunk completes the CRLF; the
										// CR was never copied, so the line excludes both.
										if (_ReadingBuffer[0] == (byte)10)
										{
											_ReadingBufferPos += 1;
											isFindEOL = true;
											return _OutBuffer;
										}
										else
										{
											// A CR without LF is kept as data, then copying
											// resumes from the new chunk.
											_OutBuffer[_OutBufferPos++] = 13;
											_OutBufferSize++;
											bytesRead += 1;
											if (_OutBufferSize == OUTBUFFERSIZE)
											{
												isFindEOL = false;
												return _OutBuffer;
											}
											continue;
										}
									}
									else
									{
										// With no bytes left after a trailing CR, the line returns
										// without EOL.
										isFindEOL = false;
										return _OutBuffer;
									}
								}
							}

							// Ordinary bytes, and CRs followed by something other than LF inside a
							// chunk, are copied here.
							_OutBuffer[_OutBufferPos++] = _ReadingBuffer[_ReadingBufferPos++];
							_OutBufferSize++;
							bytesRead += 1;
							if (_OutBufferSize == OUTBUFFERSIZE)
							{
								isFindEOL = false;
								return _OutBuffer;
							}
						}
					}
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}

			private void GetBuffer()
			{
				_ReadingBufferSize = 0;
				_ReadingBufferPos = 0;
				if (_IsEntireEntityBodyRead == true)
				{
					return;
				}

				// Requests up to 16 KB; when the remainder fits, it is marked as the final chunk,
				// and a remainder of zero reads nothing and ends the stream.
				int lenEntityBodyRemained = _EntityBodyLength - _EntityBodyPos;
				int readingBufferSize;
				if (lenEntityBodyRemained > READINGBUFFERSIZE)
				{
					readingBufferSize = READINGBUFFERSIZE;
				}
				else
				{
					readingBufferSize = lenEntityBodyRemained;
					_IsEntireEntityBodyRead = true;
				}

				int bytesRead = _Request.InputStream.Read(_ReadingBuffer, 0, readingBufferSize);
				_EntityBodyPos += bytesRead;
				_ReadingBufferSize = bytesRead;
				// A short read leaves the rest of the body to the next call.
				if (bytesRead < readingBufferSize)
				{
					_IsEntireEntityBodyRead = false;
				}

				if (_FileUploadMonitor.IsUseMonitor == true)
				{
					int transferSize = _EntityBodyPos;
					DateTime now = DateTime.Now;
					TimeSpan ts = now - _MonitoringStartTime;
					int timeElapsed = (int)Math.Round(ts.TotalSeconds);
					// Projects total time from the share received so far, e.g. 10 s for 1 MB of 4
					// MB gives 40 s expected and 30 s left.
					int timeTotalExpected = (int)Math.Round((double)timeElapsed*((double)_ContentLength/transferSize));

					_FileUploadMonitor.Step1TimeElapsed = timeElapsed;
					_FileUploadMonitor.Step1TimeLeft = timeTotalExpected - timeElapsed;
					// Elapsed time is rounded to whole seconds, so within the first half second
					// the rate is reported as 0.
					if (timeElapsed == 0)
					{
						_FileUploadMonitor.Step1TransferRate = 0;
					}
					else
					{
						_FileUploadMonitor.Step1TransferRate = (int)Math.Round((double)transferSize/(double)timeElapsed);
					}
					_FileUploadMonitor.Step1CurSize = transferSize;
					// Percent is rounded, e.g. 1 MB of 4 MB gives 25.
					_FileUploadMonitor.Step1Percent = (int)Math.Round((double)transferSize/(double)_ContentLength*100);
				}
				
				if (_progress.IsUseMonitor == true)
				{
					int transferSize = _EntityBodyPos;
					DateTime now = DateTime.Now;
					TimeSpan ts = now - _progressStartTime;
					int timeElapsed = (int)Math.Round(ts.TotalSeconds);
					int timeTotalExpected = (int)Math.Round((double)timeElapsed*((double)_ContentLength/transferSize));

					_progress.TimeElapsed = timeElapsed;
					_progress.TimeLeft = timeTotalExpected - timeElapsed;
					if (timeElapsed == 0)
					{
						_progress.BytesPerSec = 0;
					}
					else
					{
						_progress.BytesPerSec = (int)Math.Round((double)transferSize/(double)timeElapsed);
					}
					_progress.TransferSize = transferSize;
					_progress.Percent = (int)Math.Round((double)transferSize/(double)_ContentLength*100);
				}

				// Zero bytes for a non-empty request means the stream ended early: both monitors
				// are marked closed, each waits one second before its progress info is destroyed,
				// and the read fails.
				if (readingBufferSize > 0 && bytesRead <= 0)
				{
					_FileUploadMonitor.IsUploadClosed = true;
					Thread.Sleep(1000);
					_FileUploadMonitor.DestroyProgressInfo();

					_progress.IsUploadClosed = true;
					Thread.Sleep(1000);
					_progress.DestroyProgressInfo();

					throw (new GarbeRexException("The Application was disconnected. Or Unknown Error!!"));
				}
			}
		}

#endregion

#region DummyEntityBody

		/// <summary>
		/// Growable byte buffer: it starts as 1024 zeroed bytes and grows in whole 1024-byte
		/// segments, keeping the written prefix.
		/// </summary>
		internal class DummyEntityBody
		{
			private const int      SEGMENTSIZE  = 1024;
			private byte[]         _entityBody  = null;
			private int            _length      = 0;
			private int            _position    = 0;

			public DummyEntityBody()
			{
				_entityBody = new byte[SEGMENTSIZE];
				_length = _entityBody.Length;
				_position = 0;

				Array.Clear(this._entityBody, 0, _length);
			}

			public byte[] EntityBody
			{
				get
				{
					return _entityBody;
				}
			}

			/// <summary>
			/// The count of bytes added, not the room the buffer has.
			/// </summary>
			public int Length
			{
				get
				{
					return _position;
				}
			}

			public void AddData(byte[] buffer, int bufferLength)
			{
				AddData(buffer, bufferLength, false);
			}

			/// <summary>
			/// Growth example: capacity 1024 and position 1000, adding 100 bytes plus CRLF needs
			/// 102 bytes with 24 free, so 78 is rounded up to 1024 and capacity becomes 2048.
			/// </summary>
			public void AddData(byte[] buffer, int bufferLength, bool isAddNewLineCharacters)
			{
				int lenRemained = _length - _position;
				int lenNewLineCharacters = 0;
				
				if (isAddNewLineCharacters)
				{
					lenNewLineCharacters = 2;
				}

				if (lenRemained < bufferLength + lenNewLineCharacters)
				{
					int lenRequested = bufferLength + lenNewLineCharacters - lenRemained;
					if (lenRequested % SEGMENTSIZE > 0)
					{
						lenRequested = ((int)(lenRequested / SEGMENTSIZE) + 1) * SEGMENTSIZE;
					}
					else
					{
						lenRequested = (int)(lenRequested / SEGMENTSIZE) * SEGMENTSIZE;
					}

					byte[] newBuffer = new byte[_length + lenRequested];

					Array.Clear(newBuffer, 0, _length + lenRequested);
					if (_position > 0)
					{
						Array.Copy(_entityBody, 0, newBuffer, 0, _position);
					}

					_entityBody = newBuffer;
					_length = _length + lenRequested;
				}

				// A zero length skips the copy, so a null buffer with length 0 only adds the CRLF,
				// if requested.
				if (bufferLength > 0)
				{
					Array.Copy(buffer, 0, _entityBody, _position, bufferLength);
					_position += bufferLength;
				}

				// Space for these two bytes was already reserved by the growth check above.
				if (isAddNewLineCharacters)
				{
					_entityBody[_position++] = 13;
					_entityBody[_position++] = 10;
				}
			}
		}

#endregion

	}
}
