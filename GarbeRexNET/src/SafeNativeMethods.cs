namespace GarbeRex.NET
{
    using System;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Free disk space of a folder. kernel32 does not exist on this host, so the drive that
    /// holds the folder is asked through DriveInfo.
    /// </summary>
    static class SafeNativeMethods
    {
        public static bool GetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailable, out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes)
        {
            freeBytesAvailable = totalNumberOfBytes = totalNumberOfFreeBytes = 0;
            string full = Path.GetFullPath(directoryName.TrimEnd('\\', '/') + Path.DirectorySeparatorChar);
            DriveInfo drive = DriveInfo.GetDrives()
                .Where(d => full.StartsWith(d.RootDirectory.FullName, StringComparison.Ordinal))
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .FirstOrDefault();
            if (drive == null || !drive.IsReady)
            {
                return false;
            }
            freeBytesAvailable = (ulong)drive.AvailableFreeSpace;
            totalNumberOfBytes = (ulong)drive.TotalSize;
            totalNumberOfFreeBytes = (ulong)drive.TotalFreeSpace;
            return true;
        }
    }
}
