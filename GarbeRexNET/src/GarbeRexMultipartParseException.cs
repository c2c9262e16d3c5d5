namespace GarbeRex.NET
{
    /// <summary>
    /// Exceptions of this type are thrown when there is a multipart-parsing
    /// related exceptional situation within the GARTEFEN Upload DLL.
    /// </summary>
    [System.Serializable]
    public class GarbeRexMultipartParseException : GarbeRexException
    {
        /// <summary>
        /// Constructs an exception of this type.
        /// </summary>
        public GarbeRexMultipartParseException()
        {
            // With no message, the body line carries System.Exception's default text under the
            // header.
            ;
        }

        /// <summary>
        /// Constructs an exception of this type.
        /// </summary>
        public GarbeRexMultipartParseException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Constructs an exception of this type.
        /// </summary>
        public GarbeRexMultipartParseException(string msg, System.Exception innerException) : base(msg, innerException)
        {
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
                // BaseBodyMessage supplies only the plain constructor text. base.Message would
                // return the inherited formatted message, header included, and the product and
                // version lines would then be printed twice.
                return string.Format("PRODUCT = {1}{0}VERSION = {2}{0}{3}",
                    newline,
                    GARTEFENUtil.ProductName + suffix,
                    GARTEFENUtil.ProductVersion,
                    BaseBodyMessage);
            }
        }
    }
}
