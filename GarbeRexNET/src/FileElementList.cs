using System;
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace GarbeRex.NET
{
    /// <summary>
    /// Upload file(s) collection.
    /// See also: <see cref="GarbeRex.NET.FileElement"/>.
    /// </summary>
    public class FileElementList : List<FileElement>, IFileManagement
    {
        #region Constructors
        /// <summary>
        /// Internal so that only this library creates lists, through
        /// MultipartCollection.AddElement, where each list gets its Key when it is first created.
        /// </summary>
        internal FileElementList()
        {
            // by internal, can't instantiate the object
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Original key of HTTP form file field named.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or replaces the element at the specified index.
        /// </summary>
        public new FileElement this[int index]
        {
            // The new indexer hides List<T>'s indexer, so callers outside the library can read
            // elements but cannot replace them through this type.
            get { return base[index]; }
            // The setter is internal, so only this library can swap an element in place. Code that
            // casts the list to List<FileElement> still reaches the public base setter.
            internal set { base[index] = value; }
        }

        /// <summary>
        /// Determines whether a the uploaded file is an empty file or not.
        /// It checks the first uploaded file only.
        /// </summary>
        /// <returns>
        /// True if the uploaded file is an empty file; otherwise, false.
        /// </returns>
        /// <exception cref="GarbeRex.NET.GarbeRexException">
        /// Throws if this list has no element.
        /// </exception>
        public bool IsEmpty
        {
            get
            {
                // Every single-file member below follows the same rule. It forwards to the first
                // element only, and throws GarbeRexException on an empty list instead of returning
                // a default value.
                if (this.Count > 0)
                {
                    // Only element 0 is checked. Other files uploaded under the same field name do
                    // not change the result.
                    return this[0].IsEmpty;
                }
                else
                {
                    // The exception is thrown instead of returning true, so callers must check
                    // Count before reading this on a list that may be empty.
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.IsEmpty] Can't call the IsEmpty property if this list has nothing.");
                }
            }
        }

        /// <summary>
        /// Determines whether the first uploaded file in the collection is valid or not.
        /// </summary>
        public bool IsEligibleFile
        {
            get
            {
                if (this.Count > 0)
                {
                    // Eligibility comes from the first file alone. Later files in the group are
                    // not considered.
                    return this[0].IsEligibleFile;
                }
                else
                {
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.IsEligibleFile] Can't call the IsEligibleFile property if this list has nothing.");
                }
            }
        }
        /// <summary>
        /// Gets the MIME(a.k.a.Content-Type) of the form field.
        /// It checks the first part of the file form elements.
        /// </summary>
        public string MimeType
        {
            get
            {
                if (this.Count > 0)
                {
                    // This is the MIME type of the first file part as stored on its FileElement.
                    return this[0].MimeType;
                }
                else
                {
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.MimeType] Can't call the MimeType property if this list has nothing.");
                }
            }
        }

        /// <summary>
        /// Gets the path of the file received.
        /// </summary>
        public string FullName
        {
            get
            {
                if (this.Count > 0)
                {
                    return this[0].FullName;
                }
                else
                {
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.FullName] Can't call the FullName property if this list has nothing.");
                }
            }
        }

        /// <summary>
        /// Gets the name of the file received.
        /// </summary>
        public string FileName
        {
            get
            {
                if (this.Count > 0)
                {
                    return this[0].FileName;
                }
                else
                {
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.FileName] Can't call the FileName property if this list has nothing.");
                }
            }
        }

        /// <summary>
        /// Gets the name of the file received without extension.
        /// </summary>
        public string FileNameWithoutExt
        {
            get
            {
                if (this.Count > 0)
                {
                    return this[0].FileNameWithoutExt;
                }
                else
                {
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.FileNameWithoutExt] Can't call the FileNameWithoutExt property if this list has nothing.");
                }
            }
        }

        /// <summary>
        /// Gets the extension of the file received.
        /// </summary>
        public string FileExtension
        {
            get
            {
                if (this.Count > 0)
                {
                    return this[0].FileExtension;
                }
                else
                {
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.FileExtension] Can't call the FileExtension property if this list has nothing.");
                }
            }
        }

        /// <summary>
        /// Gets the size of the file received.
        /// </summary>
        public long FileLength
        {
            get
            {
                if (this.Count > 0)
                {
                    // This length can differ from OriginalFileLength after an action such as image
                    // filtering has run on the element.
                    return this[0].FileLength;
                }
                else
                {
                    // The message names IsEmpty, so log searches for FileLength failures must look
                    // for that text.
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.FileLength] Can't call the IsEmpty property if this list has nothing.");
                }
            }
        }

        /// <summary>
        /// Gets the size of the file received, before any action performed such as image file filtering.
        /// </summary>
        public long OriginalFileLength
        {
            get
            {
                if (this.Count > 0)
                {
                    // This is the size before any action such as image filtering, so it stays
                    // fixed while FileLength may change.
                    return this[0].OriginalFileLength;
                }
                else
                {
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.OriginalFileLength] Can't call the OriginalFileLength property if this list has nothing.");
                }
            }
        }

        /// <summary>
        /// Gets whether the file is image file or not. It checks the first uploaded file only.
        /// </summary>
        public bool IsImage
        {
            get
            {
                if (this.Count > 0)
                {
                    return this[0].IsImage;
                }
                else
                {
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.IsImage] Can't call the IsImage property if this list has nothing.");
                }
            }
        }
        /// <summary>
        /// Gets the image format of the image file. It checks the first uploaded file only.
        /// </summary>
        public ImageFormat ImageFormat
        {
            get
            {
                if (this.Count > 0)
                {
                    // This returns whatever the first element reports. The value for a non-image
                    // file is decided by FileElement.
                    return this[0].ImageFormat;
                }
                else
                {
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.ImageFormat] Can't call the ImageFormat property if this list has nothing.");
                }
            }
        }

        /// <summary>
        /// Gets the width of the image file. It checks the first uploaded file only.
        /// </summary>
        public int ImageWidth
        {
            get
            {
                if (this.Count > 0)
                {
                    return this[0].ImageWidth;
                }
                else
                {
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.ImageWidth] Can't call the ImageWidth property if this list has nothing.");
                }
            }
        }

        /// <summary>
        /// Gets the height of the image file. It checks the first uploaded file only.
        /// </summary>
        public int ImageHeight
        {
            get
            {
                if (this.Count > 0)
                {
                    return this[0].ImageHeight;
                }
                else
                {
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.ImageHeight] Can't call the ImageHeight property if this list has nothing.");
                }
            }
        }

        /// <summary>
        /// Gets the last directory to which uploaded this file.
        /// This property refers the path only in this local server.
        /// </summary>
        public string LastSavedFilePath
        {
            get
            {
                if (this.Count > 0)
                {
                    // This is a path on the local server only and reflects the most recent save of
                    // the first element.
                    return this[0].LastSavedFilePath;
                }
                else
                {
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.LastSavedFilePath] Can't call the LastSavedFilePath property if this list has nothing.");
                }
            }
        }

        /// <summary>
        /// Gets the last file name in the server by which uploaded.
        /// </summary>
        public string LastSavedFileName
        {
            get
            {
                if (this.Count > 0)
                {
                    return this[0].LastSavedFileName;
                }
                else
                {
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.LastSavedFileName] Can't call the LastSavedFileName property if this list has nothing.");
                }
            }
        }

        /// <summary>
        /// Gets the temp file path in the server which might be kept by Keep() method.
        /// </summary>
        public string TempFilePath
        {
            get
            {
                if (this.Count > 0)
                {
                    // This path is set by Keep on the first element. DeleteTempFile acts on the
                    // same element.
                    return this[0].TempFilePath;
                }
                else
                {
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.TempFilePath] Can't call the TempFilePath property if this list has nothing.");
                }
            }
        }

        /// <summary>
        /// Gets whether this file kept after request processed successfully.
        /// </summary>
        public bool IsKeeping
        {
            get
            {
                if (this.Count > 0)
                {
                    return this[0].IsKeeping;
                }
                else
                {
                    // The message names IsEmpty, so log searches for IsKeeping failures must look
                    // for that text.
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.IsKeeping] Can't call the IsEmpty property if this list has nothing.");
                }
            }
        }

        /// <summary>
        /// Gets whether this element is filtered or not.
        /// </summary>
        public bool IsFiltered
        {
            get
            {
                if (this.Count > 0)
                {
                    return this[0].IsFiltered;
                }
                else
                {
                    throw new GarbeRexException(
                        "[MIRETEC.FileElementList.IsFiltered] Can't call the IsFiltered property if this list has nothing.");
                }
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Every Save, SaveAs, Keep and DeleteTempFile overload below acts on the first file only.
        /// To save every file in the group, iterate the list and call each FileElement directly.
        /// </summary>
        public string SaveAs(System.IO.FileInfo target, FileSaveOption option)
        {
            if (this.Count > 0)
            {
                // The path returned is whatever FileElement.SaveAs reports for the first element.
                return this[0].SaveAs(target, option);
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.SaveAs] Can't call the SaveAs method if this list has nothing.");
            }
        }

        /// <summary>
        /// This is the same as the FileInfo overload, but it takes a path string. The string is
        /// passed through unchanged.
        /// </summary>
        public string SaveAs(string targetPath, FileSaveOption option)
        {
            if (this.Count > 0)
            {
                return this[0].SaveAs(targetPath, option);
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.SaveAs] Can't call the SaveAs method if this list has nothing.");
            }
        }

        public string SaveAs(string targetPath)
        {
            if (this.Count > 0)
            {
                return this[0].SaveAs(targetPath);
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.SaveAs] Can't call the SaveAs method if this list has nothing.");
            }
        }
        public string SaveAs(System.IO.FileInfo target)
        {
            if (this.Count > 0)
            {
                return this[0].SaveAs(target);
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.SaveAs] Can't call the SaveAs method if this list has nothing.");
            }
        }

        /// <summary>
        /// This saves into a directory. FileElement decides the file name, so the returned string
        /// is the only reliable record of where the file landed.
        /// </summary>
        public string Save(System.IO.DirectoryInfo directory, FileSaveOption option)
        {
            if (this.Count > 0)
            {
                return this[0].Save(directory, option);
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.Save] Can't call the Save method if this list has nothing.");
            }
        }

        public string Save(string directoryPath, FileSaveOption option)
        {
            if (this.Count > 0)
            {
                return this[0].Save(directoryPath, option);
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.Save] Can't call the Save method if this list has nothing.");
            }
        }
        public string Save(string directoryPath)
        {
            if (this.Count > 0)
            {
                return this[0].Save(directoryPath);
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.Save] Can't call the Save method if this list has nothing.");
            }
        }

        public string Save(System.IO.DirectoryInfo directory)
        {
            if (this.Count > 0)
            {
                return this[0].Save(directory);
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.Save] Can't call the Save method if this list has nothing.");
            }
        }
        public string Save(FileSaveOption option)
        {
            if (this.Count > 0)
            {
                return this[0].Save(option);
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.Save] Can't call the Save method if this list has nothing.");
            }
        }
        /// <summary>
        /// With no directory or options, the target location is chosen entirely by
        /// FileElement.Save.
        /// </summary>
        public string Save()
        {
            if (this.Count > 0)
            {
                return this[0].Save();
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.Save] Can't call the Save method if this list has nothing.");
            }
        }

        /// <summary>
        /// This keeps only the first file. Other elements in the list are left as they are.
        /// </summary>
        public string Keep()
        {
            if (this.Count > 0)
            {
                return this[0].Keep();
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.Keep] Can't call the Keep method if this list has nothing.");
            }
        }

        /// <summary>
        /// The result is the first element's own result. Temp files of the other elements are not
        /// touched.
        /// </summary>
        public bool DeleteTempFile()
        {
            if (this.Count > 0)
            {
                return this[0].DeleteTempFile();
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.DeleteTempFile] Can't call the DeleteTempFile method if this list has nothing.");
            }
        }

        public string Save(
            System.IO.DirectoryInfo directory,
            ObfuscationOption obfuscationOption,
            FileSaveOption option)
        {
            if (this.Count > 0)
            {
                return this[0].Save(directory, obfuscationOption, option);
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.Save] Can't call the Save method if this list has nothing.");
            }
        }

        public string Save(string directoryPath, ObfuscationOption obfuscationOption, FileSaveOption option)
        {
            if (this.Count > 0)
            {
                return this[0].Save(directoryPath, obfuscationOption, option);
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.Save] Can't call the Save method if this list has nothing.");
            }
        }
        public string Save(System.IO.DirectoryInfo directory, ObfuscationOption obfuscationOption)
        {
            if (this.Count > 0)
            {
                return this[0].Save(directory, obfuscationOption);
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.Save] Can't call the Save method if this list has nothing.");
            }
        }

        public string Save(string directoryPath, ObfuscationOption obfuscationOption)
        {
            if (this.Count > 0)
            {
                return this[0].Save(directoryPath, obfuscationOption);
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.Save] Can't call the Save method if this list has nothing.");
            }
        }

        public string Save(ObfuscationOption obfuscationOption, FileSaveOption option)
        {
            if (this.Count > 0)
            {
                return this[0].Save(obfuscationOption, option);
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.Save] Can't call the Save method if this list has nothing.");
            }
        }

        public string Save(ObfuscationOption obfuscationOption)
        {
            if (this.Count > 0)
            {
                return this[0].Save(obfuscationOption);
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.Save] Can't call the Save method if this list has nothing.");
            }
        }

        /// <summary>
        /// Reads the contents of file into string.
        /// </summary>
        /// <returns>
        /// Reads all text.
        /// </returns>
        public string ReadText()
        {
            if (this.Count > 0)
            {
                // This reads only the first file's contents, using FileElement's default encoding.
                return this[0].ReadText();
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.ReadText] Can't call the ReadText method if this list has nothing.");
            }
        }

        /// <summary>
        /// Reads the contents of file into string using the specified character encoding.
        /// </summary>
        /// <param name="encoding">
        /// The character encoding to use.
        /// </param>
        /// <returns>
        /// Reads all text encoding by the specified character encoding.
        /// </returns>
        public string ReadText(System.Text.Encoding encoding)
        {
            if (this.Count > 0)
            {
                // The given encoding is passed through to the first element unchanged.
                return this[0].ReadText(encoding);
            }
            else
            {
                throw new GarbeRexException(
                    "[MIRETEC.FileElementList.ReadText] Can't call the ReadText method if this list has nothing.");
            }
        }
        #endregion Methods
    }
}
