using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Configuration;
using System.Web.Configuration;

using System.Xml;

namespace GarbeRex.NET
{
    public static class GARTEFENUtil
    {
        public static T ReleaseDisposableObject<T>(T obj)
            where T : IDisposable
        {
            if(obj != null)
            {
                MethodInfo cm = obj.GetType().GetMethod("Close", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
                if(cm != default(MethodInfo))
                    cm.Invoke(obj, null);
                else
                    obj.Dispose();
            }
            return default(T);
        }

        public enum HashAlgorithmType { MD5, SHA1, SHA256, SHA512 }

        public delegate bool TryParseDelegate<T>(String s, out T result);

        public static bool TryParseNullable<T>(string s, out Nullable<T> result, TryParseDelegate<T> trydelegate)
            where T : struct
        {
            result = default(Nullable<T>);
            if(s == null)
            {
                result = default(Nullable<T>);
                return true;
            }
            T temp = default(T);
            var ret = trydelegate(s, out temp);
            result = new Nullable<T>(temp);
            return ret;
        }

        public static bool TryParseNullable<T>(string s, out Nullable<T> result, TryParseDelegate<T> trydelegate, bool useDefaultValue)
            where T : struct
        {
            result = default(Nullable<T>);
            if(s == null)
            {
                result = default(Nullable<T>);
                return true;
            }
            T temp = default(T);
            var ret = trydelegate(s, out temp);
            if(ret || useDefaultValue)
                result = new Nullable<T>(temp);
            return ret;
        }

        public static bool IsMultipart(String contentType)
        {
            return contentType.StartsWith("multipart/form-data", StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool IsPostMethod(String method)
        {
            return method.Equals("post", StringComparison.InvariantCultureIgnoreCase);
        }

        public static String GetMultipartBoundary(String contentType)
        {
            string ret;
            var path = "boundary=";
            int idx = contentType.LastIndexOf(path, StringComparison.InvariantCultureIgnoreCase);
            if(idx == -1)
                throw new GarbeRexException(string.Format("Boundary dosen't exist. Content-Type: {0}", contentType));

            ret = contentType.Substring(idx + path.Length);
            if(ret.Length <= 0)
                throw new GarbeRexException(string.Format("Boundary dosen't exist. Content-Type: {0}", contentType));
            
            return ret;
        }

        public static bool IsBoundaryLine(byte[] boundary, byte[] source, int len)
        {
            if(boundary.Length != len)
                return false;

            for(int i = 0; i < boundary.Length; i++)
                if(boundary[i] != source[i])
                    return false;

            return true;
        }

        internal static HashAlgorithm CreateHashProvider(HashAlgorithmType algorithm)
        {
            HashAlgorithm hasher = null;
            switch(algorithm)
            {
            case HashAlgorithmType.MD5:
                hasher = new MD5CryptoServiceProvider();
                break;
            case HashAlgorithmType.SHA1:
                hasher = new SHA1CryptoServiceProvider();
                break;
            case HashAlgorithmType.SHA256:
                hasher = new SHA256CryptoServiceProvider();
                break;
            case HashAlgorithmType.SHA512:
                hasher = new SHA512CryptoServiceProvider();
                break;
            }
            return hasher;
        }

        public static byte[] Hash(byte[] source, HashAlgorithmType algorithm = HashAlgorithmType.SHA256)
        {
            using(var hasher = CreateHashProvider(algorithm))
                return hasher.ComputeHash(source);
        }

        public static byte[] Hash(byte[] source, int offset, int count, HashAlgorithmType algorithm = HashAlgorithmType.SHA256)
        {
            using(var hasher = CreateHashProvider(algorithm))
                return hasher.ComputeHash(source, offset, count);
        }

        public static byte[] Hash(System.IO.Stream source, HashAlgorithmType algorithm = HashAlgorithmType.SHA256)
        {
            using(var hasher = CreateHashProvider(algorithm))
                return hasher.ComputeHash(source);
        }

        public static void TryToDeleteFile(FileInfo file, int hope = 5)
        {
            TryToDeleteFile(file.FullName, hope);
        }

        public static void TryToDeleteFile(string path, int hope = 5)
        {
            if(hope < 1) hope = 1;
            do
            {
                try
                {
                    if(System.IO.File.Exists(path))
                        System.IO.File.Delete(path);
                }
                catch(Exception)
                {
                    --hope;
                    continue;
                }
                break;
            }
            while(hope > 0);
        }

        /// <summary>
        /// 設定ファイル名の検査
        /// 空白・' . 'で始まる・' . 'で終わる場合はfalseとなる
        /// 禁止文字については別途
        /// </summary>
        public static bool IsWindowsAvailableFileName(String filename)
        {
            var name = filename.Trim();
            var head = name.IndexOf(".");
            var tail = name.LastIndexOf(".");
            return name.Length > 0 && head != 0 && tail != name.Length - 1;
        }

        public static void StreamCopyForOnline(HttpContext context, String source, String destiny, int bufferSize)
        {
            using(var src = new System.IO.FileStream(source, FileMode.Open, FileAccess.Read))
            using(var dst = new System.IO.FileStream(destiny, FileMode.Create, FileAccess.Write))
            {
                var buffer = new byte[bufferSize];
                var copysize = src.Length;
                var readbytes = 0;
                bool stopCopying = false;
                // This lambda expression captures the "stopCopying" variable
                var onDisposedApplication = new EventHandler((x, xe)=> stopCopying = true);
                try
                {
                    context.ApplicationInstance.Disposed += onDisposedApplication;
                    src.Position = dst.Position = 0;
                    while(copysize > 0)
                    {
                        if(!context.Response.IsClientConnected)
                        {
                            throw new GarbeRexException("DEXTNET.GARTEFENUtil.StreamCopyForOnline] Copying stopped because the current client is disconnected!");
                        }
                        if(stopCopying)
                        {
                            throw new GarbeRexException("DEXTNET.GARTEFENUtil.StreamCopyForOnline] Copying stopped because the application is disposed!");
                        }
                        readbytes = src.Read(buffer, 0, buffer.Length);
                        if(readbytes > 0)
                            dst.Write(buffer, 0, readbytes);
                        copysize -= readbytes;
                    }
                }
                finally
                {
                    context.ApplicationInstance.Disposed -= onDisposedApplication;
                }
            }
        }

        /// <summary>
        /// Transfers the file from source to destiny. 
        /// When copying to a destination file that exists already, overwrite it or do not overwrite
        /// </summary>
        /// <param name="context">The current HTTP context (used in smart copying mode)</param>
        /// <param name="source">A source file.</param>
        /// <param name="destiny">A destination file.</param>
        /// <param name="isOverwrite">If true then overwrite it else do not overwrite it.</param>
        /// <param name="allowMoving">Allow moving mode if using moving</param>
        /// <param name="smartCopying">Smart copying mode</param>
        /// <param name="copyBufferSize">CopyBufferSizeUploader attribute value</param>
        /// <param name="checkingFreeSize">Checking Free Size mode</param>
        public static FileInfo TransferFile(HttpContext context, FileInfo source, FileInfo destiny, bool isOverwrite, bool allowMoving, bool smartCopying, int copyBufferSize, bool checkingFreeSize)
        {
            try
            {
                var isSuccess = allowMoving; // 移動（コピー＆削除）を可能かどうかの結果で初期化
                if(!destiny.Directory.Exists)
                    Directory.CreateDirectory(destiny.DirectoryName);

                if(!IsWindowsAvailableFileName(destiny.Name))
                {
                    throw new GarbeRexException(string.Format("[DEXTNET.GARTEFENUtil.TransferFile] Not available filename[{0}].", destiny.Name));
                }

                if(!isOverwrite)
                {
                    if(!isOverwrite && !destiny.Exists)
                    {
                        destiny.Create().Close();
                    }
                    else
                    {
                        string targetFilename = System.IO.Path.GetFileNameWithoutExtension(destiny.Name);
                        string targetExtension = System.IO.Path.GetExtension(destiny.Name);
                        destiny = CreateFileInfoWithUniqueFileNameInDirectory(destiny.Directory, targetFilename, targetExtension);
                    }
                }

                source.Refresh();
                destiny.Refresh();
                if(!source.FullName.Equals(destiny.FullName, StringComparison.InvariantCultureIgnoreCase))
                {
                    if(checkingFreeSize)
                    {
                        var freeSize = Kernel32Wrapper.GetDriveFreeBytes(destiny.DirectoryName);
                        var tempFileSize = (ulong)source.Length;
                        GARTEFENUtil.Log(string.Format("destiny free size = {0} {1} temp file size = {2}", 
                            freeSize, 
                            freeSize >= tempFileSize ? ">=" : "<", 
                            tempFileSize));
                        if(tempFileSize > freeSize)
                            throw new GarbeRexException(string.Format("[DEXTNET.GARTEFENUtil.TransferFile] Not available free disk-space[{0}] < file-size[{1}]", freeSize, tempFileSize));
                    }
                    if(isSuccess && String.Compare(source.Directory.Root.Name, destiny.Directory.Root.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        /* For moving.
                         */
                        if(destiny.Exists)
                            destiny.Delete();
                        source.MoveTo(destiny.FullName);
                    }
                    else if(smartCopying)
                    {
                        /* For copying to outside... SmartCopyingOutOfWeb
                         */
                        StreamCopyForOnline(context, source.FullName, destiny.FullName, copyBufferSize);
                    }
                    else
                    {
                        /* For copying to outside... CopyingOutOfWebApp
                         */
                        System.IO.File.Copy(source.FullName, destiny.FullName, true);
                    }
                }
                source.Refresh();
                destiny.Refresh();

                return destiny;
            }
            catch(GarbeRexException)
            {
                throw;
            }
            catch(UnauthorizedAccessException uae)
            {
                var user = GetCurrentUserInfo();
                throw new GarbeRexException("[DEXTNET.GARTEFENUtil.TransferFile] Current User Info: " + user, uae);
            }
            catch(Exception ex)
            {
                throw new GarbeRexException("[DEXTNET.GARTEFENUtil.TransferFile]", ex);
            }
        }

        /// <summary>
        /// Transfers the file from source to destiny. 
        /// When copying to a destination file that exists already, overwrite it or do not overwrite
        /// </summary>
        /// <param name="context">The current HTTP context (used in smart copying mode)</param>
        /// <param name="source">A source file.</param>
        /// <param name="destiny">A destination file.</param>
        /// <param name="isOverwrite">If true then overwrite it else do not overwrite it.</param>
        /// <param name="allowMoving">Allow moving mode if using moving</param>
        /// <param name="smartCopying">Smart copying mode</param>
        /// <param name="copyBufferSize">CopyBufferSizeUploader attribute value</param>
        public static FileInfo TransferFile(HttpContext context, FileInfo source, FileInfo destiny, bool isOverwrite, bool allowMoving, bool smartCopying, int copyBufferSize)
        {
            return TransferFile(context, source, destiny, isOverwrite, allowMoving, smartCopying, copyBufferSize, true);
        }
        /// <summary>
        /// Calculates and returns the checksum of a file.
        /// </summary>
        /// <param name="target">A file to calculate a checksum.</param>
        /// <param name="algorithm">A hash algorithm for calculates</param>
        public static String GetChecksumFrom(FileInfo target, HashAlgorithmType algorithm = HashAlgorithmType.MD5)
        {
            try
            {
                using(var stream = target.OpenRead())
                {
                    return BitConverter.ToString(Hash(stream, algorithm)).Replace("-", string.Empty);
                }
            }
            catch(Exception ex)
            {
                throw new GarbeRexException("[DEXTNET.GARTEFENUtil.GetChecksumFrom]", ex);
            }
        }

        /// <summary>
        /// Calculates and returns the checksum of a unique url.
        /// </summary>
        /// <param name="target">A file to calculate a checksum from a unique url.</param>
        /// <param name="algorithm">A hash algorithm for calculates</param>
        public static String GetChecksumFromUniquePath(FileInfo target, HashAlgorithmType algorithm = HashAlgorithmType.MD5)
        {
            HashAlgorithm hasher = null;
            try
            {
                return BitConverter.ToString(Hash(Encoding.UTF8.GetBytes(target.FullName), algorithm)).Replace("-", string.Empty);
            }
            catch(Exception ex)
            {
                throw new GarbeRexException("[DEXTNET.GARTEFENUtil.GetChecksumFrom]", ex);
            }
            finally
            {
                hasher = ReleaseDisposableObject(hasher);
            }
        }

        /// <summary>
        /// Generates an ETag header value.
        /// </summary>
        /// <param name="target">A file to calculate a checksum from a unique url.</param>
        public static String GenerateETagBy(FileInfo target)
        {
            return string.Format("\"{0}-{1}-{2:x}\"", GetChecksumFromUniquePath(target), target.LastWriteTimeUtc.ToFileTimeUtc(), target.Length);
        }

        /// <summary>
        /// Creates a FileInfo instance with an auto-renamed file name.
        /// </summary>
        /// <param name="directory">A target directory</param>
        /// <param name="filenameWithoutExt">A source filename without any extension.</param>
        /// <param name="fileExtensionName">A file extension name.</param>
        public static FileInfo CreateFileInfoWithUniqueFileNameInDirectory(DirectoryInfo directory, String filenameWithoutExt, String fileExtensionName)
        {
            string targetFilename = filenameWithoutExt;
            string targetExtension = fileExtensionName;

            var tempFile = new FileInfo(Path.Combine(directory.FullName, targetFilename + targetExtension));
            if(tempFile.Exists)
            {
                int i = 0;
                while(true)
                {
                    string newtemp = string.Format("{0}({1}){2}", targetFilename, i, targetExtension);
                    tempFile = new FileInfo(Path.Combine(directory.FullName, newtemp));
                    if(!tempFile.Exists)
                        break;
                    ++i;
                }
            }

            tempFile.Create().Close();
            return tempFile;
        }

        public static FileInfo GetFileInfoForObfuscation(DirectoryInfo directory, String tempFileNameWithoutExt, String fileExtensionName, String prefix, bool keepExtensionName = false)
        {
            if(tempFileNameWithoutExt.StartsWith(GCs.TEMP_PREFIX))
                tempFileNameWithoutExt = tempFileNameWithoutExt.Substring(GCs.TEMP_PREFIX.Length);
            tempFileNameWithoutExt = tempFileNameWithoutExt.Replace("-", string.Empty);

            if(!keepExtensionName)
                fileExtensionName = String.Empty;

            FileInfo obfuscationFile = new FileInfo(Path.Combine(directory.FullName, prefix + tempFileNameWithoutExt + fileExtensionName));

            return obfuscationFile;
        }

        public static string CreateTrackId()
        {
            return HttpContext.Current != null
                ? string.Format(string.Format("{0}-{1}-{2:X}-{3:X0}-{4:X0}",
                    Environment.MachineName, Environment.UserName, Process.GetCurrentProcess().Id, Thread.CurrentThread.ManagedThreadId, Environment.TickCount))
                : string.Format(string.Format("{0}-{1}-{2:X}-{3:X0}",
                    Environment.MachineName, Environment.UserName, Process.GetCurrentProcess().Id, Thread.CurrentThread.ManagedThreadId));
        }

        private static string GetCurrentTrackId()
        {
            if(HttpContext.Current != null)
            {
                if(!HttpContext.Current.Items.Contains("HTTP-CURRENT-REQUEST-TRACK-ID"))
                    HttpContext.Current.Items["HTTP-CURRENT-REQUEST-TRACK-ID"] = CreateTrackId();
                return HttpContext.Current.Items["HTTP-CURRENT-REQUEST-TRACK-ID"] as String;
            }
            return CreateTrackId();
        }

        public static void LogLine(string id, string msg)
        {
#if DEBUG
#if GARTEFEN_LOGGING_MODE
            Debug.WriteLine("[" + id + "]" + msg);
#endif
#endif
        }

        public static void LogLine(string id, byte[] buffer, int index, int count, Encoding encoding)
        {
#if DEBUG
#if GARTEFEN_LOGGING_MODE
            String str = encoding.GetString(buffer, index, count);
            LogLine(id, str);
#endif
#endif
        }

        public static void Log(string id, string msg)
        {
#if DEBUG
#if GARTEFEN_LOGGING_MODE
            if(Debug.Listeners.Count > 0)
                Debug.Write("[" + id + "]" + msg);
            else
                Debug.WriteLine("[" + id + "]" + msg);
#endif
#endif
        }

        public static void Log(string id, byte[] buffer, int index, int count, Encoding encoding)
        {
#if DEBUG
#if GARTEFEN_LOGGING_MODE
            String str = encoding.GetString(buffer, index, count);
            Log(id, str);
#endif
#endif
        }

        public static void LogLine()
        {
#if DEBUG
#if GARTEFEN_LOGGING_MODE
            LogLine(new StackTrace().GetFrame(1).GetMethod().Name, string.Empty);
#endif
#endif
        }

        public static void LogLine(string msg)
        {
#if DEBUG
#if GARTEFEN_LOGGING_MODE
            LogLine(new StackTrace().GetFrame(1).GetMethod().Name, msg);
#endif
#endif
        }

        public static void LogLine(byte[] buffer, int index, int count, Encoding encoding)
        {
#if DEBUG
#if GARTEFEN_LOGGING_MODE
            LogLine(new StackTrace().GetFrame(1).GetMethod().Name, buffer, index, count, encoding);
#endif
#endif
        }

        public static void Log(string msg)
        {
#if DEBUG
#if GARTEFEN_LOGGING_MODE
            Log(new StackTrace().GetFrame(1).GetMethod().Name, msg);
#endif
#endif
        }

        public static void Log(byte[] buffer, int index, int count, Encoding encoding)
        {
#if DEBUG
#if GARTEFEN_LOGGING_MODE
            Log(new StackTrace().GetFrame(1).GetMethod().Name, buffer, index, count, encoding);
#endif
#endif
        }

        public static long GetMaxRequestLengthAtIIS(HttpApplication app)
        {
            long length = 0;
            if(HttpRuntime.UsingIntegratedPipeline)
            {
                var section = WebConfigurationManager.OpenWebConfiguration(app.Request.ApplicationPath).GetSection("system.webServer");
                if(null != section)
                {
                    // XPath: system.webServer/security/requestFiltering/requestLimits@maxAllowedContentLength

                    XmlDocument allWebServerConfiguration = new XmlDocument();
                    allWebServerConfiguration.LoadXml(section.SectionInformation.GetRawXml());

                    XmlNode requestLimitsSection = allWebServerConfiguration.SelectSingleNode("system.webServer/security/requestFiltering/requestLimits");
                    if(null != requestLimitsSection && null != requestLimitsSection.Attributes["maxAllowedContentLength"])
                    {
                        string tmp = requestLimitsSection.Attributes["maxAllowedContentLength"].Value;
                        length = string.IsNullOrEmpty(tmp) ? 0 : System.Convert.ToInt64(tmp);
                    }
                    else
                    {
                        // DEFAULT_CONFIG_MAX_ALLOWED_CONTENT_LENGTH
                        length = 30000000;
                    }
                }
                else
                {
                    // DEFAULT_CONFIG_MAX_ALLOWED_CONTENT_LENGTH
                    length = 30000000;
                }
            }
            else
            {
                var section = app.Context.GetSection("system.web/httpRuntime");
                var mrl = section.GetType().GetProperty("MaxRequestLength");
                length = ((int)mrl.GetValue(section, null)) * 1024L;
            }

            return length;
        }

        public static bool IsIISExpress(HttpApplication app)
        {
            return string.Compare(System.Diagnostics.Process.GetCurrentProcess().ProcessName, "iisexpress") == 0;
        }

        /// <internal>
        /// Based on the .NET Framework source code.
        /// System.Net.Mime.MimeBasePart.IsByteValidHeaderValueCharacter
        /// </internal>
        private static bool IsByteValidHeaderValueCharacter(byte b)
        {
            // If the character is a digit or a Latin alphabet, it should be written in order as a character.
            // この範囲内ならこのまま書き出し、範囲外なら%xxのように表現
            if((0x30 <= b && b <= 0x39) || (0x61 <= b && b <= 0x7a) || (0x41 <= b && b <= 0x5a))
                return true;
            // In regards to following characters, it is the same even if evaluated as an ascii character.
            switch(b)
            {
            case 0x21: // !
            case 0x24: // $
            case 0x26: // &
            case 0x2b: // +
            case 0x2d: // -
            case 0x2e: // .
            case 0x3a: // :
            case 0x5f: // _
            case 0x7e: // ~
                return true;
            default:
                break;
            }
            return false;
        }

        /// <internal>
        /// Based on the .NET Framework source code.
        /// System.Net.Mime.MimeBasePart.AddByteToStringBuilder
        /// </internal>
        private static void AddByteToStringBuilder(byte b, StringBuilder builder)
        {
            builder.Append('%');
            AddHexDigitToStringBuilder(b >> 4, builder);   // 上半分
            AddHexDigitToStringBuilder(b % 16, builder);   // 下半分
        }

        /// <internal>
        /// Based on the .NET Framework source code.
        /// System.Net.Mime.MimeBasePart.AddHexDigitToStringBuilder
        /// </internal>
        private static void AddHexDigitToStringBuilder(int digit, StringBuilder builder)
        {
            builder.Append("0123456789ABCDEF"[digit]);
        }

        /// <summary>
        /// Creates a Content-Disposition header value with an RFC 2231 encoded file name.
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <internal>
        /// Based on the .NET Framework source code.
        /// System.Net.Mime.MimeBasePart.EncodeHeaderValue
        /// </internal>
        public static string CreateRFC2231HeaderValue(string filename)
        {
            StringBuilder encoded = new StringBuilder("attachment; filename*=UTF-8''");
            foreach(var b in Encoding.UTF8.GetBytes(filename))
            {
                if(IsByteValidHeaderValueCharacter(b))
                    encoded.Append((char)b);
                else
                    AddByteToStringBuilder(b, encoded);
#if DEBUG
                System.Diagnostics.Debug.WriteLine(string.Concat(((int)b).ToString(), ":", ((char)b).ToString()));
#endif
            }
#if DEBUG
            System.Diagnostics.Debug.WriteLine(encoded.ToString());
#endif
            return encoded.ToString();
        }

        public static bool IsWebSubPath(string path)
        {
            if(string.IsNullOrWhiteSpace(path))
                throw new GarbeRexException("[DEXTNET.GARTEFENUtil.IsWebSubPath] " + path + " parameter is null or empty.");
            // A path beginning with "/" whose folder exists on disk is physical: on a host whose
            // physical paths begin with "/" it would otherwise be taken for a web path.
            return (path.StartsWith("/") && !Directory.Exists(Path.GetDirectoryName(path))) || path.StartsWith("~/") || path.StartsWith("./") || path.StartsWith("../");
        }

        /// <summary>
        /// Web sub-paths (starting with "/", "~/", "./" or "../") are mapped to physical paths;
        /// other strings are used as they are.
        /// A path ending with "\" does not indicate a file and is rejected.
        /// </summary>
        /// <param name="path"></param>
        public static FileInfo GetFileInfoFromString(string path)
        {
            try
            {
                string savepath = IsWebSubPath(path) ? HttpContext.Current.Server.MapPath(path) : path;
                if(savepath.EndsWith("\\"))
                    throw new GarbeRexException("[DEXTNET.GARTEFENUtil.GetFileInfoFromStringPath] The path(" + path + ") does not indicate to a file.");

                // Windows paths (C:\Temp\x.jpg) name their folders with a backslash; on a host whose
                // separator is a slash, Mono maps them only when opening, not when testing existence.
                return new FileInfo(savepath.Replace('\\', Path.DirectorySeparatorChar));
            }
            catch(GarbeRexException)
            {
                throw;
            }
            catch(Exception ex)
            {
                throw new GarbeRexException("[DEXTNET.GARTEFENUtil.GetFileInfoFromStringPath] Cannot obtain a FileInfo instance from the string(" + path + ").", ex);
            }
        }


        /// <summary>
        /// Web sub-paths (starting with "/", "~/", "./" or "../") are mapped to physical paths;
        /// other strings are used as they are.
        /// </summary>
        /// <param name="path"></param>
        public static DirectoryInfo GetDirectoryInfoFromString(string path)
        {
            try
            {
                return new DirectoryInfo((IsWebSubPath(path) ? HttpContext.Current.Server.MapPath(path) : path).Replace('\\', Path.DirectorySeparatorChar));
            }
            catch(Exception ex)
            {
                throw new GarbeRexException("[DEXTNET.GARTEFENUtil.GetFileInfoFromStringPath] Cannot obtain a DirectoryInfo instance from the string(" + path + ").", ex);
            }
        }

        /// <param name="s">A source bytes array.</param>
        /// <param name="sourceIndex">A source index.</param>
        /// <param name="count">Compare length.</param>
        /// <param name="d">A destiny bytes array.</param>
        /// <param name="destinyIndex">A destiny index.</param>
        public static bool EqualsBinArray(byte[] s, int sourceIndex, int count, byte[] d, int destinyIndex)
        {
            if(sourceIndex < 0) throw new GarbeRexException("[DEXTNET.GARTEFENUtil.EqualsBinArray] sourceIndex is bigger than -1.");
            if(sourceIndex >= s.Length) throw new GarbeRexException(string.Format("[DEXTNET.GARTEFENUtil.EqualsBinArray] {0} is smaller than {1}.", "sourceIndex", s.Length));
            if(count < 1) throw new GarbeRexException("[DEXTNET.GARTEFENUtil.EqualsBinArray] count is bigger than 0.");
            if(sourceIndex + count > s.Length) throw new GarbeRexException("[DEXTNET.GARTEFENUtil.EqualsBinArray] soure range is out of bound.");
            if(destinyIndex < 0) throw new GarbeRexException("[DEXTNET.GARTEFENUtil.EqualsBinArray] destinyIndex is bigger than -1.");
            if(destinyIndex >= d.Length) throw new GarbeRexException(string.Format("[DEXTNET.GARTEFENUtil.EqualsBinArray] {0} is smaller than {1}.", "destinyIndex", d.Length));
            if(destinyIndex + count > d.Length) throw new GarbeRexException("[DEXTNET.GARTEFENUtil.EqualsBinArray] destination range is out of bound.");

            for(int i = 0; i < count; i++)
                if(s[i + sourceIndex] != d[i + destinyIndex]) return false;
            return true;
        }


        /// <param name="s">A source bytes array.</param>
        /// <param name="sourceIndex">A source index.</param>
        /// <param name="count">Compare length.</param>
        /// <param name="d">A destiny bytes array.</param>
        /// <param name="destinyIndex">A destiny index.</param>
        /// <param name="m">A binary AND mask from source index.</param>
        public static bool EqualsBinArray(byte[] s, int sourceIndex, int count, byte[] d, int destinyIndex, byte[] m)
        {
            if(sourceIndex < 0) throw new GarbeRexException("[DEXTNET.GARTEFENUtil.EqualsBinArray] sourceIndex is bigger than -1.");
            if(sourceIndex >= s.Length) throw new GarbeRexException(string.Format("[DEXTNET.GARTEFENUtil.EqualsBinArray] {0} is smaller than {1}.", "sourceIndex", s.Length));
            if(count < 1) throw new GarbeRexException("[DEXTNET.GARTEFENUtil.EqualsBinArray] count is bigger than 0.");
            if(sourceIndex + count > s.Length) throw new GarbeRexException("[DEXTNET.GARTEFENUtil.EqualsBinArray] soure range is out of bound.");
            if(destinyIndex < 0) throw new GarbeRexException("[DEXTNET.GARTEFENUtil.EqualsBinArray] destinyIndex is bigger than -1.");
            if(destinyIndex >= d.Length) throw new GarbeRexException(string.Format("[DEXTNET.GARTEFENUtil.EqualsBinArray] {0} is smaller than {1}.", "destinyIndex", d.Length));
            if(destinyIndex + count > d.Length) throw new GarbeRexException("[DEXTNET.GARTEFENUtil.EqualsBinArray] destination range is out of bound.");
            if(count > m.Length) throw new GarbeRexException("[DEXTNET.GARTEFENUtil.EqualsBinArray] The length of the mask is smaller than count.");

            for(int i = 0; i < count; i++)
            {
                if((s[i + sourceIndex] & m[i]) != (d[i + destinyIndex] & m[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// ビッグエンディアンの数値を2バイトデータから取り出し、ホストのエンディアンに応じて数値に変換する
        /// 上位バイトayte[0]、下位byte[1]の並びを正とする
        /// [0x12][0x34]は0x1234として変換する
        /// </summary>
        /// <param name="source">ビッグエンディアン（ネットワークバイトオーダー、もしくは上位バイト->下位バイトの順）で格納した数値のバイト列</param>
        /// <param name="offset">2バイトデータまでのオフセット</param>
        /// <returns>byte列から数値に変換した結果</returns>
        public static Int16 ConvertBigEndianToInt16(byte[] source, int offset)
        {
            if(source.Length - offset < 2) throw new GarbeRexException("[DEXTNET.GARTEFENUtil.ConvertBigEndianToInt16] The length of the source is less than 2.");

            byte[] buf = new byte[] { source[offset], source[offset + 1] };

            if(BitConverter.IsLittleEndian)
                Array.Reverse(buf);

            return BitConverter.ToInt16(buf, 0);
        }

        /// <summary>
        /// ビッグエンディアンの数値を8バイトの範囲で取り出し、ホストのエンディアンに応じて数値に変換する
        /// 上位バイトayte[0]、下位byte[7]の並びを正とする
        /// </summary>
        /// <param name="source">ビッグエンディアン（ネットワークバイトオーダー、もしくは上位バイト->下位バイトの順）で格納した数値のバイト列</param>
        /// <param name="offset">8バイトデータまでのオフセット</param>
        /// <returns>byte列を数値に変換した結果</returns>
        public static Int64 ConvertBigEndianToInt64(byte[] source, int offset)
        {
            if(source.Length - offset < 8) throw new GarbeRexException("[DEXTNET.GARTEFENUtil.ConvertBigEndianToInt64] The length of the source is less than 8.");

            byte[] buf = new byte[] { source[offset], source[offset + 1], source[offset + 2], source[offset + 3], source[offset + 4], source[offset + 5], source[offset + 6], source[offset + 7] };

            if(BitConverter.IsLittleEndian)
                Array.Reverse(buf);

            return BitConverter.ToInt64(buf, 0);
        }

        public static GarbeRexAuthenticateException CreateLicenseLoadException(
            LicenseResultType state,
            string message,
            Exception innerException = default(Exception))
        {
            LicenseState.Result = state;
            LicenseState.LastErrorMessage = message;
            if(innerException != null)
                return new GarbeRexAuthenticateException(state, message, innerException);
            else
                return new GarbeRexAuthenticateException(state, message);
        }

        public static GarbeRexAuthenticateException CreateLicenseNotAllowedException(
            string message,
            Exception innerException = default(Exception))
        {
            if(innerException != null)
                return new GarbeRexAuthenticateException(LicenseResultType.NotAllowed, message, innerException);
            else
                return new GarbeRexAuthenticateException(LicenseResultType.NotAllowed, message);
        }

        public static string HostName
        {
            get
            {
                try
                {
                    return Environment.MachineName;
                }
                catch(InvalidOperationException ex)
                {
                    throw new GarbeRexException("Unknown MachineName", ex);
                }
            }
        }

        public static string LocalIPAddress
        {
            get
            {
                if(!Dns.GetHostName().Equals(HostName, StringComparison.InvariantCultureIgnoreCase))
                    LogLine("Dns's hostname: " + Dns.GetHostName() + " != Machine name: " + HostName);

                foreach(IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if(ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return ip.ToString();
                    }
                }

                throw new GarbeRexException("Local IP address not found.");
            }
        }

        public static string GetCurrentUserInfo()
        {
            try
            {
                var winID = WindowsIdentity.GetCurrent();
                var grps = winID.Groups.Select(s => s.ToString()).Aggregate((a, b) => a + "," + b);

                return winID.Name + "(" + winID.User.ToString() + ") " + grps;
            }
            catch(Exception ex)
            {
                return "GetCurrentUserInfo error: " + ex.Message;
            }
        }

        public static String ProductName
        {
            get
            {
                return "GarbeRex.NET Professional";
            }
        }

        public static String ProductVersion
        {
            get
            {
                return Assembly.GetAssembly(typeof(GarbeRex.NET.GARTEFENUtil)).GetName().Version.ToString();
            }
        }
    }

}
