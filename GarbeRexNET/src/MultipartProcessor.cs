/*
 * Parses a multipart/form-data request body part by part, saves uploaded file content to temporary
 * files, and rebuilds the body so that the rest of the request pipeline reads it instead.
 * ParseRequest scans the body line by line through MultipartDataInOut and hands each part that has
 * a Content-Disposition line to ParseStringField or ParseFileField. Bytes they read are copied
 * into the rebuilt body with WriteEntityBody, except file content: it goes through a filter chain
 * into a temp file, and a "TP: path" line takes its place. A special extension field switches to a
 * resumable mode in which WorkExtension, MakeNewPreparingInfo and UpdateExtensionInfo link the
 * upload to a staging file and a meta path. After the whole body is consumed, ReplaceWorkerRequest
 * uses reflection to install the rebuilt body in the host's request objects. Temp paths created
 * during the call are collected in one list so that they can be deleted if parsing throws.
 */
namespace GarbeRex.NET
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Web;
    using GarbeRex.NET.Filter;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Holds the request context and the upload environment for one request. ParseRequest is its
    /// only public method. It also changes Environment settings when the extension field arrives,
    /// so an instance should serve a single request.
    /// </summary>
    internal class MultipartProcessor : BaseComponent
    {
        #region VIRIABLE FIELDS

        private readonly byte[] CRLF = new byte[] { 0x0d, 0x0a };

        #endregion

        #region AUTO GENERATED PROPERTIES

        private HttpContext Context { get; set; }
        /// <summary>
        /// Supplies the text encoding, size limits, filter action and temp repository.
        /// ParseStringField overwrites some of these values partway through a request, and those
        /// changes reach every part read after that point.
        /// </summary>
        private DXTEnvironment Environment { get; set; }

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Uses the context of the request running on the current thread.
        /// </summary>
        public MultipartProcessor(DXTEnvironment environment)
            : this(HttpContext.Current, environment)
        {            
        }

        public MultipartProcessor(HttpContext context, DXTEnvironment environment)
            : base(context)
        {
            this.Context = context;         
            this.Environment = environment;
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// HTTP Multipart RFC1867 파일 업로드에 대한 요청 수행
        /// </summary>
        /// <returns>
        /// FileUploadInfo 구조체
        /// </returns>
        public FileUploadInfo ParseRequest()
        {
            bool isLine = false;
            string line = null;
            int count = 0;
            // A single buffer, reused for every line-level read in this method; each field parser
            // allocates its own buffer.
            byte[] buffer = new byte[GCs.REQUEST_BUFFER_SIZE];
            FileUploadInfo info = new FileUploadInfo();
            Dictionary<string, string> dictForm = null;
            // Built on the first file part and then reused for every later file part, so any state
            // the chain keeps carries across all files in the request.
            IFileUploadFilter filter = null;            
            // The raw worker request is needed twice: MultipartDataInOut reads the unparsed body
            // from it, and ReplaceWorkerRequest patches or wraps it at the end.
            HttpWorkerRequest wr = (HttpWorkerRequest)((IServiceProvider)this.Context).GetService(typeof(HttpWorkerRequest));
            // Only temp files created in normal mode are added here. Extension-mode staging files
            // are not listed, so a failure leaves them on disk for a later resume.
            List<string> listTemp = new List<string>();
            #region Preproc
            try
            {
                #region Multipart Class
                using (MultipartDataInOut inout = new MultipartDataInOut(wr, this.Environment))
                {
                    #region START OF REQUEST
                    // With no entity body, an empty result is returned and the worker request is
                    // left untouched.
                    if (!inout.HasEntityBody) return info;
                    #endregion
                    #region ALL ELEMENTS
                    // Each read returns up to one line. isLine is true only when the chunk ended
                    // at a CRLF; a chunk that filled the buffer without one is copied but never
                    // inspected.
                    while ((count = inout.ReadUntilCRLF(buffer, GCs.REQUEST_BUFFER_SIZE, out isLine)) > 0)
                    {
                        #region CONTINUE READING
                        // Every chunk read at this level, such as boundaries and the start of each
                        // part's headers, is echoed into the rebuilt body before it is examined.
                        inout.WriteEntityBody(buffer, 0, count);
                        #endregion

                        #region LINE CHECK
                        if (isLine)
                        {
                            // The decoded line still ends with its CRLF, which is why
                            // ParseContentDisposition strips "\r\n" first.
                            line = this.Environment.CharEncoding.GetString(buffer, 0, count);
                            GARTEFENUtil.Log(line);
                            #region CHECK CONTENTS-DISPOSITION
                            // Only a Content-Disposition line starts a part. The field parsers
                            // consume that part's remaining headers and its content up to the next
                            // boundary, so this loop continues just past the part.
                            if (line.StartsWith(GCs.CONTENT_DISPOSITION))
                            {
                                dictForm = ParseContentDisposition(line);
                                // The presence of a filename key, even with an empty value, marks
                                // a file part. For example, filename="" still goes to
                                // ParseFileField, which handles it as "no file selected".
                                if (!dictForm.ContainsKey("filename"))
                                {               
                                    ParseStringField(                                                
                                                inout, 
                                                dictForm, 
                                                info);
                                }
                                else
                                {
                                    // Initialize Filters for i_FileUploadControl
                                    if (filter == null)
                                    {
                                        // The pass-through filter is the innermost link. Each
                                        // following filter wraps the previous one, so
                                        // TotalSizeFilter is the outermost object that
                                        // ParseFileField calls. The limits and FilterAction are
                                        // read here, once; later changes to Environment do not
                                        // reach the chain.
                                        filter = new AllThroughFilter();
                                        filter = new FileExtensionNameFilter(
                                                    this.Environment.ExtensionTokens.ToArray(),
                                                    this.Environment.PermittedEmptyExtension,
                                                    this.Environment.FilterAction,
                                                    filter);
                                        filter = new FileSizeFilter(
                                                    this.Environment.MaxFileLength,
                                                    this.Environment.FilterAction,
                                                    filter);
                                        filter = new TotalSizeFilter(
                                                    this.Environment.MaxTotalLength,
                                                    this.Environment.FilterAction,
                                                    filter);
                                    }
                                    // Parse file field from multipart/form-data
                                    ParseFileField(
                                                inout, 
                                                dictForm,
                                                info,
                                                filter,
                                                listTemp);
                                }
                            }
                            #endregion
                        }
                        #endregion
                    }

                    // Logs the whole rebuilt body, including any text after the last boundary that
                    // the loop copied.
                    GARTEFENUtil.Log(
                                this.Environment.CharEncoding.GetString(
                                    inout.RestBody.ToArray()));
                    #endregion
                    #region REPLACE NEW WORKER REQUEST!!!!!
                    // Must run while inout is still open and after the body is fully read. Later
                    // code that reads this request's body then gets the rebuilt bytes instead of
                    // the drained original stream.
                    this.ReplaceWorkerRequest(
                                this.Context.Request,
                                wr,             
                                inout.RestBody.ToArray(),
                                inout.RestBody.Length);
                    #endregion
                }                
                #endregion                
                // info holds every accepted field. Current refers to the last part parsed.
                return info;
            }
            #endregion
            #region EXCEPTION
            #region GarbeRexException
            catch (GarbeRexException)
            {
                // A GarbeRexException, such as a client disconnect during a file read, is rethrown
                // unchanged after this request's temp files are deleted.
                this.DeleteAllTempFiles(listTemp);
                throw;
            }
            #endregion
            #region UnauthorizedAccessException
            catch (UnauthorizedAccessException e)
            {                
                // OUTPUT SOME INFO
                string dbgInfo = GARTEFENUtil.GetCurrentUserInfo();
                // DELETE TEMPORARY FILES
                DeleteAllTempFiles(listTemp);
                // THROW NEW
                throw new GarbeRexMultipartParseException("[DEXTNET.MultipartProcessor.ParseRequest] " +
                    "Current User Info: " + dbgInfo, e);
            }
            #endregion
            #region Exception
            catch (Exception e)
            {
                // Any other failure, including reflection errors in ReplaceWorkerRequest and bad
                // numbers in extension data, is wrapped with the method tag after cleanup.
                this.DeleteAllTempFiles(listTemp);
                throw new GarbeRexMultipartParseException("[DEXTNET.MultipartProcessor.ParseRequest]", e);
            }
            #endregion
            #endregion
        }


        #endregion

        #region PRIVATE METHODS

        #region HEADER

        /// <summary>
        /// Reads at most the second and third "; "-separated segments of the header into a
        /// case-sensitive dictionary. For example, 'Content-Disposition: form-data; name="f1";
        /// filename="a.txt"' gives name→f1 and filename→a.txt. Because the split limit is 3, any
        /// further parameters stay inside the third value: 'filename="a"; x="y"' gives filename→'a;
        /// x=y'.
        /// </summary>
        private Dictionary<string, string> ParseContentDisposition(string source)
        {
            source = source.Replace("\r\n", string.Empty);
            Dictionary<string, string> dictForm = new Dictionary<string, string>();
            // RemoveEmptyEntries does not protect form[1]: a header with no "; " separator yields
            // a one-element array.
            string[] form = source.Split(new string[] { "; " }, 3, StringSplitOptions.RemoveEmptyEntries);
            // All double quotes are removed, including any inside the value itself.
            form[1] = form[1].Replace("\"", "");
            string[] parameters = form[1].Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
            // Splitting at the first '=' only keeps values that contain '=' intact. A key with no
            // '=' is stored with an empty value.
            dictForm.Add(parameters[0], parameters.Length == 2 ? parameters[1] : "");
            if (form.Length == 3)
            {
                form[2] = form[2].Replace("\"", "");
                parameters = form[2].Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                dictForm.Add(parameters[0], parameters.Length == 2 ? parameters[1] : "");
            }
            return dictForm;
        }
        #endregion


        #region STRING ELEMENT

        /// <summary>
        /// Reads a text part's headers up to the blank line, then its value up to the boundary,
        /// echoing all of it into the rebuilt body. The value is decoded with the environment
        /// encoding; a charset from the part's Content-Type is only recorded on the element.
        /// </summary>
        private void ParseStringField(MultipartDataInOut inout, Dictionary<string, string> disposition, FileUploadInfo info)
        {
            #region LOCAL VARIABLES
            // FIRST CONTENT READING
            bool isLine = false;
            bool isBoundary = false;
            int count = 0;
            int length = 0;

            // SECOND HEADER READING
            byte[] buffer = new byte[GCs.REQUEST_BUFFER_SIZE];

            // STRING ELEMENT
            StringElement element = new StringElement(this.Environment) { Name = disposition["name"] };

            // FORM HEADERS
            int failSafe = 100;
            string line = null;
            string[] tokens = null;
            #endregion
            #region READ FORM HEADERS
            // A part may have at most 100 header reads. If no blank line appears within them,
            // reading moves on to the content anyway.
            while (failSafe > 0)
            {
                #region READ CONTENT
                length = inout.ReadUntilCRLF(buffer, GCs.REQUEST_BUFFER_SIZE, out isLine);
                inout.WriteEntityBody(buffer, 0, length);       // Remain ouput per each "CRLF"
                failSafe--;
                #endregion

                #region CHECK CONTENT
                if (isLine)
                {
                    line = this.Environment.CharEncoding.GetString(buffer, 0, length);
                    GARTEFENUtil.Log(line);
                    // A line that is empty apart from its CRLF ends the headers, as in MIME.
                    if (line.Trim().Length == 0) break;

                    // READ LINE IS INFORMATION AND JOIN ACTION             
                    tokens = DivideHeaderPart(line);
                    // Splits at every colon and its surrounding whitespace. "Content-Type:
                    // text/plain; charset=utf-8" stores the key Content-Type and the value
                    // "text/plain; charset=utf-8". A value containing a second colon keeps only
                    // the text before that colon.
                    element.FormHeaders.Add(tokens[0].Trim(), tokens.Length > 1 ? tokens[1].Trim() : string.Empty);
                    if (IsContentTypeFormHeader(line) && tokens.Length > 1)
                    {
                        // Continuing the example, the value splits at ';' into "text/plain" and
                        // "charset=utf-8", so MimeType is text/plain and Charset is utf-8.
                        tokens = DivideHeaderValuePart(tokens[1]);
                        element.MimeType = tokens[0].Trim();
                        element.Charset = this.GetCharsetFromContentTypePart(tokens.Length > 1 ? tokens[1].Trim() : null);
                    }
                }
                #endregion
            }
            #endregion
            #region READ CONTENTS
            using (MemoryStream ms = new MemoryStream())
            {
                // count is the length of the boundary at the end of the chunk when isBoundary is
                // true, so the content in a chunk is length - count bytes.
                while ((length = inout.ReadUntilBoundary(buffer, GCs.REQUEST_BUFFER_SIZE, out isBoundary, out count)) > 0)
                {
                    // Text fields stay in the rebuilt body: the content and the boundary that ends
                    // it are both echoed.
                    inout.WriteEntityBody(buffer, 0, length);           // Remain Output of CONTENT
                    // Only the content portion goes into the value stream; the boundary bytes are
                    // left out.
                    ms.Write(buffer, 0, isBoundary ? (length - count) : length);
                    if (isBoundary)
                    {
                        // Drops the CRLF that comes before the boundary and clamps at zero. For
                        // example, "abc\r\n" followed by the boundary leaves 3 bytes, "abc".
                        // Truncating the stream also works when that CRLF arrived in an earlier
                        // chunk.
                        ms.SetLength(ms.Length - 2 < 0 ? 0 : ms.Length - 2);
                        break;
                    }
                }
                #region APPEND FIELD VALUE
                ms.Position = 0;
                // Decoded with the environment encoding, not with element.Charset.
                element.Value = this.Environment.CharEncoding.GetString(ms.ToArray());
                GARTEFENUtil.LogLine("[" + element.Value + "]");
                GARTEFENUtil.Log(buffer, length - count, count, this.Environment.CharEncoding);
                #endregion
            }
            #endregion

            #region WORK EXTENSION FIELD
            // A case-sensitive, ordinal match on the field name. From here on this request runs in
            // extension mode: MaxTotalLength is set to -1, FilterAction to Error, and IsCompact to
            // false. The filter chain captures these values when it is built, so they only affect
            // it if this field comes before the first file part.
            if (element.Name.Equals(GCs.GARTEFEN_EXTENSION_ACTION))
            {
                info.IsExtensionMode = true;
                info.Extension = WorkExtension(element.Value);
                
                // Large File Upload모드에서는 HTML Substitution Parsing이 재구축되다보니,
                // <e:Form> 노드에 SubmitLimit이 0으로 지정되어 여기서 서버 사이드에서 업로드를 막음.
                // 초기 옵션 설정에의해 무시해야 하는 넘들이기도 함.
                this.Environment.MaxTotalLength = -1;
                this.Environment.FilterAction = FilterAction.Error;
                this.Environment.IsCompact = false;
            }
            #endregion
            // 대소문자 구분됨.

            #region UPDATE INFO
            info.Fields.AddElement(element.Name, element);
            // Current always points at the element parsed most recently, text or file.
            info.Current = element;
            #endregion
        }
        #endregion
        #region FILE ELEMENT

        /// <summary>
        /// multipart/form-data POST 요청에 대한 파일필드를 구문분석하는 코드
        /// </summary>
        /// <param name="inout">BRARETIA 멀티파트 구문 분석</param>
        /// <param name="disposition">멀티파트에 대한 Disposition</param>
        /// <param name="info">파일업로드에 대한 구조체</param>
        /// <param name="filter">필터링</param>
        /// <param name="tempList">임시 파일 경로 목록</param>        
        private void ParseFileField(
                        MultipartDataInOut inout, 
                        Dictionary<string, string> disposition, 
                        FileUploadInfo info,
                        IFileUploadFilter filter,
                        List<string> tempList)
        {
            #region LOCAL VARIABLES

            #region File Field Setting
            // FIRST CONTENT READING
            bool isCRLF = false;
            bool isBoundary = false;
            int count = 0;
            int length = 0;
            int totalLength = 0;

            // SECOND HEADER READING
            byte[] buffer = new byte[GCs.REQUEST_BUFFER_SIZE];

            // PURE FILE NAME
            string fileName = Path.GetFileName(disposition["filename"]);

            // FILE STREAM (WRITE LOCAL DISK)
            string tempFilePath = null;
            byte[] addedBytes = null;

            // EXTENSION MODE SUPPORT IS DIRTY HACK
            bool extMode = info.IsExtensionMode && info.Extension.Action == ExtensionActionType.Attaching;
            #endregion

            // FILE ELEMENT
            FileElement element = null;

            // FORM HEADERS
            int failSafe = 100;
            string line = null;
            string[] tokens = null;
            #endregion

            #region INIT FILE ELEMENT
            // The name and extension come from the stripped name: "a.tar.gz" gives
            // FileNameWithoutExt "a.tar" and FileExtension ".gz". The extension keeps its leading
            // dot.
            element = new FileElement(this.Environment) 
                        { 
                            Name = disposition["name"],
                            FullName = disposition["filename"],
                            FileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName),                        
                            FileExtension = Path.GetExtension(fileName)
                        };
            // Set before any checks because CheckFileSignature later reads the element back from
            // info.Current.
            info.Current = element;   
            #endregion
            #region READ FORM HEADERS
            // Same header loop as in ParseStringField: at most 100 reads, ending at the blank
            // line. Each header line is echoed into the rebuilt body.
            while (failSafe > 0)
            {
                #region READ CONTENT
                length = inout.ReadUntilCRLF(buffer, GCs.REQUEST_BUFFER_SIZE, out isCRLF);
                inout.WriteEntityBody(buffer, 0, length);
                failSafe--;
                #endregion

                #region CHECK CONTENT
                if (isCRLF)
                {
                    line = this.Environment.CharEncoding.GetString(buffer, 0, length);
                    GARTEFENUtil.Log(line);                    
                    if (!(line.Trim().Length > 0))
                    {
                        break;
                    }                    

                    // READ LINE IS INFORMATION AND JOIN ACTION
                    tokens = DivideHeaderPart(line);
                    element.FormHeaders.Add(tokens[0].Trim(), tokens.Length > 1 ? tokens[1].Trim() : string.Empty);
                    if (IsContentTypeFormHeader(line) && tokens.Length > 1)
                    {
                        tokens = DivideHeaderValuePart(tokens[1]);
                        element.MimeType = tokens[0].Trim();
                        element.Charset = this.GetCharsetFromContentTypePart(tokens.Length > 1 ? tokens[1].Trim() : null);
                    }
                }
                #endregion
            }
            #endregion

            #region FILTER FILE ITEM
            // A name that fails the Windows file-name check aborts the whole request; ParseRequest
            // then deletes the temp files created so far.
            if (!string.IsNullOrWhiteSpace(element.FileName) && !GARTEFENUtil.IsWindowsAvailableFileName(element.FileName))
            {
                throw new GarbeRexMultipartParseException("[DEXTNET.MultipartProcessor.ParseFileField] " +
                    "Not available filename[" + element.FileName + "].");
            }
            // <input type="file" /> 요소에서 선택한 화일이 없을 때
            if (string.IsNullOrWhiteSpace(element.FileName))
            {
                // -1 in both lengths marks "no file selected", as distinct from a selected file of
                // zero bytes.
                element.FileLength = -1;
                element.OriginalFileLength = -1;
                // 선택되지 않았음.
                length = inout.ReadUntilCRLF(buffer, GCs.REQUEST_BUFFER_SIZE, out isCRLF);     // CRLF
                inout.WriteEntityBody(buffer, 0, length);
                GARTEFENUtil.Log(buffer, 0, length, this.Environment.CharEncoding);
                length = inout.ReadUntilCRLF(buffer, GCs.REQUEST_BUFFER_SIZE, out isCRLF);     // BOUNDARY
                inout.WriteEntityBody(buffer, 0, length);
                GARTEFENUtil.Log(buffer, 0, length, this.Environment.CharEncoding);
            }
            else
            {   // 화일 선택한 경우에
            #endregion
                #region WORK TEMPROARY FILE
                #region CHECK WHETHER EXTENSION EXIST
                // Extension attach mode writes into the staging file recorded by the extension
                // info. That file must already exist, since an earlier Preparing request created
                // it.
                if (extMode)
                {
                    tempFilePath = info.Extension.LocalFilePath;
                    if (!File.Exists(tempFilePath))
                    {
                        throw new GarbeRexMultipartParseException("[DEXTNET.MultipartProcessor.ParseFileField] " +
                            "Unique temporary file[" + tempFilePath + "] does not exists. (extension mode)");
                    }
                }
                #endregion
                #region READY TO NEW TEMP NAME
                else
                {
                    // Creates the temp repository if it is missing. Each file then gets a fresh
                    // name made of the prefix, a GUID and the temp extension.
                    if (!Directory.Exists(this.Environment.TempRepository))
                    {
                        Directory.CreateDirectory(this.Environment.TempRepository);
                    }
                    tempFilePath = Path.Combine(
                                    this.Environment.TempRepository,
                                    GCs.TEMP_PREFIX + Guid.NewGuid().ToString("D") + GCs.TEMP_EXTENSION);
                    if (File.Exists(tempFilePath))
                    {
                        throw new GarbeRexMultipartParseException("[DEXTNET.MultipartProcessor.ParseFileField] " +
                            "Unique temporary file[" + tempFilePath + "] already exists.");
                    }
                    // Added to the cleanup list before anything is written, so a failure during
                    // the write still removes the partial file.
                    tempList.Add(tempFilePath);
                }
                #endregion
                #endregion

                #region WORK TEMPORARY PATH                
                // The file content is not copied into the rebuilt body. Instead, this line appears
                // where the content was, right after the part's blank header line. Its trailing
                // CRLF takes the place of the CRLF before the boundary, so later readers see "TP:
                // <path>" as the part's value.
                addedBytes = this.Environment.CharEncoding.GetBytes("TP: " + tempFilePath + "\r\n");
                inout.WriteEntityBody(addedBytes, 0, addedBytes.Length);
                GARTEFENUtil.LogLine("temp file path = " + tempFilePath);
                #endregion

                #region SAVE FILE
                long tempSize = 0;
                // Append resumes a staging file in extension attach mode; Create makes a new file,
                // or truncates one.
                using (FileStream fs = new FileStream(tempFilePath, extMode ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {                    
                    // The filter chain receives the upload info and the open file stream; the
                    // content below is written through the filter rather than to fs directly.
                    filter.SetFileStream(info, fs);
                    do
                    {                        
                        #region DISCONNECTED WORK !!!!!
                        // Checked before every chunk so that a dropped client stops a long upload.
                        // GarbeRexException is rethrown unchanged by ParseRequest after cleanup.
                        if (!this.Context.Response.IsClientConnected)
                        {
                            throw new GarbeRexException("DEXTNET.MultipartProcessor.ParseFileField] " +
                                "The reading the entity was stopped because the current client is disconnected!");
                        }
                        #endregion

                        #region FILE INPUT/OUPUT PROCESSING                        
                        length = inout.ReadUntilBoundary(buffer, GCs.REQUEST_BUFFER_SIZE, out isBoundary, out count);
                        // Only the content part of the chunk is used; the boundary bytes at its
                        // end are left out.
                        totalLength = isBoundary ? (length - count) : length;
                        filter.Write(buffer, 0, totalLength);
                        // tempSize counts every content byte received, including the trailing
                        // CRLF, whatever the filter did with them.
                        tempSize += totalLength;
                        #endregion                        
                    } while (!isBoundary);

                    // Chop off CRLF
                    fs.SetLength(filter.FileSize - 2 < 0 ? 0 : filter.FileSize - 2);
                    // Remain boundary in stream for next process.
                    inout.WriteEntityBody(buffer, (length - count), count);
                }                
                element.IsFiltered = (filter.Status == FilterActionStatus.Filtered);
                // For example, a 10-byte file arrives as 12 content bytes with its CRLF. If the
                // filter passed all of them, FileLength is 10; tempSize is 12 and
                // OriginalFileLength is also 10.
                element.FileLength = filter.FileSize - 2 < 0 ? 0 : filter.FileSize - 2;     // Exclude CRLF for filesize.
                element.OriginalFileLength = tempSize - 2;
                element.TempFilePath = tempFilePath;
                // Get file size from file system to check more.
                FileInfo tempFI = new FileInfo(tempFilePath);                
                // The size on disk is read back from the file system. In extension mode it also
                // becomes LocalFileSize, the number of bytes staged so far.
                long localFileSize = tempFI.Length;
                if (extMode)
                {
                    // In extension mode the original length is the full file size the client
                    // declared, not the size of this chunk.
                    element.OriginalFileLength = info.Extension.FileSize;   // overwrite size
                    info.Extension.LocalFileSize = localFileSize;
                    GARTEFENUtil.LogLine(string.Format("temp file size = {0} / {1} (extension mode)", localFileSize, info.Extension.FileSize));
                }
                else
                {                    
                    GARTEFENUtil.LogLine(string.Format("temp file size = {0}", localFileSize));

                }
                GARTEFENUtil.LogLine(buffer, totalLength, count, this.Environment.CharEncoding);
                #endregion
            }
            #region EXTENSION CHECK
            // When the extension info reports completion, the action becomes Done, which enables
            // the signature check and image detection below.
            if (extMode && info.Extension.IsDone)
            {
                info.Extension.Action = ExtensionActionType.Done;
            }
            // Signature checking runs for normal uploads and for an extension upload marked Done,
            // never for an unfinished staged file.
            if (!info.IsExtensionMode || info.IsExtensionMode && info.Extension.Action == ExtensionActionType.Done)
            {
                CheckFileSignature(info);
            }
            #endregion
            #region UPDATE INFO
            // 필터 옵션이 Compact한데, 저장에 실패한 파일의 경우에
            if (!(this.Environment.IsCompact && !element.IsEligibleFile))
            {                
                info.Fields.AddElement(element.Name, element);

                if (!info.IsExtensionMode || info.IsExtensionMode && info.Extension.Action == ExtensionActionType.Done)
                {
                    // 이미지 여부 조사
                    SeeIfImage(element);
                }
            }
            #endregion
        }

        /// <summary>
        /// Checks the saved file against signature data for its extension. It does nothing for
        /// empty, already filtered or NoChecking cases. Absence matters only under AbsenceNotAllow;
        /// a Different result is acted on under any other checking method. With FilterAction Error
        /// the request fails; with Flushing the temp file is emptied and the element marked
        /// filtered; any other action leaves the file as it is.
        /// </summary>
        private void CheckFileSignature(FileUploadInfo info)
        {
            // Only called after ParseFileField has set Current to a FileElement, so the cast
            // yields a non-null element.
            FileElement element = info.Current as FileElement;
            if (element.IsEmpty)
            {
                return;
            }
            // 파일 내용 길이가 0인 경우 아예 필터링 된 것이기에
            if (element.IsFiltered)
            {
                return;
            }
            //==== FILE SIGNATURE CHECK ============================================
            if (this.Environment.MethodFileSignatureChecking == FileSignatureMethod.NoChecking)
            {
                return;
            }
            // The lowercased extension still carries its dot, for example ".png".
            FileSignatureResult ret = GlobalFileSignatureGroupList.Instance.Analyze(
                                                      element.FileExtension.ToLower(),
                                                      element.TempFilePath);                
            GARTEFENUtil.LogLine(string.Format("The result of file signature analyzing({0}) is {1}.", element.FileExtension, ret));
            if (ret == FileSignatureResult.Absence)
            {
                if (this.Environment.MethodFileSignatureChecking == FileSignatureMethod.AbsenceNotAllow)
                {
                    // ERROR
                    if (this.Environment.FilterAction == FilterAction.Error)
                    {
                        throw new GarbeRexMultipartParseException("[DEXTNET.MultipartProcessor.CheckFileSignature] " +
                            "The extension name of the file[" + element.FileName + "] is not in the file signature data.");
                    }
                    // FLUSHING
                    else if (this.Environment.FilterAction == FilterAction.Flushing)
                    {
                        element.IsFiltered = true;
                        element.FileLength = 0;     // 파일사이즈를 0Byte로 설정
                        // File.Create truncates the existing temp file to zero bytes, and Close
                        // releases the handle at once. OriginalFileLength keeps the received size
                        // for the log and for reporting.
                        File.Create(element.TempFilePath).Close(); // 화일을 찌우고
                        GARTEFENUtil.LogLine(string.Format("temp file({0}) is flushed by analyzing signature[absence]. (0 / {1}", element.FileName, element.OriginalFileLength));
                        if (info.IsExtensionMode)
                        {
                            info.Extension.LocalFileSize = 0;   // LocalFileSize 역시 0 될 것.
                        }
                    }
                }
            }
            else if (ret == FileSignatureResult.Different)
            {
                // ERROR
                if (this.Environment.FilterAction == FilterAction.Error)
                {
                    throw new GarbeRexMultipartParseException("[DEXTNET.MultipartProcessor.CheckFileSignature] " +
                        "The file[" + element.FileName + "] is not same to the " + element.FileExtension.ToUpper() + " format.");
                }
                // FLUSHING
                else if (this.Environment.FilterAction == FilterAction.Flushing)
                {
                    element.IsFiltered = true;
                    element.FileLength = 0;     // 파일사이즈를 0Byte로 설정
                    // Same truncation as in the absence branch; the file stays in place with zero
                    // length.
                    File.Create(element.TempFilePath).Close(); // 화일을 찌우고
                    GARTEFENUtil.LogLine(string.Format("temp file({0}) is flushed by analyzing signature[different]. (0 / {1}", element.FileName, element.OriginalFileLength));
                    if (info.IsExtensionMode)
                    {
                        info.Extension.LocalFileSize = 0;   // LocalFileSize 역시 0 될 것.
                    }
                }
            }
        }

        /// <summary>
        /// 요소내 파일이 이미지인지 아닌지 확인해서 요소의 IsImage를 업데이트한다.
        /// </summary>
        /// <param name="element">파일 요소</param>
        private void SeeIfImage(FileElement element)
        {
            // Empty elements have no temp file to open.
            if (element.IsEmpty) return;

            try
            {
                // The image is disposed inside the using block, so the temp file is no longer held
                // open when the later pipeline reads it.
                using (System.Drawing.Image img = ImageProc.GetImage(element.TempFilePath))
                {
                    element.ImageFormat = img.RawFormat;
                    element.ImageWidth = img.Width;
                    element.ImageHeight = img.Height;
                    element.IsImage = true;
                }
            }
            catch
            {
            }
        }
        #endregion

        #region SPECIAL FOR EXTENSION

        /// <summary>
        /// Reads the extension field's value as "name=value" lines, split at the first '=', with
        /// the value trimmed and the name not. Unknown names are ignored. The action then chooses
        /// the path: Preparing with no key makes a new staging file, Preparing with a key or
        /// Attaching loads existing state, and any other action throws.
        /// </summary>
        private ExtensionInfo WorkExtension(string content)
        {
            string line = null;
            string[] tokens = null;
            string name = null;
            string value = null;

            ExtensionInfo info = new ExtensionInfo();
            using (StringReader sr = new StringReader(content))
            {
                while ((line = sr.ReadLine()) != null)
                {
                    tokens = line.Split(
                                            new char[] { '=' },
                                            2,
                                            StringSplitOptions.RemoveEmptyEntries);
                    // A blank line produces no tokens and stops parsing, so any lines after it are
                    // ignored.
                    if (tokens.Length == 0) break;
                    name = tokens[0];
                    value = tokens.Length == 2 ? tokens[1].Trim() : "";

                    if (name.Equals(GCs.GARTEFEN_EXTENSION_ACTION_TYPE) && value.Equals(GCs.GARTEFEN_EXTENSION_ACTION_TYPE_PREPARING))           // STATUS
                    {
                        info.Action = ExtensionActionType.Preparing;
                    }
                    else if (name.Equals(GCs.GARTEFEN_EXTENSION_ACTION_TYPE) && value.Equals(GCs.GARTEFEN_EXTENSION_ACTION_TYPE_ATTACHING))      // RESUME
                    {
                        info.Action = ExtensionActionType.Attaching;
                    }
                    else if (name.Equals(GCs.GARTEFEN_EXTENSION_ACTION_KEY))                                     // key
                    {
                        info.Key = value;                        
                    }
                    else if (name.Equals(GCs.GARTEFEN_EXTENSION_ACTION_NAME))                                    // name
                    {
                        info.Filename = value;
                    }
                    else if (name.Equals(GCs.GARTEFEN_EXTENSION_ACTION_LOCAL))                                   // local
                    {
                        info.RemotePath = value;
                    }
                    else if (name.Equals(GCs.GARTEFEN_EXTENSION_ACTION_SIZE))                                    // size
                    {
                        // A non-numeric size throws here, and ParseRequest wraps the error in a
                        // parse exception.
                        info.FileSize = Convert.ToInt64(value);
                    }
                    else if (name.Equals(GCs.GARTEFEN_EXTENSION_ACTION_MODIFIED))                                   // modified
                    {
                        info.Modified = value;
                    }
                }
            }

            // START
            if (info.Action == ExtensionActionType.Preparing)
            {
                if (string.IsNullOrEmpty(info.Key))
                {
                    info = MakeNewPreparingInfo(info);
                }
                else
                {
                    info = UpdateExtensionInfo(info);
                }
            }
            // RESUME
            else if (info.Action == ExtensionActionType.Attaching)
            {
                info = UpdateExtensionInfo(info);
            }
            else
            {
                throw new GarbeRexMultipartParseException("[DEXTNET.MultipartProcessor.WorkExtension] " +
                    "There is a large file upload request but the data to GARTEFEN_EXTENSION_ACTION_TYPE is omitted.");
            }

            return info;
        }

        /// <summary>
        /// Creates an empty, GUID-named staging file in the temp repository and derives its meta
        /// path by appending a suffix. The meta path is encrypted into the key the client sends
        /// back later. The meta file itself is not written here, and only IOException is wrapped.
        /// </summary>
        private ExtensionInfo MakeNewPreparingInfo(ExtensionInfo oInfo)
        {
            try
            {
                #region MAKE TEMPORARY FILE FOR EXTENSION MODE
                if (!Directory.Exists(this.Environment.TempRepository))
                {
                    Directory.CreateDirectory(this.Environment.TempRepository);
                }
                FileInfo tempFI = new FileInfo(Path.Combine(
                                    this.Environment.TempRepository,
                                    GCs.TEMP_PREFIX + Guid.NewGuid().ToString("D") + GCs.TEMP_EXTENSION));
                if (tempFI.Exists)
                {
                    throw new GarbeRexMultipartParseException(string.Format("[DEXTNET.MultipartProcessor.MakeNewPreparingStatus] " +
                        "Unique temporary file[{0}] already exists for extension mode.", tempFI.FullName));
                }
                // Creates a zero-length file and closes the handle at once, so a later Append-mode
                // FileStream can open it.
                tempFI.Create().Close();
                #endregion
                #region MAKE TEMPORARY META INFORMATION FILE
                FileInfo metaFI = new FileInfo(tempFI.FullName + GCs.GARTEFEN_EXTENSION_META_SUFFIX);
                // FileInfo caches its state from the Exists check, when the file did not yet
                // exist. Without Refresh, reading Length would fail.
                tempFI.Refresh();
                #endregion
                // LocalFileSize is 0 for the new file. The client's name, size, path and modified
                // values are copied so that a later ValidMetaStatus check can compare against
                // them.
                return new ExtensionInfo()
                {
                    LocalFilePath = tempFI.FullName,
                    LocalFileSize = tempFI.Length,
                    Filename = oInfo.Filename,
                    FileSize = oInfo.FileSize,
                    RemotePath = oInfo.RemotePath,
                    Action = ExtensionActionType.Preparing,
                    Modified = oInfo.Modified,
                    Key = ExtensionKeyCryptor.Encrypt(metaFI.FullName),
                    MetaFilePath = metaFI.FullName
                };
                }
            catch (IOException e)
            {
                throw new GarbeRexMultipartParseException("[DEXTNET.MultipartProcessor.MakeNewPreparingStatus]", e);
            }
        }

        private ExtensionInfo UpdateExtensionInfo(ExtensionInfo oInfo)
        {
            ExtensionInfo nInfo = new ExtensionInfo();
            // WorkExtension's parsed info does not assign MetaFilePath, so for client data the
            // meta path comes from decrypting Key.
            string metaPath = string.IsNullOrEmpty(oInfo.MetaFilePath)
                        ? ExtensionKeyCryptor.Decrypt(oInfo.Key)
                        : oInfo.MetaFilePath;
            try
            {
                #region EXTENSION META EXISTS
                // The stored state replaces the client values, except that the client's key and
                // action are kept.
                nInfo = ExtensionInfo.DeserializeFromMetaFile(metaPath);
                nInfo.Key = oInfo.Key;
                nInfo.Action = oInfo.Action;
                #endregion
            }
            catch (FileNotFoundException)
            {
                #region NO EXTENSION META FILE
                // A missing meta file lets a Preparing request start fresh but makes an Attaching
                // request fail, since there is nothing to append to.
                if (oInfo.Action == ExtensionActionType.Preparing)
                {
                    return MakeNewPreparingInfo(oInfo);
                }
                else if (oInfo.Action == ExtensionActionType.Attaching)
                {
                    throw new GarbeRexMultipartParseException("[DEXTNET.MultipartProcessor.UpdateExtensionInfo] " +
                        "File can not be appended because meta information file(" + metaPath + ") of the extension mode does not exist.");
                }
                #endregion
            }
            // PREPARING수행했을 때 및 대용량 파일 업로드 계속하던 중 재접속시 생기는 문제에 대해 처리.
            if (!ValidMetaStatus(nInfo, oInfo))
            {
                #region CHECK META DATASET
                // Mismatched metadata means the client is describing a different file. Preparing
                // then starts over with a new staging file; Attaching fails.
                if (oInfo.Action == ExtensionActionType.Preparing)
                {
                    nInfo = MakeNewPreparingInfo(oInfo);
                }
                else if (oInfo.Action == ExtensionActionType.Attaching)
                {
                    throw new GarbeRexMultipartParseException("[DEXTNET.MultipartProcessor.UpdateExtensionInfo] " +
                        "File can not be appended because meta information file(" + metaPath + ") of the extension mode does not correspond.");
                }
                #endregion
            }
            else
            {
                #region SET LATEST SIZE OF STAGING FILE
                FileInfo fi = new FileInfo(nInfo.LocalFilePath);
                // Reports how many bytes are already staged on disk, or 0 if the staging file is
                // gone.
                nInfo.LocalFileSize = fi.Exists ? fi.Length : 0;
                #endregion
            }
            return nInfo;
        }

        /// <summary>
        /// Matches only if size, name, remote path and modified value are all equal. The string
        /// comparisons are ordinal and case-sensitive.
        /// </summary>
        private bool ValidMetaStatus(ExtensionInfo source, ExtensionInfo target)
        {
            bool isFileSizeOK = source.FileSize == target.FileSize;
            bool isFilenameOK = source.Filename.Equals(target.Filename);
            bool isRemotePathOK = source.RemotePath.Equals(target.RemotePath);
            bool isModifiedOK = source.Modified.Equals(target.Modified);
            var ret = isFileSizeOK && isFilenameOK && isRemotePathOK && isModifiedOK;
            return ret;
        }


        #endregion

        #region REPLACE WORKER REQUEST WITH BODY FROM CLIENT

        /// <summary>
        /// FIRST READ FROM HTTP.SYS ENTITY BODY
        ///     - PreloadedContent는 이미 Drain한 상태이므로 가져오지 않고 EntityStream로 새로 받아옴.
        /// </summary>
        /// <param name="req"></param>
        /// <param name="wr"></param>
        /// <param name="entity"></param>
        /// <param name="len"></param>
        private void ReplaceWorkerRequest(HttpRequest req, HttpWorkerRequest wr, byte[] entity, long len)
        {
            // Walks from the worker request's runtime type up through its base types and stops at
            // the first recognized host type. ISAPI and Cassini are patched in place through their
            // preloaded-content fields. IIS7 and Mono get a GarbeRexWorkerRequest wrapper swapped
            // into HttpRequest's private field. Each branch also sets the request's cached content
            // length to the rebuilt size.
            Type type = wr.GetType();
            BindingFlags flags =
                BindingFlags.Instance |
                BindingFlags.Public | BindingFlags.NonPublic;
            for (; type != null; type = type.BaseType)
            {
                GARTEFENUtil.LogLine(string.Format("HttpWorkderRequest name = {0}", type.FullName));
                #region WHEN ISAPI
                if (string.Compare(type.FullName, GCs.HTTP_WORKER_REQUEST_NAME_ISAPI, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // These fields are found by private name. If a field is absent, GetField
                    // returns null, and the resulting exception reaches ParseRequest's general
                    // catch.
                    type.GetField("_contentAvailLength", flags).SetValue(wr, (int)len);
                    type.GetField("_contentTotalLength", flags).SetValue(wr, (int)len);
                    type.GetField("_preloadedContent", flags).SetValue(wr, entity);
                    type.GetField("_preloadedContentRead", flags).SetValue(wr, true);                    
                    req.GetType().GetField("_contentLength", flags).SetValue(req, (int)len);

                    break;
                }
                #endregion
                #region WHEN IIS7WORKERREQUEST
                else if (string.Compare(type.FullName, GCs.HTTP_WORKER_REQUEST_NAME_IIS7, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    GarbeRexWorkerRequest braretiaWr = new GarbeRexWorkerRequest(wr, entity);
                    // The IIS7 branch narrows the lookup to non-public instance fields of
                    // HttpRequest.
                    flags = BindingFlags.Instance | BindingFlags.NonPublic;
                    req.GetType().GetField("_wr", flags).SetValue(req, braretiaWr);
                    req.GetType().GetField("_contentLength", flags).SetValue(req, (int)len);
                    GARTEFENUtil.LogLine(string.Format("MemoryStream length = {0}", (int)len));

                    break;
                }
                #endregion
                #region WHEN MONO (ALL ITS WORKER REQUESTS DERIVE FROM SIMPLEWORKERREQUEST)
                else if (string.Compare(type.FullName, "System.Web.Hosting.SimpleWorkerRequest", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    GarbeRexWorkerRequest braretiaWr = new GarbeRexWorkerRequest(wr, entity);
                    req.GetType().GetField("worker_request", flags).SetValue(req, braretiaWr);
                    req.GetType().GetField("content_length", flags).SetValue(req, (int)len);

                    break;
                }
                #endregion
                #region WHEN CASSINI
                else if (string.Compare(type.FullName, GCs.HTTP_WORKER_REQUEST_NAME_VSHOST, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    type.GetField("_contentLength", flags).SetValue(wr, (int)len);
                    type.GetField("_preloadedContent", flags).SetValue(wr, entity);
                    type.GetField("_preloadedContentLength", flags).SetValue(wr, (int)len);
                    req.GetType().GetField("_contentLength", flags).SetValue(req, (int)len);

                    break;
                }
                #endregion
            }

            // type ends as null only when the walk passed the root of the hierarchy without a
            // match.
            if (type == null)
            {
                throw new GarbeRexMultipartParseException("[DEXTNET.MultipartProcessor.ReplaceWorkerRequest] " +
                    "Proper instance of HttpWorkerRequest can't be found. Unsupport platform!");
            }
        }

        #endregion

        #region DELETE TEMPORARY FILES

        /// <summary>
        /// Deletes files on a best-effort basis and counts the deletes that did not throw.
        /// File.Delete does not throw for a path that is already gone, so such paths are counted
        /// too. Failures are swallowed so the exception that triggered cleanup keeps propagating.
        /// </summary>
        private int DeleteAllTempFiles(List<string> tempList)
        {
            int count = 0;
            foreach (string temp in tempList)
            {
                try
                {
                    File.Delete(temp);
                    count++;
                }
                catch
                {
                    // POSSIBLE UNAUTHRIZED EXCEPTION IS OCCURRED.
                }
            }
            return count;
        }

        #endregion

        #region DIVIDING HEADER PART

        private string GetContentType(string line)
        {
            // Splits at every colon, so "Content-Type: a:b" returns "a"; with no value, it returns
            // an empty string.
            string[] tokens = line.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            // content-type value found
            if (tokens.Length >= 2)
            {
                return tokens[1].Trim();
            }
            // content-type value not found
            else
            {
                return string.Empty;
            }
        }

        private string[] DivideHeaderPart(string source)
        {
            // Splits at every colon together with its surrounding whitespace. "Name : value" gives
            // ["Name", "value"].
            return Regex.Split(source, @"\s*:\s*", RegexOptions.Compiled);
        }

        private bool IsContentTypeFormHeader(string source)
        {
            if (source == null) return false;
            // A case-sensitive, culture-sensitive prefix match at position 0; a null line is not a
            // Content-Type header.
            return source.IndexOf(GCs.CONTENT_DISPOSITION_CONTENTTYPE) == 0;
        }

        private string[] DivideHeaderValuePart(string source)
        {
            return Regex.Split(source, @"\s*;\s*", RegexOptions.Compiled);
        }

        /// <summary>
        /// "charset=utf-8" returns "utf-8". Text without '=' is returned whole, and with several
        /// '=' only the second piece is returned.
        /// </summary>
        private string GetCharsetFromContentTypePart(string source)
        {
            if (source == null) return null;
            string[] tokens = Regex.Split(source, @"\s*=\s*", RegexOptions.Compiled);
            if (tokens.Length == 1)
            {
                return tokens[0];
            }
            else
            {
                return tokens[1];
            }
        }

        #endregion

        #endregion
    }
}
