using System;
using System.Collections.Generic;
using System.Linq;

namespace GarbeRex.NET
{
    /// <summary>
    /// A multipart/form-data collection via HTTP multi-part message.
    /// This holds file or string form elements by categorizing the valid one.
    /// </summary>
    public class MultipartCollection
    {
        #region Constructors
        /// <summary>
        /// All five containers are created up front so that AddElement and the lookup methods never
        /// meet a null collection.
        /// </summary>
        internal MultipartCollection()
        {
            this.FormElements = new List<FormElement>();
            this.StringElements = new StringElementList();
            this.FileElements = new FileElementList();
            this.StringGroup = new Dictionary<string, StringElementList>();
            this.FileGroup = new Dictionary<string, FileElementList>();
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets a set of all the form elements.
        /// </summary>
        public List<FormElement> FormElements { get; private set; }

        /// <summary>
        /// Gets all the string elements.
        /// </summary>
        public StringElementList StringElements { get; private set; }

        /// <summary>
        /// Gets all the file elements.
        /// </summary>
        public FileElementList FileElements { get; private set; }

        /// <summary>
        /// Gets all the grouped string element via its field name.
        /// </summary>
        public Dictionary<string, StringElementList> StringGroup { get; private set;}

        /// <summary>
        /// Gets all the grouped file element via its field name.
        /// </summary>
        public Dictionary<string, FileElementList> FileGroup { get; private set; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Each element is added to the flat FormElements list first and then to exactly one typed
        /// list and one group. Flat order therefore matches the order in which AddElement is
        /// called.
        /// </summary>
        internal void AddElement(string key, FormElement element)
        {
            this.FormElements.Add(element);

            // IsFileElement decides the casts below. A file element that is not a FileElement, or
            // a string element that is not a StringElement, throws InvalidCastException after it
            // has already been added to FormElements.
            if (element.IsFileElement)
            {
                this.FileElements.Add((FileElement)element);

                // A repeated key appends to the existing group. For example, two files under
                // "photos" give one group of two, in arrival order.
                if (this.FileGroup.ContainsKey(key))
                {
                    this.FileGroup[key].Add((FileElement)element);
                }
                else
                {
                    // Key is set only here, when the group is created, so every list in FileGroup
                    // carries the field name it is stored under.
                    var fes = new FileElementList { Key = key };
                    fes.Add((FileElement)element);
                    this.FileGroup.Add(key, fes);
                }
            }
            else
            {
                // File and string elements are grouped separately, so the same key can appear in
                // both StringGroup and FileGroup.
                this.StringElements.Add((StringElement)element);

                if (this.StringGroup.ContainsKey(key))
                {
                    this.StringGroup[key].Add((StringElement)element);
                }
                else
                {
                    var fes = new StringElementList { Key = key };
                    fes.Add((StringElement)element);
                    this.StringGroup.Add(key, fes);
                }
            }
        }

        /// <summary>
        /// Determines whether the multipart/form-data collection contains a specific key.
        /// </summary>
        /// <returns>
        /// True if contains this key; otherwise, false.
        /// </returns>
        /// <param name="key">
        /// Key that receive from the request
        /// </param>
        public bool ContainsKey(string key)
        {
            // This is true if either group has the key. It does not tell whether the key maps to
            // strings, files or both.
            return this.StringGroup.ContainsKey(key) || this.FileGroup.ContainsKey(key);
        }

        /// <summary>
        /// Determines whether the multipart/form-data collection contains a specific key.
        /// </summary>
        /// <returns>
        /// True if contains this key; otherwise, false.
        /// </returns>
        /// <param name="key">
        /// Key that receive from the request
        /// </param>
        public bool ContainsStringKey(string key)
        {
            return this.StringGroup.ContainsKey(key);
        }

        /// <summary>
        /// Determines whether the multipart/form-data collection contains a specific key.
        /// </summary>
        /// <returns>
        /// True if contains this key; otherwise, false.
        /// </returns>
        /// <param name="key">
        /// Key that receive from the request
        /// </param>
        public bool ContainsFileKey(string key)
        {
            return this.FileGroup.ContainsKey(key);
        }

        /// <summary>
        /// Gets a string element by its index of the request declaring order.
        /// </summary>
        /// <returns>
        /// a string element
        /// </returns>
        /// <param name="index">
        /// index
        /// </param>
        public StringElement GetStringElement(int index)
        {
            // The index counts string elements only. File elements are skipped, and an index past
            // the end throws ArgumentOutOfRangeException.
            return this.StringElements[index];
        }

        /// <summary>
        /// Gets a string element by the given name used in the HTML form as HTTP request.
        /// </summary>
        /// <returns>
        /// a string element
        /// </returns>
        /// <exception cref="System.InvalidOperationException">
        /// Throws if no string element has the given key.
        /// </exception>
        /// <param name="key">
        /// key
        /// </param>
        public StringElement GetStringElement(string key)
        {
            if (this.ContainsStringKey(key))
            {
                // Only the first value of a repeated field is returned. Read StringGroup[key] to
                // get all of them.
                return this.StringGroup[key][0];
            }
            else
            {
                throw new System.InvalidOperationException(
                    "Can't obtain any string element which form name is '" + key + "'.");
            }
        }

        /// <summary>
        /// Gets a file element by its index of the request declaring order.
        /// </summary>
        /// <returns>
        /// a file element
        /// </returns>
        /// <param name="index">
        /// index
        /// </param>
        public FileElement GetFileElement(int index)
        {
            // The index counts file elements only, in arrival order across all keys.
            return this.FileElements[index];
        }

        /// <summary>
        /// Gets a file element by the given name used in the HTML form as HTTP request.
        /// </summary>
        /// <returns>
        /// a file element
        /// </returns>
        /// <exception cref="System.InvalidOperationException">
        /// Throws if no file element has the given key.
        /// </exception>
        /// <param name="key">
        /// key
        /// </param>
        public FileElement GetFileElement(string key)
        {
            if (this.ContainsFileKey(key))
            {
                // Only the first file of a repeated field is returned. Read FileGroup[key] to get
                // all of them.
                return this.FileGroup[key][0];
            }
            else
            {
                throw new System.InvalidOperationException(
                    "Can't obtain any file element which form name is '" + key + "'.");
            }
        }
        #endregion Methods
    }
}
