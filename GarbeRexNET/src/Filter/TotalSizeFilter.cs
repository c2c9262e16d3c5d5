/*
 * Limits the combined size of all files written through one instance by wrapping an inner
 * IFileUploadFilter. The running total starts at zero in the constructor and is never reset, while
 * SetFileStream re-arms the status for each new file. In extension mode, checking is off and
 * chunks pass straight through. Once the total passes the limit, Write either throws or, with
 * Flushing, drops the remaining chunks without error.
 */
using System.IO;
using GarbeRex.NET;

namespace GarbeRex.NET.Filter {
    internal class TotalSizeFilter : IFileUploadFilter {
        // 모든 객체에 있는 멤버변수는 childFilter에서 가져와야 함.
        private long limit;
        private string filename;
        /// <summary>
        /// Counts bytes across every file since construction; it only grows.
        /// </summary>
        private long total;
        private FilterAction action;
        private FilterActionStatus status;
        private IFileUploadFilter filter;

        public TotalSizeFilter(long limit, FilterAction action, IFileUploadFilter filter) {
            this.limit = limit;
            this.action = action;
            status = FilterActionStatus.NoAction;
            this.filter = filter;

            total = 0;
        }

        public FilterActionStatus Status {
            // A file that a filter further in has filtered is reported as filtered too.
            get { return status == FilterActionStatus.Filtered ? status : filter.Status; }
        }
        public long FileSize {
            get { return status == FilterActionStatus.Filtered ? 0 : filter.FileSize; }
        }

        public void SetFileStream(FileUploadInfo upInfo, FileStream fs) {
            // just pass.
            filter.SetFileStream(upInfo, fs);

            filename = (upInfo.Current as IFileManagement).FileName;
            if (!upInfo.IsExtensionMode) {
                // Because total never drops, once it exceeds the limit the next file is filtered
                // right after its first checked write.
                status = limit == GCs.DEF_FILESIZE_LIMIT ? FilterActionStatus.NoAction : FilterActionStatus.Checking;
            } else {
                status = FilterActionStatus.NoAction;
            }
        }

        public void Write(byte[] source, int offset, int count) {
            if (status == FilterActionStatus.Filtered) {
                if (action == FilterAction.Flushing) {
                    // pass(because of cleaning)...
                    return;
                }
                throw new GarbeRexFilterException(string.Format("[DEXTNET.Filter.FileSizeFilter.Write] The whole file size exceeds over the limit({0}).", limit));
            }
            else if (status == FilterActionStatus.Checking) {
                filter.Write(source, offset, count);

                // A chunk counts only while the inner chain reports a size above 0. An inner size
                // filter that has filtered its file reports 0, so its dropped chunks are not
                // added. For example, with limit 1000 and files of 600 and 500 bytes, the total
                // reaches 1100 and the second file is filtered.
                if (FileSize > 0) { total += count; }
                status = limit < total ? FilterActionStatus.Filtered : FilterActionStatus.Checking;
                if (status == FilterActionStatus.Filtered) {
                    if (action == FilterAction.Flushing) {
                        // pass(because of cleaning)...
                        return;
                    }
                    throw new GarbeRexFilterException(string.Format("[DEXTNET.Filter.FileSizeFilter.Write] The whole file size exceeds over the limit({0}).", limit));
                }
            }
            else {
                filter.Write(source, offset, count);
            }
        }
    }
}
