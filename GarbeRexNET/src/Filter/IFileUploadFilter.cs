/*
 * Contract for chained upload filters: SetFileStream starts a file, then Write passes its chunks
 * along.
 */
using System.IO;

namespace GarbeRex.NET.Filter {
    internal interface IFileUploadFilter {
        FilterActionStatus Status { get; }
        long FileSize { get; }

        void SetFileStream(FileUploadInfo upInfo, FileStream fs);
        void Write(byte[] source, int offset, int count);
    }
}
