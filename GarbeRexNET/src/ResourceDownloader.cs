/*
 * Sends a download to the client through HttpResponse from one of three sources: a stream, a file
 * on disk or a binary column of a database reader. Apart from the file overload's early 404, each
 * overload clears the response, turns off output buffering, and sets the content type with the
 * header encoding's charset plus a Content-Disposition built by CreateContentDisposition. A HEAD
 * request gets headers only. The file overload alone handles conditional requests, client caching,
 * single byte ranges through RangeHeaderInfo, and deleting the file after sending. The other two
 * always mark the response as not cacheable and send the whole content.
 */
using System;
using System.IO;
using System.Data.Common;
using System.Globalization;
using System.Web;
using System.Text;

namespace GarbeRex.NET
{
    internal static class ResourceDownloader
    {
        private const string HEADER_CONTENT_TYPE = "Content-Type";
        private const string HEADER_CONTENT_LENGTH = "Content-Length";
        private const string HEADER_CONTENT_DISPOSITION = "Content-Disposition";
        private const string HEADER_CONTENT_TRANSFER_ENCODING = "Content-Transfer-Encoding";
        private const string HEADER_EXPIRES = "Expires";
        private const string HEADER_RANGE = "Range";
        private const string HEADER_IF_RANGE = "If-Range";
        private const string HEADER_CONTENT_RANGE = "Content-Range";
        private const string HEADER_ACCEPT_RANGES = "Accept-Ranges";
        private const string HEADER_ETAG = "ETag";
        private const string HEADER_IF_NONE_MATCH = "If-None-Match";
        private const string HEADER_LAST_MODIFIED = "Last-Modified";
        private const string HEADER_IF_MODIFIED_SINCE = "If-Modified-Since";
        private const string HEADER_IF_UNMODIFIED_SINCE = "If-Unmodified-Since";
        private const string HEADER_CACHE_CONTROL = "Cache-Control";

        /// <summary>
        /// Streams are copied in 64 KiB chunks and database columns in 60 KiB chunks.
        /// </summary>
        private const int STREAM_READ_SIZE = 65536;
        private const int BLOB_READ_SIZE = 61440;

        private enum BrowserAgentKinds
        {
            Unknown = 0,
            IE,
            Edge,
            Firefox,
            Chrome,
            Opera,
            Safari,
            AppleWebKit
        }

        public static void Download(HttpRequest request, HttpResponse response, Stream target, string fileName, bool inline, string mime)
        {
            response.ClearHeaders();
            response.ClearContent();
            // With buffering off, each chunk goes to the client as it is written, instead of the
            // whole download being held in memory.
            response.BufferOutput = false;
            response.ContentType = mime + ";charset=" + response.HeaderEncoding.WebName;
            response.Cache.SetCacheability(HttpCacheability.NoCache);
            response.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
            response.Cache.SetMaxAge(new TimeSpan(0));
            response.AppendHeader(HEADER_CONTENT_DISPOSITION, CreateContentDisposition(request, response, fileName, inline));
            response.AppendHeader(HEADER_CONTENT_TRANSFER_ENCODING, "binary");

            // A HEAD request gets the headers only.
            if (!request.HttpMethod.Equals("head", StringComparison.InvariantCultureIgnoreCase))
            {
                byte[] buffer = new byte[STREAM_READ_SIZE];
                int size = 0;

                // Reads from the stream's current position to its end. If the client has gone
                // away, an exception stops the copy.
                while ((size = target.Read(buffer, 0, STREAM_READ_SIZE)) > 0)
                {
                    if (!response.IsClientConnected)
                    {
                        throw new GarbeRexException("[DEXTNET.ResourceDownloader.Download(stream)] Current request was disconnected.");
                    }

                    response.OutputStream.Write(buffer, 0, size);
                }
            }
        }

        /// <summary>
        /// Sends a file with support for conditional requests and ranges. A missing file gets 404
        /// with no other headers. When useClientCache is set, the ETag and If-Modified-Since checks
        /// can answer 304 and If-Unmodified-Since can answer 412, before any body is prepared. A
        /// Range is honoured on its own when allowingWeakRange is set, and otherwise only with an
        /// If-Range that still matches the file. A range that fails to parse, or that lacks a
        /// required If-Range, gets 416.
        /// </summary>
        public static void Download(HttpRequest request, HttpResponse response, FileInfo target, string fileName, bool inline, string mime, bool useClientCache, bool allowingWeakRange, bool removeAfterDownloading, TimeSpan maxAge)
        {
            if (!target.Exists)
            {
                response.StatusCode = 404;
                response.StatusDescription = "[DEXTNET.ResourceDownloader.Download(file)] The file(" + target.FullName + ") to download can not be found.";
                return;
            }

            response.ClearHeaders();
            response.ClearContent();
            response.BufferOutput = false;
            response.ContentType = mime + ";charset=" + response.HeaderEncoding.WebName;

            long fileSize = target.Length;
            // HTTP dates carry whole seconds, so the file's time is compared without its fraction.
            DateTime lastModified = target.LastWriteTimeUtc.AddTicks(-(target.LastWriteTimeUtc.Ticks % TimeSpan.TicksPerSecond));

            var rangeHeader = request.Headers[HEADER_RANGE];
            var ifNoneMatchHeader = request.Headers[HEADER_IF_NONE_MATCH];
            var etag = GARTEFENUtil.GenerateETagBy(target);

            DateTime? ifModifiedSinceHeader = null;
            if (request.Headers[HEADER_IF_MODIFIED_SINCE] != null)
            {
                GARTEFENUtil.LogLine("HEADER If-Modified-Since = " + request.Headers[HEADER_IF_MODIFIED_SINCE]);
                GARTEFENUtil.TryParseNullable<DateTime>(request.Headers[HEADER_IF_MODIFIED_SINCE], out ifModifiedSinceHeader, TryParseHttpDate);
            }

            DateTime? ifUnModifiedSinceHeader = null;
            if (request.Headers[HEADER_IF_UNMODIFIED_SINCE] != null)
            {
                GARTEFENUtil.LogLine("HEADER If-Unmodified-Since = " + request.Headers[HEADER_IF_UNMODIFIED_SINCE]);
                GARTEFENUtil.TryParseNullable<DateTime>(request.Headers[HEADER_IF_UNMODIFIED_SINCE], out ifUnModifiedSinceHeader, TryParseHttpDate);
            }

            if (useClientCache)
            {
                // Public caching with Last-Modified, the ETag and the given max-age gives clients
                // what they need for the conditional checks below.
                response.Cache.SetCacheability(HttpCacheability.Public);
                response.Cache.SetLastModified(lastModified);
                response.Cache.SetETag(etag);
                response.Cache.SetMaxAge(maxAge);

                // A matching ETag answers 304 only when no Range is asked for; a ranged request
                // goes on to the range handling.
                if (ifNoneMatchHeader != null && ifNoneMatchHeader.Equals(etag) && rangeHeader == null)
                {
                    response.StatusCode = 304;
                    return;
                }
                
                // If-Modified-Since and If-Unmodified-Since are consulted only when the request
                // has no If-None-Match, which takes precedence. A header time equal to the
                // truncated write time gives 304.
                if (ifNoneMatchHeader == null && ifModifiedSinceHeader != null && ifModifiedSinceHeader >= lastModified)
                {
                    response.StatusCode = 304;
                    return;
                }

                if (ifNoneMatchHeader == null && ifUnModifiedSinceHeader != null && ifUnModifiedSinceHeader < lastModified)
                {
                    response.StatusCode = 412;
                    return;
                }

                // Range support is advertised only when client caching is on.
                response.AppendHeader(HEADER_ACCEPT_RANGES, "bytes");
            }
            else
            {
                // Without client caching no conditional header is honoured, though a Range is
                // still processed below.
                response.Cache.SetCacheability(HttpCacheability.NoCache);
                response.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
                response.Cache.SetMaxAge(new TimeSpan(0));
            }
            
            response.AppendHeader(HEADER_CONTENT_DISPOSITION, CreateContentDisposition(request, response, fileName, inline));
            response.AppendHeader(HEADER_CONTENT_TRANSFER_ENCODING, "binary");

            DateTime? ifRangeHeader = null;
            string etagRange = null;
            RangeHeaderInfo range = null;

            if (allowingWeakRange && rangeHeader != null)
            {
                GARTEFENUtil.LogLine("AllowingWeakRange Range = " + rangeHeader);

                try
                {
                    range = RangeHeaderInfo.ParseRange(rangeHeader);
                }
                catch (Exception ex)
                {
                    GARTEFENUtil.LogLine(ex.ToString());
                    response.StatusCode = 416;
                    response.StatusDescription = ex.Message;
                    return;
                }
            }
            else if (!allowingWeakRange && rangeHeader != null)
            {
                GARTEFENUtil.LogLine("HEADER If-Range = " + request.Headers[HEADER_IF_RANGE]);

                if (request.Headers[HEADER_IF_RANGE] != null)
                {
                    // If-Range may hold a date or an ETag; text that does not parse as a date is
                    // kept as the ETag to compare.
                    if (!GARTEFENUtil.TryParseNullable<DateTime>(request.Headers[HEADER_IF_RANGE], out ifRangeHeader, TryParseHttpDate, false))
                    {
                        etagRange = request.Headers[HEADER_IF_RANGE];
                    }

                    try
                    {
                        range = RangeHeaderInfo.ParseRange(rangeHeader);
                    }
                    catch (Exception ex)
                    {
                        GARTEFENUtil.LogLine(ex.ToString());
                        response.StatusCode = 416;
                        response.StatusDescription = ex.Message;
                        return;
                    }

                    // An If-Range that no longer matches the file's time or ETag drops the range,
                    // so the whole file is sent instead of a piece of a changed file.
                    if (ifRangeHeader != null && range != null && ifRangeHeader != lastModified)
                    {
                        range = null;
                    }
                    else if (etagRange != null && range != null && !etagRange.Equals(etag))
                    {
                        range = null;
                    }
                }
                else
                {
                    // Without allowingWeakRange, a Range with no If-Range is refused outright.
                    response.StatusCode = 416;
                    response.StatusDescription = "Missing an If-Range header.";
                    return;
                }
            }
            
            if (range == null)
            {
                response.AppendHeader(HEADER_CONTENT_LENGTH, fileSize.ToString(NumberFormatInfo.InvariantInfo));

                if (!request.HttpMethod.Equals("head", StringComparison.InvariantCultureIgnoreCase))
                {
                    // TransmitFile passes the file to the response without this method reading it
                    // into memory.
                    response.TransmitFile(target.FullName);

                    // The file is deleted only after a full send, never after a HEAD request.
                    if (removeAfterDownloading)
                    {
                        GARTEFENUtil.TryToDeleteFile(target, 5);
                    }
                }
            }
            else
            {
                // Example: for a 1000-byte file, Start -200 gives start 800 and end 999, length
                // 200, and Start -2000 gives the whole file. An End past the file is clamped to 999.
                long start = range.Start.Value < 0 ? Math.Max(0, fileSize - Math.Abs(range.Start.Value)) : range.Start.Value;
                long end = range.End.HasValue ? ((range.End.Value < fileSize) ? range.End.Value : fileSize - 1) : (fileSize - 1);
                long length = (end - start) + 1;

                // Example: "bytes=1000-" on a 1000-byte file gives start 1000, past the last byte,
                // so 416 is returned.
                if (start >= fileSize)
                {
                    response.StatusCode = 416;
                    response.StatusDescription = "Range start position is over than file length.";
                    return;
                }

                response.StatusCode = 206;
                response.AppendHeader(HEADER_CONTENT_LENGTH, length.ToString(NumberFormatInfo.InvariantInfo));
                // The header names the inclusive first and last byte and the full size, as in
                // "bytes 0-99/1000" for the first 100 bytes.
                response.AppendHeader(HEADER_CONTENT_RANGE, string.Format("bytes {0}-{1}/{2}", start, end, fileSize));

                if (!request.HttpMethod.Equals("head", StringComparison.InvariantCultureIgnoreCase))
                {
                    response.TransmitFile(target.FullName, start, length);

                    // Deleting only when the range reaches the last byte keeps the file for a
                    // client still fetching earlier pieces. For example, a range of 0-499 out of
                    // 1000 bytes leaves the file in place.
                    if (removeAfterDownloading && (start + length) == fileSize)
                    {
                        GARTEFENUtil.TryToDeleteFile(target, 5);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the bytes of one column of the reader's current row, so the reader must already be
        /// positioned on that row. A null reader throws before the response is touched.
        /// </summary>
        public static void Download(HttpRequest request, HttpResponse response, DbDataReader target, int columnIndex, string fileName, bool inline, string mime)
        {
            if (target == null)
            {
                throw new GarbeRexException("[DEXTNET.ResourceDownloader.Download(blob)]The DbDataReader parameter is null.");
            }
            
            response.ClearHeaders();
            response.ClearContent();
            response.BufferOutput = false;
            response.ContentType = mime + ";charset=" + response.HeaderEncoding.WebName;
            response.Cache.SetCacheability(HttpCacheability.NoCache);
            response.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
            response.Cache.SetMaxAge(new TimeSpan(0));
            response.AppendHeader(HEADER_CONTENT_DISPOSITION, CreateContentDisposition(request, response, fileName, inline));
            response.AppendHeader(HEADER_CONTENT_TRANSFER_ENCODING, "binary");

            if (!request.HttpMethod.Equals("head", StringComparison.InvariantCultureIgnoreCase))
            {
                byte[] buffer = new byte[BLOB_READ_SIZE];
                int size = 0;
                long offset = 0;

                // Each GetBytes call continues from offset, which advances by the bytes returned;
                // a return of 0 ends the copy.
                while ((size = (int)target.GetBytes(columnIndex, offset, buffer, 0, BLOB_READ_SIZE)) > 0)
                {
                    if (!response.IsClientConnected)
                    {
                        throw new GarbeRexException("[DEXTNET.ResourceDownloader.Download(blob)] Current request was disconnected.");
                    }

                    response.OutputStream.Write(buffer, 0, size);
                    offset += size;
                }
            }
        }

        /// <summary>
        /// HTTP dates are GMT; they are read as UTC to compare with the file's UTC time.
        /// </summary>
        private static bool TryParseHttpDate(string s, out DateTime result)
        {
            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out result);
        }

        /// <summary>
        /// Builds the Content-Disposition value: inline or attachment, with the file name stripped
        /// of any directory part. For every agent not classed as Safari, the name is URL-encoded in
        /// the response header encoding.
        /// </summary>
        private static string CreateContentDisposition(HttpRequest request, HttpResponse response, string filename, bool inline)
        {
            string userAgent = request.UserAgent ?? String.Empty;
            BrowserAgentKinds kind = BrowserAgentKinds.Unknown;
            filename = Path.GetFileName(filename);
            string escapedName = null;

            // Order matters: Edge and Opera user agents also contain "Chrome" and "Safari", and
            // Chrome's contains "Safari", so each is tested before the broader match.
            if (userAgent.IndexOf("Trident") >= 0)
            {
                kind = BrowserAgentKinds.IE;
            }
            else if (userAgent.IndexOf("Edge") >= 0)
            {
                kind = BrowserAgentKinds.Edge;
            }
            else if (userAgent.IndexOf("Firefox") >= 0)
            {
                kind = BrowserAgentKinds.Firefox;
            }
            else if (userAgent.IndexOf("OPR") >= 0)
            {
                kind = BrowserAgentKinds.Opera;
            }
            else if (userAgent.IndexOf("Safari") >= 0 && userAgent.IndexOf("Chrome") >= 0)
            {
                kind = BrowserAgentKinds.Chrome;
            }
            else if (userAgent.IndexOf("Safari") >= 0)
            {
                kind = BrowserAgentKinds.Safari;
            }

            // Only the Safari result changes the output; that agent gets the name unencoded.
            if (kind == BrowserAgentKinds.Safari)
            {
                escapedName = filename;
            }
            else
            {
                // UrlEncode turns spaces into '+', which is replaced by %20 so the name reads back
                // with spaces: "my file.txt" becomes "my%20file.txt".
                escapedName = HttpUtility.UrlEncode(filename, response.HeaderEncoding).Replace("+", "%20");
            }
            
            // With a UTF-8 header encoding and inline false, this gives: attachment;
            // filename="my%20file.txt"; filename*=utf-8''my%20file.txt;
            return string.Format("{0}; filename=\"{1}\"; filename*={2}''{1};", inline ? "inline" : "attachment", escapedName, response.HeaderEncoding.WebName.ToLowerInvariant());
        }
    }
}
