using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;

namespace GarbeRex.NET
{
    public class FileUpload : IDisposable
    {
        IList<FileElement> _tempFileElementList;
        /// <summary>
        /// Parallel to _tempFileElementList: entry i holds the creation time of that element's temp
        /// file. Both lists must always be added to and cleared together, or the index pairing in
        /// DeleteAllTempFiles breaks.
        /// </summary>
        IList<DateTime> _tempFileCreationTimeList;

        public FileUpload()
        {
            _tempFileElementList = new List<FileElement>();
            _tempFileCreationTimeList = new List<DateTime>();

            // Requires a live HttpContext, so this type can only be constructed while a request is
            // being handled.
            HttpRequest request = HttpContext.Current.Request;
            // Case-insensitive, so "POST" and "post" both pass.
            if (!request.HttpMethod.Equals("post", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new GarbeRexException("[DEXTNET.FileUpload#constructor] The current request's method(" + request.HttpMethod + ") is not 'post'.");
            }

            if (!GARTEFENUtil.IsMultipart(request.ContentType))
            {
                throw new GarbeRexException("[DEXTNET.FileUpload#constructor] The current request(" + request.ContentType + ") is not encoded by multipart/form-data");
            }

            // Both items are placed in HttpContext.Items earlier in the pipeline; without them
            // nothing can be read, so construction fails rather than returning a half-built
            // object.
            Environment = HttpContext.Current.Items[GCs.GARTEFEN_ENV_KEY] as DXTEnvironment;
            if (Environment == null)
            {
                throw new GarbeRexException("[DEXTNET.FileUpload#constructor] The current request is not passing through the MultipartProcessor instance of the GarbeRex.NET.FileUploadMonitorModule. Please check the query string of the request URL if used 'use=gartefen' or make sure the httpModule section exist correctly in web.config.");
            }

            Collection = HttpContext.Current.Items[GCs.GARTEFEN_COL_KEY] as MultipartCollection;
            if (Collection == null)
            {
                throw new GarbeRexException("[DEXTNET.FileUpload#constructor] The current request is not passing through the MultipartProcessor instance of the GarbeRex.NET.FileUploadMonitorModule. Please check the query string of the request URL if used 'use=gartefen' or make sure the httpModule section exist correctly in web.config.");
            }

            WillRemoveWhenClosing = true;//Default
            // Only non-empty file elements are cached for cleanup; empty ones stay in
            // Collection.FileElements and are still counted by FileCount.
            foreach (FileElement fileElement in Collection.FileElements)
            {
                if (!fileElement.IsEmpty)
                {
                    //Cache
                    _tempFileElementList.Add(fileElement);
                    // The time is captured at construction, before any caller code can save, move
                    // or replace the temp file.
                    _tempFileCreationTimeList.Add(File.GetCreationTime(fileElement.TempFilePath));
                }
            }
        }

        ~FileUpload()
        {
            Dispose(false);
        }

        /// <summary>
        /// To determine whether this FileUpload instance is disposed or not.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The environment object about this FileUpload.
        /// </summary>
        public DXTEnvironment Environment { get; private set; }

        /// <summary>
        /// The path that the temporary files(multipart buffer temletes) are saved.
        /// </summary>
        public string TempPath
        {
            get
            {
                return Environment.TempRepository;//The path is physical one.
            }
        }

        /// <summary>
        /// The path that saved files are set to some basic path.
        /// The default path is a virtual one.
        /// </summary>
        public string DefaultPath
        {
            get
            {
                return Environment.DefaultRepository;
            }
            // Environment is the same object held in HttpContext.Items, so this change is seen by
            // anything else that reads it during this request.
            set
            {
                //we can overwrite a physical path to this property, and use the various overloaded save-methods  and GetFolder methods.
                Environment.DefaultRepository = value;
            }
        }

        /// <summary>
        /// The parsed elements from multipart content.
        /// It contains string and file elements.
        /// </summary>
        public MultipartCollection Collection { get; private set; }

        /// <summary>
        /// True if want to remove all temp files when closing.
        /// </summary>
        public bool WillRemoveWhenClosing { get; set; }

        /// <summary>
        /// The number of key-value pairs of string type.
        /// </summary>
        public int StringCount
        {
            get
            {
                return Collection.StringElements.Count;
            }
        }

        /// <summary>
        /// The number of key-value pairs of file type.
        /// </summary>
        public int FileCount
        {
            get
            {
                return Collection.FileElements.Count;
            }
        }

        private int DeleteAllTempFiles()
        {
            int removedCount = 0;
            FileElement fileToDelete = null;
            // Returns how many temp files were actually deleted; Dispose ignores the value.
            for (int index = 0; index < _tempFileElementList.Count; index++)
            {
                try
                {
                    fileToDelete = _tempFileElementList[index];
                    if (File.Exists(fileToDelete.TempFilePath))
                    {
                        // Deletes only when the creation time still matches the one recorded in
                        // the constructor, so a different file later created at the same temp path
                        // is left in place.
                        if (_tempFileCreationTimeList[index] == File.GetCreationTime(fileToDelete.TempFilePath))
                        {
                            if (fileToDelete.DeleteTempFile())
                            {
                                removedCount++;
                            }
                        }
                    }
                }
                catch
                {
                    ;//Do nothing
                }
            }
            return removedCount;
        }

        /// <summary>
        /// The method that releases the items(StringElement and FileElement) this FileUpload instance holds.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer has nothing left to do after an explicit Dispose, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The method that releases the items(StringElement and FileElement) this FileUpload instance holds.
        /// </summary>
        public void Close()
        {
            // Identical to Dispose; a using block and an explicit Close have the same effect.
            Dispose();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                // Temp files are removed only on an explicit Dispose or Close; the finalizer path
                // skips deletion and only marks the instance as disposed.
                if (disposing)
                {
                    try
                    {
                        if (WillRemoveWhenClosing)
                        {
                            DeleteAllTempFiles();
                        }
                        _tempFileElementList.Clear();
                        _tempFileCreationTimeList.Clear();
                    }
                    catch
                    {
                        ;//Do nothing
                    }
                }

                // Set even when the cleanup above threw, so a second Dispose or Close never
                // retries the deletion.
                IsDisposed = true;
            }
        }

        /// <summary>
        /// Determines whether this object has the specified key whose form is not file input tag, or whether this object has the specified key whose form is file input tag.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsKey(string key)
        {
            return Collection.ContainsKey(key);
        }

        /// <summary>
        /// Determines whether this object has the specified key whose form is not file input tag.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsStringKey(string key)
        {
            return Collection.ContainsStringKey(key);
        }

        /// <summary>
        /// Determines whether this object has the specified key whose form is file input tag.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsFileKey(string key)
        {
            return Collection.ContainsFileKey(key);
        }

        /// <summary>
        /// Gets the StringElement object by index number.
        /// </summary>
        /// <param name="index">The index number to get</param>
        /// <returns></returns>
        public StringElement GetStringElement(int index)
        {
            return Collection.GetStringElement(index);
        }

        /// <summary>
        /// Gets the StringElement object by key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public StringElement GetStringElement(string key)
        {
            return Collection.GetStringElement(key);
        }

        /// <summary>
        /// Gets the string value of StringElement object by index number.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string GetString(int index)
        {
            return GetStringElement(index).Value;
        }

        /// <summary>
        /// Gets the string value of StringElement object by key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetString(string key)
        {
            return GetStringElement(key).Value;
        }

        /// <summary>
        /// Gets the collection of the StringElement objects by key.
        /// This is sometimes 
        /// (for example, multiple checkbox elements that have the same name attribute are on the same form) 
        /// useful.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public StringElementList GetStringElements(string key)
        {
            return Collection.StringGroup[key];
        }

        /// <summary>
        /// Gets the FileElement object by index number.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public FileElement GetFileElement(int index)
        {
            return Collection.GetFileElement(index);
        }

        /// <summary>
        /// Gets the FileElement object by key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public FileElement GetFileElement(string key)
        {
            return Collection.GetFileElement(key);
        }

        /// <summary>
        /// Gets the collection of the FileElement objects by key.
        /// This is sometimes(for example, multiple file input tags that have the same name attribute are on the same form)
        /// useful.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public FileElementList GetFileElements(string key)
        {
            return Collection.FileGroup[key];
        }

        /// <summary>
        /// Gets the first FileElement object in the collection.
        /// This is useful when you know that only one file will be uploaded.
        /// </summary>
        /// <returns></returns>
        public FileElement GetFirstFileElement()
        {
            return GetFileElement(0);
        }

        /// <summary>
        /// Gets the last FileElement object in the collection.
        /// </summary>
        /// <returns></returns>
        public FileElement GetLastFileElement()
        {
            // With no file elements this asks for index -1; the outcome is whatever
            // Collection.GetFileElement does with it.
            return GetFileElement(FileCount - 1);
        }

        /// <summary>
        /// Gets the FileElement object.
        /// This method is intended to use in case that only one file is uploaded.
        /// </summary>
        /// <returns></returns>
        public FileElement GetSingleFileElement()
        {
            // FileCount includes empty file elements, so a form with two file inputs where only
            // one file was chosen still throws here.
            if (FileCount > 1)
            {
                throw new GarbeRexException("[DEXTNET.FileUpload.GetSingleFileElement] The number of file elements is over 1.");
            }
            if (FileCount == 0)
            {
                throw new GarbeRexException("[DEXTNET.FileUpload.GetSingleFileElement] Any file elements does not exist.");
            }
            return GetFileElement(0);
        }

        /// <summary>
        /// The method that saves all not empty and not filtered FileElement objects in this collection to the directory.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        public IEnumerable<FileElement> SaveAll(DirectoryInfo directory, FileSaveOption option)
        {
            // Capacity is the total number of file elements, an upper bound since empty and
            // filtered ones are skipped.
            var savedElements = new List<FileElement>(Collection.FileElements.Count);

            foreach (var fileElement in Collection.FileElements)
            {
                // The same skip rule is used by every SaveAll overload; an element that is empty
                // or filtered is neither saved nor returned.
                if (!fileElement.IsEmpty && !fileElement.IsFiltered)
                {
                    // If a Save throws, elements saved before it stay saved and the list is not
                    // returned, so the caller cannot tell which ones were written.
                    fileElement.Save(directory, option);
                    savedElements.Add(fileElement);
                }
            }

            // The list is built eagerly, so every save has already happened when this returns,
            // whether or not the caller enumerates the result.
            return savedElements;
        }

        /// <summary>
        /// The method that saves all not empty and not filtered FileElement objects in this collection to the directory.
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        public IEnumerable<FileElement> SaveAll(string directoryPath, FileSaveOption option)
        {
            var savedElements = new List<FileElement>(Collection.FileElements.Count);

            foreach (var fileElement in Collection.FileElements)
            {
                if (!fileElement.IsEmpty && !fileElement.IsFiltered)
                {
                    fileElement.Save(directoryPath, option);
                    savedElements.Add(fileElement);
                }
            }

            return savedElements;

        }

        /// <summary>
        /// The method that saves all not empty and not filtered FileElement objects in this collection to the directory.
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public IEnumerable<FileElement> SaveAll(DirectoryInfo directory)
        {
            var savedElements = new List<FileElement>(Collection.FileElements.Count);

            foreach (var fileElement in Collection.FileElements)
            {
                if (!fileElement.IsEmpty && !fileElement.IsFiltered)
                {
                    fileElement.Save(directory);
                    savedElements.Add(fileElement);
                }
            }

            return savedElements;
        }

        /// <summary>
        /// The method that saves all not empty and not filtered FileElement objects in this collection to the directory.
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public IEnumerable<FileElement> SaveAll(string directoryPath)
        {
            var savedElements = new List<FileElement>(Collection.FileElements.Count);

            foreach (var fileElement in Collection.FileElements)
            {
                if (!fileElement.IsEmpty && !fileElement.IsFiltered)
                {
                    fileElement.Save(directoryPath);
                    savedElements.Add(fileElement);
                }
            }

            return savedElements;
        }

        /// <summary>
        /// The method that saves all not empty and not filtered FileElement objects in this collection with the option.
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        public IEnumerable<FileElement> SaveAll(FileSaveOption option)
        {
            var savedElements = new List<FileElement>(Collection.FileElements.Count);

            foreach (var fileElement in Collection.FileElements)
            {
                if (!fileElement.IsEmpty && !fileElement.IsFiltered)
                {
                    fileElement.Save(option);
                    savedElements.Add(fileElement);
                }
            }

            return savedElements;
        }

        /// <summary>
        /// The method that save all(not empty)  FileElement objects that
        /// have been parsed from current multipart content to the basic directory.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<FileElement> SaveAll()
        {
            // Unlike the summary above, filtered elements are skipped here as well; files go to
            // the default repository through FileElement.Save().
            var savedElements = new List<FileElement>(Collection.FileElements.Count);

            foreach (var fileElement in Collection.FileElements)
            {
                if (!fileElement.IsEmpty && !fileElement.IsFiltered)
                {
                    fileElement.Save();
                    savedElements.Add(fileElement);
                }
            }

            return savedElements;
        }
    }
}
