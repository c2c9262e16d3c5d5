/*
 * Passes every uploaded byte straight to the file stream it is given and never filters anything.
 * It reports the stream's length as the file size.
 */
using GarbeRex.NET;
using System.IO;

namespace GarbeRex.NET.Filter
{
    internal class AllThroughFilter : IFileUploadFilter
    {
        private FileStream stream;
        private long size;

        public AllThroughFilter()
        {
        }

        public FilterActionStatus Status
        {
            get
            {
                return FilterActionStatus.NoAction;
            }
        }

        public long FileSize
        {
            get
            {
                // Reports 0 until SetFileStream supplies a stream. After each Write it holds the
                // stream's Length.
                return this.stream == null ? 0 : this.size;
            }
        }

        public void SetFileStream(FileUploadInfo upInfo, FileStream fs)
        {
            this.stream = fs;
            this.size = 0;
        }

        public void Write(byte[] source, int offset, int count)
        {
            // With no stream set, the bytes are dropped.
            if (this.stream != null)
            {
                this.stream.Write(source, offset, count);
                this.size = this.stream.Length;
            }
        }
    }
}
