/*
 * Reads the raw body of a multipart HTTP request through an HttpWorkerRequest and hands it out in
 * pieces that end at a CRLF or at a boundary marker. Bytes come first from the host's preloaded
 * body, then from the live request, and pass through an 8192-byte cache. Whatever a call does not
 * return stays at the front of the cache, so calls to the two read methods can be interleaved.
 * RestBody collects bytes passed to WriteEntityBody, and Dispose releases it.
 */
using System;
using System.Web;
using System.IO;

namespace GarbeRex.NET
{
    internal class MultipartDataInOut : IDisposable
    {
        private const int READ_BUFFER_SIZE = 8192;
        private const byte DASH = 0x2D;
        private const byte CR = 0x0D;
        private const byte LF = 0x0A;

        /// <summary>
        /// Holds bytes that have been read but not yet returned, at indexes 0 to CacheLength - 1.
        /// Each refill asks only for the free space, so the cache never overflows.
        /// </summary>
        private byte[] Cache { get; set; }
        private byte[] CachePreloaded { get; set; }
        private long TotalLength { get; set; }
        private int PreloadedIndex { get; set; }
        private long PreloadedLength { get; set; }
        /// <summary>
        /// Counts body bytes not yet pulled into the cache, preloaded ones included. The read
        /// methods subtract what they pull in, and 0 together with an empty cache means the body is
        /// finished.
        /// </summary>
        private long RemainedLength { get; set; }
        private int CacheLength { get; set; }
        private byte[] BoundaryVar { get; set; }
        private byte[] BoundaryMid { get; set; }
        private byte[] BoundaryEnd { get; set; }
        private HttpWorkerRequest WorkerRequest { get; set; }

        public bool HasEntityBody
        {
            get
            {
                return this.WorkerRequest.HasEntityBody() || this.TotalLength > 0;
            }
        }

        public MemoryStream RestBody
        {
            get;
            private set;
        }

        public MultipartDataInOut(HttpWorkerRequest wr, DXTEnvironment env)
        {
            WorkerRequest = wr;

            string boundary = GARTEFENUtil.GetMultipartBoundary(WorkerRequest.GetKnownRequestHeader(HttpWorkerRequest.HeaderContentType));

            // For a boundary "AB" these are "--AB", "--AB\r\n" and "--AB--\r\n": the bare marker,
            // the line between parts and the closing line.
            BoundaryVar = env.CharEncoding.GetBytes("--" + boundary);
            BoundaryMid = env.CharEncoding.GetBytes("--" + boundary + "\r\n");
            BoundaryEnd = env.CharEncoding.GetBytes("--" + boundary + "--\r\n");
            TotalLength = WorkerRequest.GetTotalEntityBodyLength();
            PreloadedLength = WorkerRequest.GetPreloadedEntityBodyLength();
            // Hosts that report no lengths (Mono's) still give the Content-Length header and the
            // preloaded body.
            if (TotalLength == 0)
            {
                long contentLength = 0;
                long.TryParse(WorkerRequest.GetKnownRequestHeader(HttpWorkerRequest.HeaderContentLength), out contentLength);
                TotalLength = contentLength;
            }
            CachePreloaded = WorkerRequest.GetPreloadedEntityBody();
            // If the host gives preloaded bytes but reports their length as 0, the array's own
            // length is used instead.
            if (PreloadedLength == 0 && CachePreloaded != null)
            {
                PreloadedLength = CachePreloaded.Length;
            }
            PreloadedIndex = 0;
            RemainedLength = TotalLength;
            Cache = new byte[READ_BUFFER_SIZE];
            CacheLength = 0;
            RestBody = new MemoryStream(READ_BUFFER_SIZE);
        }

        /// <summary>
        /// Returns the next bytes through a CRLF with crlf true or, if no CRLF is in view, up to
        /// outsize bytes with crlf false. Returns -1 once both body and cache are empty. Example: a
        /// cache holding "ab\r\ncd" with outsize 100 returns the 4 bytes "ab\r\n", and "cd" stays
        /// cached.
        /// </summary>
        public int ReadUntilCRLF(byte[] output, int outsize, out bool crlf)
        {
            var buffer = new byte[READ_BUFFER_SIZE];
            var readLength = 0;
            crlf = false;

            readLength = ReadEntityBody(buffer, READ_BUFFER_SIZE - CacheLength);
            if (readLength > 0)
            {
                Buffer.BlockCopy(buffer, 0, this.Cache, this.CacheLength, readLength);
                this.CacheLength += readLength;
                this.RemainedLength -= readLength;
            }

            if (this.CacheLength == 0 && this.RemainedLength == 0)
            {
                //no more data!
                return -1;
            }

            // Only the first outsize bytes are scanned, so output never receives more than outsize
            // bytes.
            var size = Math.Min(this.CacheLength, outsize);

            for (var i = 0; i < size; ++i)
            {
                if (this.Cache[i] == CR)
                {
                    // A CR in the last scanned byte may be the first half of a CRLF split across
                    // reads. The bytes before it are returned and the CR, with any bytes after it,
                    // stays at the front of the cache for the next call.
                    if ((i + 1) == size)
                    {
                        //last
                        Buffer.BlockCopy(this.Cache, 0, output, 0, i);

                        this.CacheLength -= i;
                        Buffer.BlockCopy(this.Cache, i, this.Cache, 0, this.CacheLength);
                        crlf = false;
                        return i;
                    }
                    else
                    {
                        // A CR followed by anything other than LF is treated as plain data, and
                        // the scan goes on.
                        if (this.Cache[i + 1] == LF)
                        {
                            Buffer.BlockCopy(this.Cache, 0, output, 0, i + 2);
                            this.CacheLength -= (i + 2);
                            Buffer.BlockCopy(this.Cache, (i + 2), this.Cache, 0, this.CacheLength);
                            crlf = true;
                            return (i + 2);
                        }
                    }
                }
            }

            readLength = Math.Min(this.CacheLength, outsize);
            Buffer.BlockCopy(this.Cache, 0, output, 0, readLength);
            this.CacheLength -= readLength;

            if (this.CacheLength > 0)
            {
                Buffer.BlockCopy(this.Cache, readLength, this.Cache, 0, this.CacheLength);
            }

            return readLength;
        }

        /// <summary>
        /// Returns bytes up to the next boundary marker, or -1 once both body and cache are empty.
        /// A full marker with its line end is included in the output, with boundary true and
        /// boundaryLength set to its byte count. For a cut-off or unterminated marker, only the
        /// bytes before it are returned, boundary is false, and the marker stays cached.
        /// </summary>
        public int ReadUntilBoundary(byte[] output, int outsize, out bool boundary, out int boundaryLength)
        {
            var buffer = new byte[READ_BUFFER_SIZE];
            var readLength = 0;
            boundary = false;
            boundaryLength = 0;

            readLength = ReadEntityBody(buffer, READ_BUFFER_SIZE - CacheLength);
            if (readLength > 0)
            {
                Buffer.BlockCopy(buffer, 0, this.Cache, this.CacheLength, readLength);
                this.CacheLength += readLength;
                this.RemainedLength -= readLength;
            }

            if (this.CacheLength == 0 && this.RemainedLength == 0)
            {
                //no more data!
                return -1;
            }

            var size = Math.Min(this.CacheLength, outsize);
            var ex = false;

            for (var i = 0; i < size; ++i)
            {
                // Example: boundary "XYZ" and a scanned span of 20 bytes starting
                // "abc\r\n--XYZ\r\n". The marker matches at i = 5 with a CRLF after it, so
                // boundaryLength is 7 and 12 bytes are returned.
                if (matchToBoundary(this.Cache, i, (size - i), out ex, out boundaryLength))
                {
                    if (ex)
                    {
                        Buffer.BlockCopy(this.Cache, 0, output, 0, i + boundaryLength);
                        CacheLength -= (i + boundaryLength);
                        Buffer.BlockCopy(this.Cache, (i + boundaryLength), this.Cache, 0, this.CacheLength);
                        boundary = true;
                        return (i + boundaryLength);
                    }
                    else
                    {
                        // Keeping the marker cached lets the next call, after a refill, see the
                        // whole marker and its line end.
                        Buffer.BlockCopy(this.Cache, 0, output, 0, i);
                        CacheLength -= i;
                        Buffer.BlockCopy(this.Cache, i, this.Cache, 0, this.CacheLength);
                        boundary = false;
                        return i;
                    }
                }
            }

            readLength = Math.Min(this.CacheLength, outsize);
            Buffer.BlockCopy(this.Cache, 0, output, 0, readLength);
            this.CacheLength -= readLength;

            if (this.CacheLength > 0)
            {
                Buffer.BlockCopy(this.Cache, readLength, this.Cache, 0, this.CacheLength);
            }

            return readLength;
        }

        /// <summary>
        /// Fills buffer with at most size bytes, taking them from the preloaded body first and from
        /// the live request once that runs out. Returns -1 when nothing remains. It leaves
        /// RemainedLength alone; the callers subtract what it returns.
        /// </summary>
        private int ReadEntityBody(byte[] buffer, int size)
        {
            if (PreloadedLength > 0)
            {
                GARTEFENUtil.LogLine(GCs.DEBUG_CATEGORY, "GARTEFEN Upload Preloaded Length = " + PreloadedLength);
                var length = Math.Min(CachePreloaded.Length - PreloadedIndex, size);
                Buffer.BlockCopy(CachePreloaded, PreloadedIndex, buffer, 0, length);
                PreloadedLength -= length;
                PreloadedIndex += length;

                return length;
            }

            if (RemainedLength > 0)
            {
                // A client that has gone away ends the read with an exception rather than a short
                // read, and host read errors are wrapped the same way.
                if (WorkerRequest.IsClientConnected())
                {
                    try
                    {
                        int length = WorkerRequest.ReadEntityBody(buffer, size);
                        return length;
                    }
                    catch (Exception ex)
                    {
                        throw new GarbeRexMultipartParseException("[DEXTNET.MultipartDataInOut.ReadEntityBody] The problem occured when reading the request entity body.", ex);
                    }
                }
                else
                {
                    throw new GarbeRexMultipartParseException("[DEXTNET.MultipartDataInOut.ReadEntityBody] Current request disconnected.");
                }
            }
            else
            {
                return -1;
            }
        }

        public void WriteEntityBody(byte[] buffer, int offset, int count)
        {
            this.RestBody.Write(buffer, offset, count);
        }

        /// <summary>
        /// True when the first len bytes of source form either BoundaryMid or BoundaryEnd, as
        /// GARTEFENUtil.IsBoundaryLine judges.
        /// </summary>
        public bool EqualsBoundary(byte[] source, int len)
        {
            return GARTEFENUtil.IsBoundaryLine(this.BoundaryMid, source, len) || GARTEFENUtil.IsBoundaryLine(this.BoundaryEnd, source, len);
        }

        /// <summary>
        /// Returns true when every compared byte matches BoundaryVar, comparing at most len bytes
        /// from index, so a marker cut off by the end of the span still counts. exactly is set only
        /// for a whole marker followed by "--" CRLF, which adds 4 to boundaryCount, or by CRLF,
        /// which adds 2, and only when the bounds checks allow those bytes to be read.
        /// </summary>
        public bool matchToBoundary(byte[] source, int index, int len, out bool exactly, out int boundaryCount)
        {
            exactly = false;
            boundaryCount = 0;
            var boundary = false;
            var count = 0;
            var size = Math.Min(len, BoundaryVar.Length);

            for (var i = 0; i < size; ++i)
            {
                if (source[index + i] != BoundaryVar[i])
                {
                    break;
                }
                count++;
            }

            if (count == size)
            {
                boundary = true;
                boundaryCount = count;
                if (size == BoundaryVar.Length)
                {
                    if ((index + size + 3) < len)
                    {
                        if ((source[index + size]     == DASH
                          && source[index + size + 1] == DASH
                          && source[index + size + 2] == CR
                          && source[index + size + 3] == LF))
                        {
                            exactly = true;
                            boundaryCount += 4;
                        }
                        else if ((source[index + size]     == CR
                               && source[index + size + 1] == LF))
                        {
                            exactly = true;
                            boundaryCount += 2;
                        }
                    }
                    else if ((index + size + 1) < len)
                    {
                        if ((source[index + size] == CR
                          && source[index + size + 1] == LF))
                        {
                            exactly = true;
                            boundaryCount += 2;
                        }
                    }
                }
            }

            return boundary;
        }

        public void Dispose()
        {
            RestBody = GARTEFENUtil.ReleaseDisposableObject(RestBody);
        }
    }
}
