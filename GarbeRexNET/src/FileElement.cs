using System;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Linq;
using System.Web;

namespace GarbeRex.NET
{
    /// <summary>
    /// It is a class for file element.
    /// </summary>
    public class FileElement
        : FormElement, IFileManagement
    {
        // purpose for information
        /// <summary>
        /// Gets the length of the file.
        /// If it is a image file and wants to be resized, it shows size of only file. 
        /// </summary>
        /// <value>
        /// The length of the file.
        /// </value>
        public long FileLength { get; internal set; } = -1;
        /// <summary>
        /// Gets the length of the original file to be uploaded.
        /// </summary>
        /// <value>
        /// The length of the original file.
        /// </value>
        public long OriginalFileLength { get; internal set; } = -1;
        /// <summary>
        /// Gets the width of the image.
        /// If it is not a image file, returns -1.
        /// </summary>
        /// <value>
        /// The width of the image.
        /// </value>
        public int ImageWidth { get; internal set; } = -1;
        /// <summary>
        /// Gets the height of the image.
        /// If it is not a image file, returns -1.
        /// </summary>
        /// <value>
        /// The height of the image.
        /// </value>
        public int ImageHeight { get; internal set; } = -1;
        /// <summary>
        /// Initialize a new instance of the <see cref="FileElement"/> class.
        /// </summary>
        internal FileElement()
            : base(null)
        {
            // SaveAs, Keep and ReadText throw unless this flag is set, so every constructor must
            // set it.
            IsFileElement = true;
        }
        /// <summary>
        /// Initialize a new instance of the <see cref="FileElement"/> class.
        /// </summary>
        /// <param name="env">The environment.</param>
        internal FileElement(DXTEnvironment env)
            : base(env)
        {
            // Same flag as in the parameterless constructor.
            IsFileElement = true;
        }
        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        public bool IsEmpty 
        { 
            get 
            {
                // Empty only when both hold: no usable name and FileLength still at its initial
                // -1. A named file of length 0 is not empty, though it is not eligible either.
                return string.IsNullOrWhiteSpace(FileName) && FileLength == -1;
            } 
        }

        /// <summary>
        /// Gets a value indicating whether this instance is eligible file.
        /// If the file name is empty or the file length is zero, it is false.
        /// </summary>
        public bool IsEligibleFile
        {
            get
            {
                // A file qualifies only with a non-blank name, at least one byte and no match in
                // the file name filter. A zero-byte "a.txt" fails here.
                return !string.IsNullOrWhiteSpace(FileName) && 
                        FileLength > 0L &&
                        !IsFiltered;
            }
        }
        /// <summary>
        /// Gets the MIME type of the file.
        /// </summary>
        /// <value>
        /// The MIME type.
        /// </value>
        public string MimeType { get; internal set; }
        /// <summary>
        /// Gets the full name that contains the directory information and file name.
        /// </summary>
        /// <value>
        /// The full name.
        /// </value>
        public string FullName { get; internal set; }      
        /// <summary>
        /// Gets the file name.
        /// </summary>
        /// <value>
        /// The file name.
        /// </value>
        public string FileName 
        { 
            get
            {
                // C# concatenation treats null as empty, so this never returns null. With both
                // parts null it yields "", which IsEmpty and IsEligibleFile read as blank.
                return FileNameWithoutExt + FileExtension;
            }
        }
        /// <summary>
        /// Gets the file name without ext.
        /// </summary>
        /// <value>
        /// The file name without ext.
        /// </value>
        public string FileNameWithoutExt { get; internal set; }
        /// <summary>
        /// Gets the file extension.
        /// </summary>
        /// <value>
        /// The file extension.
        /// </value>
        public string FileExtension { get; internal set; }
        /// <summary>
        /// Gets a value indicating whether this file is an image file.
        /// If it is a valid image file, returns true.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is image; otherwise, <c>false</c>.
        /// </value>
        public bool IsImage { get; internal set; }
        /// <summary>
        /// Gets the format of the image.
        /// </summary>
        /// <value>
        /// The image format.
        /// </value>
        public ImageFormat ImageFormat { get; internal set; }
        /// <summary>
        /// Gets the last saved file path.
        /// </summary>
        /// <value>
        /// The file path.
        /// </value>
        public string LastSavedFilePath { get; internal set; }
        /// <summary>
        /// Gets the last saved file name.
        /// </summary>
        /// <value>
        /// The file name.
        /// </value>
        public string LastSavedFileName { get; internal set; }
        /// <summary>
        /// Gets the temp file path.
        /// </summary>
        /// <value>
        /// The temp file path.
        /// </value>
        public string TempFilePath { get; internal set; }
        /// <summary>
        /// Gets a value indicating whether this instance is keep the temp file, so no deletion after saving.
        /// </summary>
        public bool IsKeeping { get; internal set; }
        /// <summary>
        /// Gets a value indicating whether this file is in the filtered list by file name filtering.
        /// </summary>
        public bool IsFiltered { get; internal set; }
        #region Save Operations
        // by FileInfo Object
        /// <summary>
        /// Saves the uploaded file to the specified path.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="option">The save option.</param>
        /// <returns>The file path after saved.</returns>
        public string SaveAs(FileInfo target, FileSaveOption option)
        {
            // null or check
            if (!IsFileElement)
            {
                // Every check throws GarbeRexException, the same type the catch below rethrows
                // unchanged, so callers see one exception type whatever fails.
                throw new GarbeRexException("[DEXTNET.FileElement.SaveAs] The field(" + this.Name + ") cannot be saved because it is not a file element.");
            }
            // Rejects a field that has neither a name nor a length before any file is touched.
            // TempFilePath itself is not checked here.
            if (IsEmpty)
            {
                throw new GarbeRexException("[DEXTNET.FileElement.SaveAs] The field(" + this.Name + ") does not exist.");
            }
            if (target == null)
            {
                throw new GarbeRexException("[DEXTNET.FileElement.SaveAs] The target parameter is null.");
            }
            if (option == null)
            {
                throw new GarbeRexException("[DEXTNET.FileElement.SaveAs] The option parameter is null.");
            }
    
            // logic
            try
            {
                // normalize the file name to NFC
                if (option.UseNfc && !target.Name.IsNormalized())
                {
                    // Only the last path segment is normalized; the directory part stays as given.
                    // Normalize() and IsNormalized() default to form C, so "e" followed by a
                    // combining acute accent (two chars) becomes the single char "é".
                    target = new FileInfo(Path.Combine(target.DirectoryName, target.Name.Normalize()));
                }
                // The temp file is the source. If TransferFile throws, DeleteTempFile below is
                // never reached, so a failed transfer leaves the upload where it was.
                FileInfo savedFileInfo = GARTEFENUtil.TransferFile(
                                            HttpContext.Current,
                                            new FileInfo(TempFilePath),
                                            target,
                                            option.IsOverwrite,
                                            !option.Copying,
                                            true,
                                            4194304,
                                            option.CheckingFreeSize);
    
                // set and return
                LastSavedFilePath = savedFileInfo.FullName;
                // Both values come from the FileInfo that TransferFile returns, not from target.
                LastSavedFileName = savedFileInfo.Name;
                // LastSavedFilePath is set before the delete, so ReadText then reads the saved
                // copy instead of the missing temp file. DeleteTempFile also leaves the file alone
                // once Keep has set IsKeeping.
                if (!option.Copying)
                {
                    DeleteTempFile();
                }
                return savedFileInfo.FullName;
            }
            catch (GarbeRexException)
            {
                // This library's own exceptions pass through unchanged, and `throw;` keeps their
                // stack trace. Only other exceptions get wrapped.
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexException("[DEXTNET.FileElement.SaveAs]", ex);
            }
        }
    
        // by String. (Including the file name and search.)
        /// <summary>
        /// Saves the uploaded file to the specified path.
        /// </summary>
        /// <param name="targetPath">The target path.</param>
        /// <param name="option">The save option.</param>
        /// <returns>The file path after saved.</returns>
        public string SaveAs(string targetPath, FileSaveOption option)
        {
            // logic
            FileInfo saveTarget = GARTEFENUtil.GetFileInfoFromString(targetPath);
    
            // execute
            return SaveAs(saveTarget, option);
        }
        /// <summary>
        /// Saves the uploaded file to the specified path.
        /// </summary>
        /// <param name="targetPath">The target path.</param>
        /// <returns>The file path after saved.</returns>
        public string SaveAs(string targetPath)
        {
            return SaveAs(targetPath, new FileSaveOption());
        }
        /// <summary>
        /// Saves the uploaded file to the specified path.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns>The file path after saved.</returns>
        public string SaveAs(FileInfo target)
        {
            return SaveAs(target, new FileSaveOption());
        }
    
        // by DirectoryInfo Object
        /// <summary>
        /// Saves the uploaded file to the specified path.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="option">The save option.</param>
        /// <returns>The file path after saved.</returns>
        public string Save(DirectoryInfo directory, FileSaveOption option)
        {
            // null check
            if (directory == null)
            {
                // Only the directory is checked here; the element and option checks run in SaveAs.
                throw new GarbeRexException("[DEXTNET.FileElement.Save] The directory parameter is null.");
            }
    
            // execute
            return SaveAs(GetTargetInDirectory(directory), option);
        }

        /// <summary>
        /// Gets the target file in the specified directory with the name part of the uploaded file name.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <returns>The target file.</returns>
        private FileInfo GetTargetInDirectory(DirectoryInfo directory)
        {
            // Path.GetFileName keeps only the text after the last separator, so a client name like
            // "dir/sub/a.txt" is saved as "a.txt" directly in the given directory.
            string name = Path.GetFileName(this.FileName ?? string.Empty);
            // With "." or ".." the combined path would name the directory itself or its parent
            // instead of a file inside it.
            if (name == "." || name == "..")
            {
                throw new GarbeRexException("[DEXTNET.FileElement.Save] The file name of the field(" + this.Name + ") is not valid.");
            }
            return new FileInfo(Path.Combine(directory.FullName, name));
        }
    
        // by String. It is not recommanded. DirectoryInfo relates directory only and String mix up directory with file.
        /// <summary>
        /// Saves the uploaded file to the specified path.
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        /// <param name="option">The option of the saving operation.</param>
        /// <returns>The file path after saved.</returns>
        public string Save(string directoryPath, FileSaveOption option)
        {
            // logic
            DirectoryInfo saveTarget = GARTEFENUtil.GetDirectoryInfoFromString(directoryPath);
    
            // execute
            return Save(saveTarget, option);
        }
        /// <summary>
        /// Saves the uploaded file to the specified path.
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        /// <returns>The file path after saved.</returns>
        public string Save(string directoryPath)
        {
            // logic
            DirectoryInfo saveTarget = GARTEFENUtil.GetDirectoryInfoFromString(directoryPath);
    
            // execute
            return Save(saveTarget, new FileSaveOption());
        }
        /// <summary>
        /// Saves the uploaded file to the specified path.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <returns>The file path after saved.</returns>
        public string Save(DirectoryInfo directory)
        {
            return Save(directory, new FileSaveOption());
        }
    
        // to default path
        /// <summary>
        /// Saves the uploaded file to the specified path.
        /// </summary>
        /// <param name="option">The save option.</param>
        /// <returns>The file path after saved.</returns>
        public string Save(FileSaveOption option)
        {
            return Save(Environment.DefaultRepository, option);
        }
        /// <summary>
        /// Saves the uploaded file to the specified path.
        /// </summary>
        /// <returns>The file path after saved.</returns>
        public string Save()
        {
            return Save(Environment.DefaultRepository, new FileSaveOption());
        }
        /// <summary>
        /// Keeps the uploaded file at the temp path.
        /// </summary>
        /// <returns>The file path that kept.</returns>
        public string Keep()
        {
            // null or check
            if (!IsFileElement)
            {
                throw new GarbeRexException("[DEXTNET.FileElement.Keep] The field(" + this.Name + ") cannot be keeping because it is not a file element.");
            }
            if (IsEmpty)
            {
                throw new GarbeRexException("[DEXTNET.FileElement.Keep] The field(" + this.Name + ") does not exist.");
            }
    
            // execute
            try
            {
                // Nothing is copied: the temp file itself becomes the result. IsKeeping then stops
                // DeleteTempFile from removing it, including the delete in a later SaveAs without
                // Copying.
                FileInfo savedFileInfo = new FileInfo(TempFilePath);
    
                // set and return
                LastSavedFilePath = savedFileInfo.FullName;
                LastSavedFileName = savedFileInfo.Name;
                IsKeeping = true;
    
                return savedFileInfo.FullName;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexException("[DEXTNET.FileElement.Keep]", ex);
            }
        }
        /// <summary>
        /// Deletes the temporary file for uploading if exists.
        /// </summary>
        /// <returns>
        /// If a temp file is deleted, return <c>true</c>.
        /// Otherwise returns <c>false</c>.
        /// If deleting a temp file is failed by exception, return <c>false</c>.
        /// </returns>
        public bool DeleteTempFile()
        {
            // logic
            if (File.Exists(TempFilePath) && !IsKeeping)
            {
                // Exceptions from File.Delete are swallowed and reported as false, the same result
                // as "no file" or "kept". SaveAs ignores the return value.
                try
                {
                    File.Delete(TempFilePath);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        #endregion
    
        #region Obfucation Save Operations
        /// <summary>
        /// Saves the uploaded file to the specified path with obfucation option.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="obfuscationOption">The obfuscation option.</param>
        /// <param name="option">The save option.</param>
        /// <returns>
        /// The file path after saved.
        /// If the obfuscation option is disabled, returns SaveAs(directory.FullName, option) method.
        /// If the obfuscation option is enabled, the obfuscated file name is made by directory.FullName + obfuscationOption.PrefixName + ganerated GUID.
        /// </returns>
        public string Save(DirectoryInfo directory, ObfuscationOption obfuscationOption, FileSaveOption option)
        {
            // null check
            if (directory == null)
            {
                throw new GarbeRexException("[DEXTNET.FileElement.Save] The directory parameter is null.");
            }
            if (obfuscationOption == null)
            {
                throw new GarbeRexException("[DEXTNET.FileElement.Save] The obfuscationOption parameter is null.");
            }
    
            // logic
            if (obfuscationOption.IsObfuscation)
            {
                // Only the temp file's base name and the uploaded extension are passed on, so the
                // client-supplied base name never reaches the target name in this branch.
                FileInfo tempFileInfo = GARTEFENUtil.GetFileInfoFromString(TempFilePath);
                // A null PrefixName is passed as an empty string.
                FileInfo saveTarget = GARTEFENUtil.GetFileInfoForObfuscation(directory,
                                                                            Path.GetFileNameWithoutExtension(tempFileInfo.Name),
                                                                            FileExtension,
                                                                            obfuscationOption.PrefixName ?? string.Empty,
                                                                            obfuscationOption.KeepExtensionName);
    
                // execute
                return SaveAs(saveTarget, option);
            }
            else
            {
                // Same target as Save(DirectoryInfo, FileSaveOption): the uploaded file name
                // inside the directory.
                return SaveAs(GetTargetInDirectory(directory), option);
            }
        }
        /// <summary>
        /// Saves the uploaded file to the specified path with obfucation option.
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        /// <param name="obfuscationOption">The obfuscation option.</param>
        /// <param name="option">The save option.</param>
        /// <returns>
        /// The file path after saved.
        /// If the obfuscation option is disabled, returns SaveAs(directory.FullName, option) method.
        /// If the obfuscation option is enabled, the obfuscated file name is made by directory.FullName + obfuscationOption.PrefixName + ganerated GUID.
        /// </returns>
        public string Save(string directoryPath, ObfuscationOption obfuscationOption, FileSaveOption option)
        {
            // logic
            DirectoryInfo saveTarget = GARTEFENUtil.GetDirectoryInfoFromString(directoryPath);
    
            // execute
            return Save(saveTarget, obfuscationOption, option);
        }
        /// <summary>
        /// Saves the uploaded file to the specified path with obfucation option.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="obfuscationOption">The obfuscation option.</param>
        /// <returns>
        /// The file path after saved.
        /// If the obfuscation option is disabled, returns SaveAs(directory.FullName, option) method.
        /// If the obfuscation option is enabled, the obfuscated file name is made by directory.FullName + obfuscationOption.PrefixName + ganerated GUID.
        /// </returns>
        public string Save(DirectoryInfo directory, ObfuscationOption obfuscationOption)
        {
            return Save(directory, obfuscationOption, new FileSaveOption());
        }
        /// <summary>
        /// Saves the uploaded file to the specified path with obfucation option.
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        /// <param name="obfuscationOption">The obfuscation option.</param>
        /// <returns>
        /// The file path after saved.
        /// If the obfuscation option is disabled, returns SaveAs(directory.FullName, option) method.
        /// If the obfuscation option is enabled, the obfuscated file name is made by directory.FullName + obfuscationOption.PrefixName + ganerated GUID.
        /// </returns>
        public string Save(string directoryPath, ObfuscationOption obfuscationOption)
        {
            return Save(directoryPath, obfuscationOption, new FileSaveOption());
        }
        /// <summary>
        /// Saves the uploaded file to the specified path with obfucation option.
        /// </summary>
        /// <param name="obfuscationOption">The obfuscation option.</param>
        /// <param name="option">The save option.</param>
        /// <returns>
        /// The file path after saved.
        /// If the obfuscation option is disabled, returns SaveAs(directory.FullName, option) method.
        /// If the obfuscation option is enabled, the obfuscated file name is made by directory.FullName + obfuscationOption.PrefixName + ganerated GUID.
        /// </returns>
        public string Save(ObfuscationOption obfuscationOption, FileSaveOption option)
        {
            return Save(Environment.DefaultRepository, obfuscationOption, option);
        }
        /// <summary>
        /// Saves the uploaded file to the specified path with obfucation option.
        /// </summary>
        /// <param name="obfuscationOption">The obfuscation option.</param>
        /// <returns>
        /// The file path after saved.
        /// If the obfuscation option is disabled, returns SaveAs(directory.FullName, option) method.
        /// If the obfuscation option is enabled, the obfuscated file name is made by directory.FullName + obfuscationOption.PrefixName + ganerated GUID.
        /// </returns>
        public string Save(ObfuscationOption obfuscationOption)
        {
            return Save(Environment.DefaultRepository, obfuscationOption, new FileSaveOption());
        }
    
        #endregion
    
        #region Read operations
        /// <summary>
        /// Reads the text from uploaded file.
        /// </summary>
        /// <returns>
        /// The content string of the each file.
        /// If it is not a text file, the broken text will be returned.
        /// </returns>
        public string ReadText()
        {
            // With UTF-8 as the default, a byte order mark in the file takes precedence (see the
            // overload below).
            return ReadText(Encoding.UTF8);
        }
        /// <summary>
        /// Reads the text from uploaded file.
        /// </summary>
        /// <param name="encoding">The encoding.</param>
        /// <returns>
        /// The content string of the each file.
        /// If it is not a text file, the broken text will be returned.
        /// </returns>
        public string ReadText(Encoding encoding)
        {
            // null or check
            if (!IsFileElement)
            {
                throw new GarbeRexException("[DEXTNET.FileElement.ReadText] The field(" + this.Name + ") cannot be read because it is not a file element.");
            }
            if (IsEmpty)
            {
                throw new GarbeRexException("[DEXTNET.FileElement.ReadText] The field(" + this.Name + ") does not exist.");
            }
    
            // logic
            try
            {
                // The saved copy is preferred, since SaveAs without Copying deletes the temp file.
                // Byte order mark detection is on only for code page 65001 (UTF-8), where a BOM in
                // the file decides the encoding. Any other encoding decodes the bytes as given.
                using (StreamReader sr = new StreamReader(new FileInfo(LastSavedFilePath ?? TempFilePath).FullName,
                                                            encoding,
                                                            detectEncodingFromByteOrderMarks : encoding.CodePage == 65001))
                {
                    // The whole file is loaded into one string, so memory use grows with the file
                    // size.
                    return sr.ReadToEnd();
                }
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexException("[DEXTNET.FileElement.ReadText]", ex);
            }
        }
        #endregion
    }
}
