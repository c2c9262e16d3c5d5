/*
 * Describes one uploaded file as callers see it. It offers name, type and length properties, image
 * details, and the paths set once the file has been saved. The save methods come in overload
 * families that differ only in how the target is given and which options are passed. Keep and
 * DeleteTempFile handle the temporary copy, and ReadText reads the content as text.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using GarbeRex.NET.Filter;

namespace GarbeRex.NET {
    // actual file.
    public interface IFileManagement {
        bool IsEmpty { get; }
        bool IsEligibleFile { get; }
        string MimeType { get; }
        string FullName { get; }
        string FileName { get; }
        string FileNameWithoutExt { get; }
        string FileExtension { get; }
        long FileLength { get; }
        long OriginalFileLength { get; }
        bool IsFiltered { get; }

        #region // for image file (image only).
        bool IsImage { get; }
        ImageFormat ImageFormat { get; }
        int ImageWidth { get; }
        int ImageHeight { get; }
        #endregion

        #region // after saving. this set when you call Save method.
        string TempFilePath { get; }
        string LastSavedFilePath { get; }
        string LastSavedFileName { get; }
        bool IsKeeping { get; }
        #endregion

        #region // Saving methods.
        /// <summary>
        /// The SaveAs overloads take a target file as a FileInfo or a path string, optionally with
        /// a FileSaveOption. The Save overloads below take a directory instead, or no target at
        /// all.
        /// </summary>
        string SaveAs(FileInfo target, FileSaveOption option);
        string SaveAs(string targetPath, FileSaveOption option);
        string SaveAs(string targetPath);
        string SaveAs(FileInfo target);
        string Save(DirectoryInfo directory, FileSaveOption option);
        string Save(string directoryPath, FileSaveOption option);
        string Save(string directoryPath);
        string Save(DirectoryInfo directory);
        string Save(FileSaveOption option);
        string Save();
        #endregion

        #region // temp filename(GARTEFEN-aaaaa.tmp) save method.
        string Keep();
        #endregion

        #region // deleting method.
        bool DeleteTempFile();
        #endregion

        #region // for obfuscation methods.
        /// <summary>
        /// These overloads repeat the Save overloads above with one more option parameter, placed
        /// before FileSaveOption.
        /// </summary>
        string Save(DirectoryInfo directory, ObfuscationOption obfuscationOption, FileSaveOption option);
        string Save(string directoryPath, ObfuscationOption obfuscationOption, FileSaveOption option);
        string Save(DirectoryInfo directory, ObfuscationOption obfuscationOption);
        string Save(string directoryPath, ObfuscationOption obfuscationOption);
        string Save(ObfuscationOption obfuscationOption, FileSaveOption option);
        string Save(ObfuscationOption obfuscationOption);
        #endregion

        #region // for text files.
        string ReadText();
        /// <summary>
        /// This overload is the same read as ReadText() but with a caller-chosen text encoding.
        /// </summary>
        string ReadText(System.Text.Encoding encoding);
        #endregion
    }
}
