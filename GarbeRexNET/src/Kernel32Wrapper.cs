namespace GarbeRex.NET
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// A wrapper class for Kernel32 functions.
    /// </summary>
    static class Kernel32Wrapper
    {
        /// <summary>
        /// Gets free number of bytes on the drive of the specified folder.
        /// </summary>
        /// <param name="folderPath">Folder path for checking the remain space.</param>
        /// <returns>Remain size on drive of the specified folder.</returns>
        public static UInt64 GetDriveFreeBytes(string folderPath)
        {
            UInt64 availableBytes = 0;
            UInt64 totalBytes = 0;
            UInt64 freeBytesOfCurUser = 0;

            if (string.IsNullOrEmpty(folderPath))
            {
                throw new GarbeRexException("[DEXTNET.Kernel32Wrapper.GetDriveFreeBytes]",
                    new ArgumentNullException("folderPath"));
            }

            // GetDiskFreeSpaceEx expects a directory, so a trailing backslash is added.
            if (!folderPath.EndsWith("\\"))
            {
                folderPath = folderPath + "\\";
            }

            #region Use native functions
            if (SafeNativeMethods.GetDiskFreeSpaceEx(folderPath, out availableBytes, out totalBytes,
                out freeBytesOfCurUser))
            {
                // Returns the bytes available to the calling user, which can be less than the
                // total free space when quotas apply.
                return availableBytes;
            }
            else
            {
                // Win32Exception() captures the last Win32 error set by the failed native call.
                throw new GarbeRexException("[DEXTNET.Kernel32Wrapper.GetDriveFreeBytes]", new Win32Exception());
            }
            #endregion
        }
    }
}
