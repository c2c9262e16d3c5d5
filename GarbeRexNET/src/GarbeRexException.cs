namespace GarbeRex.NET
{
    /// <summary>
    /// Exceptions of this type are thrown when there is an exceptional
    /// situation during the operation of the GARTEFEN Upload DLL itself.
    /// </summary>
    [System.Serializable]
    public class GarbeRexException : System.Exception
    {
        /// <summary>
        /// Constructs an exception of this type.
        /// </summary>
        public GarbeRexException()
        {
            // With no message, System.Exception supplies its own default text, which still appears
            // beneath the product and version lines.
            ;
        }

        /// <summary>
        /// Constructs an exception of this type.
        /// </summary>
        public GarbeRexException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Constructs an exception of this type.
        /// </summary>
        public GarbeRexException(string msg, System.Exception innerException) : base(msg, innerException)
        {
        }

        /// <summary>
        /// Constructs an exception of this type.
        /// </summary>
        public GarbeRexException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Gets the plain message provided by the constructors.
        /// </summary>
        protected virtual string BaseBodyMessage
        {
            // Returns System.Exception.Message, the plain constructor text without any header.
            // Derived classes read this rather than base.Message, which here already carries the
            // header.
            get
            {
                return base.Message;
            }
        }

        /// <summary>
        /// Gets the complete message about this exception as a string, based
        /// on the product name, version and base message.
        /// </summary>
        public override string Message
        {
            get
            {
                string newline = System.Environment.NewLine;
                string suffix = " for Enterprise ASP.NET";
                // {0} is the line break, so the result is three lines: "PRODUCT = " with the name
                // and suffix, "VERSION = " with the version, then the plain message.
                return string.Format("PRODUCT = {1}{0}VERSION = {2}{0}{3}",
                    newline,
                    GARTEFENUtil.ProductName + suffix,
                    GARTEFENUtil.ProductVersion,
                    base.Message);
            }
        }
    }
}
