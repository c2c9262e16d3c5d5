namespace GarbeRex.NET
{
    /// <summary>
    /// Exceptions of this type are thrown when the GARTEFEN Upload DLL 
    /// is wrongly configured.
    /// </summary>
    [System.Serializable]
    public class GarbeRexConfigurationException : GarbeRexException
    {
        /// <summary>
        /// Constructs an exception of this type.
        /// </summary>
        public GarbeRexConfigurationException()
        {
            ;
        }

        /// <summary>
        /// Constructs an exception of this type.
        /// </summary>
        public GarbeRexConfigurationException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Constructs an exception of this type.
        /// </summary>
        public GarbeRexConfigurationException(string msg, System.Exception innerException) : base(msg, innerException)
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
                // BaseBodyMessage is used instead of base.Message, because
                // GarbeRexException.Message already prepends the product and version lines and the
                // header would appear twice.
                return string.Format("PRODUCT = {1}{0}VERSION = {2}{0}{3}",
                    newline,
                    GARTEFENUtil.ProductName + suffix,
                    GARTEFENUtil.ProductVersion,
                    BaseBodyMessage);
            }
        }
    }
}
