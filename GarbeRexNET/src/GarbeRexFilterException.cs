namespace GarbeRex.NET
{
    /// <summary>
    /// Exceptions of this type are thrown when there is a filtering-related
    /// exceptional situation within the GARTEFEN Upload DLL.
    /// </summary>
    [System.Serializable]
    public class GarbeRexFilterException : GarbeRexException
    {
        /// <summary>
        /// Constructs an exception of this type.
        /// </summary>
        public GarbeRexFilterException()
        {
            ;
        }

        /// <summary>
        /// Constructs an exception of this type.
        /// </summary>
        public GarbeRexFilterException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Constructs an exception of this type.
        /// </summary>
        public GarbeRexFilterException(string msg, System.Exception innerException) : base(msg, innerException)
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
                // Environment.NewLine gives the host's line break, which is "\r\n" on Windows,
                // between the three lines.
                string newline = System.Environment.NewLine;
                string suffix = " for Enterprise ASP.NET";
                // The body comes from BaseBodyMessage, not base.Message. base.Message already
                // holds the product and version header, so using it would repeat those two lines.
                return string.Format("PRODUCT = {1}{0}VERSION = {2}{0}{3}",
                    newline,
                    GARTEFENUtil.ProductName + suffix,
                    GARTEFENUtil.ProductVersion,
                    BaseBodyMessage);
            }
        }
    }
}
