using System.Collections.Generic;
using System.Text;

namespace GarbeRex.NET
{
    /// <summary>
    /// Upload settings read from &lt;garberex.net&gt;&lt;settings .../&gt; by the module and used by the parser.
    /// </summary>
    public class DXTEnvironment
    {
        public string TempRepository { get; set; }
        public string DefaultRepository { get; set; }
        public int UploadTimeout { get; set; }
        public long MaxFileLength { get; set; }
        public long MaxTotalLength { get; set; }
        public List<string> ExtensionTokens { get; set; }
        public bool PermittedEmptyExtension { get; set; }
        public FilterAction FilterAction { get; set; }
        public Encoding CharEncoding { get; set; }
        public bool IsCompact { get; set; }
        /// <summary>
        /// Interval of the temp file cleaner in milliseconds.
        /// </summary>
        public double CleanerIntervalTime { get; set; }
        /// <summary>
        /// Age in hours of the temp files the cleaner removes.
        /// </summary>
        public int TimeAgoForCleaning { get; set; }
        public bool EnableCleaner { get; set; }
        public string SignatureDataFilePath { get; set; }
        public FileSignatureMethod MethodFileSignatureChecking { get; set; }

        public DXTEnvironment()
        {
            this.ExtensionTokens = new List<string>();
        }
    }
}
