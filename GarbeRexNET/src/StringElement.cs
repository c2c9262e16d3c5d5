using System.Collections.Generic;
using System.Web;

namespace GarbeRex.NET
{
    /// <summary>
    /// Create StringElement object from binary stream, in light way. It reads all form header value
    /// </summary>
    public class StringElement : FormElement
    {
        /// <summary>
        /// Mime type
        /// </summary>
        public string MimeType { get; internal set; }

        /// <summary>
        /// Form value
        /// </summary>
        public string Value { get; internal set; }

        /// <summary>
        /// constructor
        /// </summary>
        internal StringElement()
            : base(null)
        {
            // Both constructors mark the element as a non-file element; a subclass holding file
            // content sets this flag itself.
            IsFileElement = false;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="env">binary stream for read</param>
        internal StringElement(DXTEnvironment env)
            : base(env)
        {
            IsFileElement = false;
        }
    }

    /// <summary>
    /// List of StringElement object
    /// </summary>
    public class StringElementList : List<StringElement>
    {
        internal StringElementList() : base() { }
        public string Key { get; set; }
        /// <summary>
        /// This hides the List indexer. Through this class, outside code can read by index, but
        /// only this assembly can assign.
        /// </summary>
        public new StringElement this[int index] { get { return base[index]; } internal set { base[index] = value; } }
    }
}
