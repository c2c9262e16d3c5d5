/*
 * Holds four boolean switches for saving, copying and checking files; every shorter constructor
 * chains to the four-argument one, so the defaults are set in one place.
 */
namespace GarbeRex.NET
{
    /// <summary>
    /// Defines options for file saving, copying and checking.
    /// </summary>
    public class FileSaveOption
    {
        public bool IsOverwrite { get; set; }
        public bool Copying { get; set; }
        public bool CheckingFreeSize { get; set; }
        public bool UseNfc { get; set; }

        /// <summary>
        /// Defaults are overwrite on, copy off, free-space check on and NFC off; omitted trailing
        /// arguments keep these values.
        /// </summary>
        public FileSaveOption()
            : this(true, false, true, false)
        {
        }
        public FileSaveOption(bool overwrite)
            : this(overwrite, false, true, false)
        {
        }
        public FileSaveOption(bool overwrite, bool copy)
            : this(overwrite, copy, true, false)
        {
        }
        public FileSaveOption(bool overwrite, bool copy, bool freeSize)
            : this(overwrite, copy, freeSize, false)
        {
        }
        public FileSaveOption(bool overwrite, bool copy, bool freeSize, bool useNfc)
        {
            IsOverwrite = overwrite;
            Copying = copy;
            CheckingFreeSize = freeSize;
            UseNfc = useNfc;
        }
    }
}
