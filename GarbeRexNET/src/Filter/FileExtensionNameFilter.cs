/*
 * Wraps another upload filter and lets a file through only when its extension is permitted.
 * SetFileStream hands the stream to the inner filter and sets the status from the upload's current
 * file name. Write then forwards bytes to the inner filter, drops them, or throws, depending on
 * that status and the configured action. SetFileStream must run before Write: until then the
 * status is NoAction and every byte is forwarded.
 */
using GarbeRex.NET;
using System;
using System.IO;

namespace GarbeRex.NET.Filter
{
    internal class FileExtensionNameFilter : IFileUploadFilter
    {
        private string[] names;
        private string filename;
        private bool allowEmptyExt;
        private FilterAction action;
        private FilterActionStatus status;
        private IFileUploadFilter filter;

        public FileExtensionNameFilter(string[] permittedExts, bool permittedEmptyExt, FilterAction action, IFileUploadFilter filter)
        {
            this.names = permittedExts;
            this.action = action;
            this.allowEmptyExt = permittedEmptyExt;
            this.status = FilterActionStatus.NoAction;
            this.filter = filter;
        }

        public FilterActionStatus Status
        {
            get
            {
                return this.status;
            }
        }

        public long FileSize
        {
            get
            {
                // A rejected file reports size 0, whatever the inner filter holds.
                return this.status == FilterActionStatus.Filtered ? 0 : this.filter.FileSize;
            }
        }

        public void SetFileStream(FileUploadInfo upInfo, FileStream fs)
        {
            this.filter.SetFileStream(upInfo, fs);
            // upInfo.Current must implement IFileManagement; otherwise the as-cast gives null and
            // reading FileName throws.
            this.filename = (upInfo.Current as IFileManagement).FileName;
            // Path.GetExtension keeps the leading dot, so permitted entries must include it. For
            // example, "report.PDF" yields ".PDF", which matches ".pdf".
            this.status = this.AvailableExtension(this.names, allowEmptyExt, Path.GetExtension(filename)) ? FilterActionStatus.NoAction : FilterActionStatus.Filtered;

            // When attaching in extension mode, a rejected file fails here at once rather than on
            // the first Write, whatever the configured action is.
            if (upInfo.IsExtensionMode && upInfo.Extension.Action == ExtensionActionType.Attaching && status == FilterActionStatus.Filtered)
            {
                throw new GarbeRexFilterException("[DEXTNET.Filter.FileExtensionNameFilter.SetFileStream] The extension name of file(" + filename + ") is unallowable");
            }
        }

        public void Write(byte[] source, int offset, int count)
        {
            if (this.status == FilterActionStatus.Filtered)
            {
                switch (this.action)
                {
                    case FilterAction.Error:
                        throw new GarbeRexFilterException("[DEXTNET.Filter.FileExtensionNameFilter.Write] The extension name of file(" + filename + ") is unallowable");

                    // With any action other than Error, the bytes of a filtered file are silently
                    // dropped, and FileSize reports 0.
                    default:
                        break;
                }
            }
            else
            {
                this.filter.Write(source, offset, count);
            }
        }

        /// <summary>
        /// Checks one extension against the list. A null extension is always rejected, and an empty
        /// one is decided by permittedEmptyExt alone.
        /// </summary>
        private bool AvailableExtension(string[] permitted, bool permittedEmptyExt, string source)
        {
            if (source == null)
            {
                return false;
            }
            
            if (permittedEmptyExt && source.Length == 0)
            {
                return true;
            }

            if (!permittedEmptyExt && source.Length == 0)
            {
                return false;
            }

            // A null or empty list permits every non-empty extension. An empty extension depends
            // only on permittedEmptyExt.
            if (permitted == null || permitted.Length == 0)
            {
                return true;
            }

            foreach (string p in permitted)
            {
                // The comparison ignores case under the invariant culture, so ".JPG" and ".jpg"
                // count as the same.
                if (p.Equals(source, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
