/*
 * Limits the size of one uploaded file by wrapping an inner IFileUploadFilter and forwarding calls
 * to it. SetFileStream must run before Write for each file. It forwards the stream, records the
 * file name, and turns checking on unless the limit is DEF_FILESIZE_LIMIT. Write forwards each
 * chunk and then compares the inner filter's running size with the limit. Past the limit it either
 * throws or, with Flushing, drops the remaining chunks.
 */
using System;
using System.IO;
using GarbeRex.NET;

namespace GarbeRex.NET.Filter {
    internal class FileSizeFilter : IFileUploadFilter {
        // 모든 객체에 있는 멤버변수는 childFilter에서 가져와야 함.
        private long limit;
        private string filename;
        private FilterAction action;
        private FilterActionStatus status;
        private IFileUploadFilter filter;

        /// <summary>
        /// Status and FileSize are read through this inner filter, and checked chunks are written
        /// into it before the size is compared.
        /// </summary>
        public FileSizeFilter(long limit, FilterAction action, IFileUploadFilter filter) {
            this.limit = limit;
            this.action = action;
            status = FilterActionStatus.NoAction;
            this.filter = filter;
        }

        public FilterActionStatus Status {
            // A file that a filter further in has filtered is reported as filtered too.
            get { return status == FilterActionStatus.Filtered ? status : filter.Status; }
        }
        public long FileSize {
            // Once this filter has filtered the file, it reports 0 instead of the inner filter's
            // size.
            get { return status == FilterActionStatus.Filtered ? 0 : filter.FileSize; }
        }

        public void SetFileStream(FileUploadInfo upInfo, FileStream fs) {
            filter.SetFileStream(upInfo, fs);

            // set filter.
            filename = (upInfo.Current as IFileManagement).FileName;
            // Status is reassigned for every file, so a file filtered earlier does not leave the
            // next one filtered.
            status = limit == GCs.DEF_FILESIZE_LIMIT ? FilterActionStatus.NoAction : FilterActionStatus.Checking;

            // checking first for limit.
            if (upInfo.IsExtensionMode && upInfo.Extension.Action == ExtensionActionType.Attaching && status == FilterActionStatus.Checking && upInfo.Extension.FileSize > limit) {
                throw new GarbeRexFilterException(string.Format("[DEXTNET.Filter.FileSizeFilter.SetFileStream] The file({0}) size exceeds over the limit({1}).", filename, limit));
            }
        }

        public void Write(byte[] source, int offset, int count) {
            if (status == FilterActionStatus.Filtered) {
                // With Flushing, chunks after the limit is crossed are dropped without any error.
                if (action == FilterAction.Flushing) {
                    // pass(because of cleaning)...
                    return;
                }
                throw new GarbeRexFilterException(string.Format("[DEXTNET.Filter.FileSizeFilter.Write] The file({0}) size exceeds over the limit({1}).", filename, limit));
            }
            else if (status == FilterActionStatus.Checking) {
                filter.Write(source, offset, count);
                // The chunk is already in the inner filter when this runs, and a size equal to the
                // limit still passes. For example, with limit 100, 80 bytes stored and a 30-byte
                // chunk, the size becomes 110 and the file is filtered.
                status = limit < FileSize ? FilterActionStatus.Filtered : FilterActionStatus.Checking;
                if (status == FilterActionStatus.Filtered) {
                    if (action == FilterAction.Flushing) {
                        // pass(because of cleaning)...
                        return;
                    }
                    throw new GarbeRexFilterException(string.Format("[DEXTNET.Filter.FileSizeFilter.Write] The file({0}) size exceeds over the limit({1}).", filename, limit));
                }
            }
            else {
                filter.Write(source, offset, count);
            }
        }
    }
}
