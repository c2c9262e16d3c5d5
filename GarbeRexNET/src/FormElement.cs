using System;
using System.Collections.Generic;

namespace GarbeRex.NET
{
    /// <summary>
    /// form element
    /// </summary>
    public class FormElement
    {
        #region property

        /// <summary>
        /// Source of content.
        /// </summary>
        internal DXTEnvironment Environment { get; set; }

        /// <summary>
        /// true is a file element
        /// </summary>
	    public bool IsFileElement { get; protected set; }


        /// <summary>
        /// form name
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// form headers
        /// </summary>
        public IDictionary<String, String> FormHeaders { get; private set; }

        /// <summary>
        /// charset
        /// </summary>
        public String Charset { get; set; }
        
        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        internal FormElement() : this (null)
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="env">binary stream for read</param>
        internal FormElement(DXTEnvironment env) 
        {
            // Environment may be null when the parameterless constructor is used; code reading
            // content from it must allow for that.
            Environment = env;
            // FormHeaders is created here and only this class can replace it, so after
            // construction it is never null.
            FormHeaders = new Dictionary<String, String>();
        }
    }
}
