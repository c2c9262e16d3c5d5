using System;

namespace GarbeRex.NET
{
    /// <summary>
    /// Download environment setting information.
    /// </summary>
    public class DownloadOption
    {
        /// <summary>
        /// Mime type sent as the Content-Type.
        /// </summary>
        public string MimeType { get; set; }
        /// <summary>
        /// Sends the file inline instead of as an attachment.
        /// </summary>
        public bool IsInline { get; set; }
        /// <summary>
        /// Lets the client cache the file (ETag, Last-Modified).
        /// </summary>
        public bool UseClientCache { get; set; }
        /// <summary>
        /// Serves a Range request without an If-Range header.
        /// </summary>
        public bool AllowingWeakRange { get; set; }
        /// <summary>
        /// Deletes the file once it has been sent to its end.
        /// </summary>
        public bool RemoveAfterDownloading { get; set; }
        /// <summary>
        /// Max-age of the client cache.
        /// </summary>
        public TimeSpan MaxAge { get; set; }

        public DownloadOption()
        {
            this.MimeType = "application/octet-stream";
            this.IsInline = false;
            this.UseClientCache = true;
            this.AllowingWeakRange = true;
            this.RemoveAfterDownloading = false;
            this.MaxAge = TimeSpan.Zero;
        }
    }
}
