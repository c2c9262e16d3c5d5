using System;
using System.Data.Common;
using System.IO;
using System.Web;

namespace GarbeRex.NET
{
    /// <summary>
    /// Class that sends files to the client for download
    /// </summary>
    public class FileDownload : BaseComponent, IDisposable
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public FileDownload() : this(HttpContext.Current) { }

        /// <summary>
        /// Constructor that receives the WebContext object
        /// </summary>
        /// <param name="context">HttpContext object</param>
        public FileDownload(HttpContext context) : base(context)
        {
            this.Context = context;
        }

        /// <summary>
        /// The context whose request and response the downloads use.
        /// </summary>
        private HttpContext Context { get; set; }

        /// <summary>
        /// Destructor
        /// </summary>
        ~FileDownload() {
            // Finalizer path passes false so that a subclass override can tell it is not being
            // called from Dispose().
            this.Dispose(false);
        }


        /// <summary>
        /// Control whether the Dispose method is executed
        /// </summary>
        public bool IsDisposed
        {
            get;
            private set;
        }

        /// <summary>
        /// Release of resources (IDisposable implementation)
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // After an explicit Dispose the finalizer has nothing left to do, so it is removed
            // from finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release of resources
        /// </summary>
        public void Close()
        {
            // Close is only another name for Dispose; calling both is harmless because
            // Dispose(bool) checks IsDisposed.
            this.Dispose();
        }

        /// <summary>
        /// Release of resources
        /// </summary>
        protected virtual void Dispose(bool explicitDisposing)
        {
            // Only the flag is set here, so repeated calls do nothing after the first.
            if (this.IsDisposed == false)
            {
                this.IsDisposed = true;
            }
        }

        #region  Downloading Files
        /// <summary>
        /// Downloads the file stored in the physical path.
        /// </summary>
        /// <param name="filePath">
        /// The physical file path. 
        /// * Note: If the specified path contains any of the virtual folder paths (/) used in the Web, it is automatically treated as the absolute path of the Web.
        /// </param>
        public void Download(string filePath)
        {
            this.Download(filePath, new DownloadOption());
        }

        /// <summary>
        /// Downloads the file stored in the physical path.
        /// </summary>
        /// <param name="filePath">
        /// The physical file path. 
        /// * Note: If the specified path contains any of the virtual folder paths (/) used in the Web, it is automatically treated as the absolute path of the Web.
        /// </param>
        /// <param name="option">Download environment setting information.</param>
        public void Download(string filePath, DownloadOption option)
        {
            // Web-relative paths are mapped through the constructor's context.
            FileInfo targetFile = new FileInfo(GARTEFENUtil.IsWebSubPath(filePath) ? this.Context.Server.MapPath(filePath) : filePath);

            this.Download(targetFile, option);
        }

        /// <summary>
        /// Downloads the file stored in the physical path.
        /// </summary>
        /// <param name="filePath">
        /// The physical file path. 
        /// * Note: If the specified path contains any of the virtual folder paths (/) used in the Web, it is automatically treated as the absolute path of the Web.
        /// </param>
        /// <param name="fileName">The name of the file to store on the client side.</param>
        public void Download(string filePath, string fileName)
        {
            this.Download(filePath, fileName, new DownloadOption());
        }

        /// <summary>
        /// Downloads the file stored in the physical path.
        /// </summary>
        /// <param name="filePath">
        /// The physical file path. 
        /// * Note: If the specified path contains any of the virtual folder paths (/) used in the Web, it is automatically treated as the absolute path of the Web.
        /// </param>
        /// <param name="fileName">The name of the file to store on the client side.</param>
        /// <param name="option">Download environment setting information.</param>
        public void Download(string filePath, string fileName, DownloadOption option)
        {
            // Same resolution as the single-path overload: web-relative paths are mapped to disk,
            // anything else is used as a physical path.
            FileInfo targetFile = new FileInfo(GARTEFENUtil.IsWebSubPath(filePath) ? this.Context.Server.MapPath(filePath) : filePath);

            this.Download(targetFile, fileName, option);
        }

        /// <summary>
        /// Downloads the file using the FileInfo object.
        /// </summary>
        /// <param name="file">File object information that specifies the download target file.</param>
        public void Download(FileInfo file)
        {
            this.Download(file, new DownloadOption());
        }

        /// <summary>
        /// Downloads the file using the FileInfo object.
        /// </summary>
        /// <param name="file">File object information that specifies the download target file.</param>
        /// <param name="option">Download environment setting information.</param>
        public void Download(FileInfo file, DownloadOption option)
        {
            // File is checked here as well because the next call reads file.Name, which would
            // otherwise fail with a NullReferenceException instead of a GarbeRexException.
            if (file == null)
            {
                throw new GarbeRexException("[DEXTNET.FileDownload.Download] The file parameter is null.");
            }
            else if (file.Exists == false)
            {
                throw new GarbeRexException("[DEXTNET.FileDownload.Download] The target file(" + file.FullName + ") does not exist.");
            }

            // The file's own name becomes the client-side name; the option is validated by the
            // overload called here.
            this.Download(file, file.Name, option);
        }

        /// <summary>
        /// Downloads the file using the FileInfo object.
        /// </summary>
        /// <param name="file">File object information that specifies the download target file.</param>
        /// <param name="fileName">The name of the file to store on the client side.</param> 
        public void Download(FileInfo file, string fileName)
        {
            this.Download(file, fileName, new DownloadOption());
        }

        /// <summary>
        /// Downloads the file using the FileInfo object.
        /// </summary>
        /// <param name="file">File object information that specifies the download target file.</param>
        /// <param name="fileName">The name of the file to store on the client side.</param>
        /// <param name="option">Download environment setting information.</param>
        public void Download(FileInfo file, string fileName, DownloadOption option)
        {
            // Checks run in this order and only the first failure is reported, so a null option is
            // reported before an empty mime type.
            if (file == null)
            {
                throw new GarbeRexException("[DEXTNET.FileDownload.Download] The file parameter is null.");
            }
            else if (file.Exists == false)
            {
                throw new GarbeRexException("[DEXTNET.FileDownload.Download] The target file(" + file.FullName + ") does not exist.");
            }
            else if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new GarbeRexException("[DEXTNET.FileDownload.Download] The fileName is null or empty.");
            }
            else if (option == null)
            {
                throw new GarbeRexException("[DEXTNET.FileDownload.Download] The option parameter is null.");
            }
            else if (string.IsNullOrWhiteSpace(option.MimeType))
            {
                throw new GarbeRexException("[DEXTNET.FileDownload.Download] The mime type is null or empty.");
            }

            try
            {
                // Path.GetFileName keeps only the last segment of the client name, so
                // "docs/q1/report.pdf" is sent as "report.pdf".
                ResourceDownloader.Download(
                        this.Context.Request,
                        this.Context.Response,
                        file,
                        Path.GetFileName(fileName),
                        option.IsInline, option.MimeType,
                        option.UseClientCache,
                        option.AllowingWeakRange,
                        option.RemoveAfterDownloading,
                        option.MaxAge
                    );
            }
            catch (GarbeRexException)
            {
                // Exceptions that are already GarbeRexException are rethrown unchanged so they are
                // not wrapped twice.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped, and the original is kept as the inner exception.
                throw new GarbeRexException("[DEXTNET.FileDownload.Download]", ex);
            }
        }

        /// <summary>
        /// Downloads the file using the stream object.
        /// </summary>
        /// <param name="stream">Object that has a stream as the byte of the downloaded file.</param>
        /// <param name="fileName">The name of the file to store on the client side.</param>
        public void Download(Stream stream, string fileName)
        {
            this.Download(stream, fileName, new DownloadOption());
        }

        /// <summary>
        /// Downloads the file using the stream object.
        /// </summary>
        /// <param name="stream">Object that has a stream as the byte of the downloaded file.</param>
        /// <param name="fileName">The name of the file to store on the client side.</param>
        /// <param name="option">Download environment setting information.</param>
        public void Download(Stream stream, string fileName, DownloadOption option)
        {
            // The stream is not checked for readability or position here; only null is rejected.
            if (stream == null)
            {
                throw new GarbeRexException("[DEXTNET.FileDownload.Download] The stream parameter is null.");
            }
            else if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new GarbeRexException("[DEXTNET.FileDownload.Download] The fileName is null or empty.");
            }
            else if (option == null)
            {
                throw new GarbeRexException("[DEXTNET.FileDownload.Download] The option parameter is null.");
            }
            else if (string.IsNullOrWhiteSpace(option.MimeType))
            {
                throw new GarbeRexException("[DEXTNET.FileDownload.Download] The mime type is null or empty.");
            }

            try
            {
                // Only IsInline and MimeType are passed for streams, so UseClientCache,
                // AllowingWeakRange, RemoveAfterDownloading and MaxAge have no effect here.
                // fileName is passed as given, without the Path.GetFileName step the FileInfo
                // overload uses.
                ResourceDownloader.Download(
                        this.Context.Request,
                        this.Context.Response,
                        stream,
                        fileName,
                        option.IsInline,
                        option.MimeType
                    );
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexException("[DEXTNET.FileDownload.Download]", ex);
            }
        }

        /// <summary>
        /// Downloads a column of the current row of a data reader.
        /// </summary>
        /// <param name="reader">The data reader positioned on the row to send.</param>
        /// <param name="columnIndex">The index of the column that holds the bytes.</param>
        /// <param name="fileName">The name of the file to store on the client side.</param>
        public void Download(DbDataReader reader, int columnIndex, string fileName)
        {
            this.Download(reader, columnIndex, fileName, new DownloadOption());
        }

        /// <summary>
        /// Downloads a column of the current row of a data reader.
        /// </summary>
        /// <param name="reader">The data reader positioned on the row to send.</param>
        /// <param name="columnIndex">The index of the column that holds the bytes.</param>
        /// <param name="fileName">The name of the file to store on the client side.</param>
        /// <param name="option">Download environment setting information.</param>
        public void Download(DbDataReader reader, int columnIndex, string fileName, DownloadOption option)
        {
            if (reader == null)
            {
                throw new GarbeRexException("[DEXTNET.FileDownload.Download] The reader parameter is null.");
            }
            else if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new GarbeRexException("[DEXTNET.FileDownload.Download] The fileName is null or empty.");
            }
            else if (option == null)
            {
                throw new GarbeRexException("[DEXTNET.FileDownload.Download] The option parameter is null.");
            }
            else if (string.IsNullOrWhiteSpace(option.MimeType))
            {
                throw new GarbeRexException("[DEXTNET.FileDownload.Download] The mime type is null or empty.");
            }

            try
            {
                ResourceDownloader.Download(
                        this.Context.Request,
                        this.Context.Response,
                        reader,
                        columnIndex,
                        fileName,
                        option.IsInline,
                        option.MimeType
                    );
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexException("[DEXTNET.FileDownload.Download]", ex);
            }
        }
        #endregion
    }
}
