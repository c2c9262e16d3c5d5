namespace GarbeRex.NET
{
    /// <summary>
    /// The parsing result object of Multipart request.
    /// </summary>
    class FileUploadInfo
    {
        /// <summary>
        /// Indicates the extension process is operated or not.
        /// </summary>
        /// <value>
        /// If extension mode, returns <c>true</c>. Otherwise, returns <c>false</c>.
        /// </value>
        public bool IsExtensionMode { get; set; }
        /// <summary>
        /// Gets the extension mode process information.
        /// </summary>
        /// <value>
        /// Extension process information.
        /// </value>
        public ExtensionInfo Extension { get; internal set; }
        /// <summary>
        /// Upload processing result.
        /// </summary>
        /// <value>
        /// The result of upload processing.
        /// </value>
        public MultipartCollection Fields { get; private set; }
        /// <summary>
        /// Temporary form element for using building other element.
        /// </summary>
        /// <value>
        /// The form element.
        /// </value>
        public FormElement Current { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="FileUploadInfo"/> class.
        /// </summary>
        public FileUploadInfo()
        {
            // Fields is created once here and has a private setter, so it is never null and stays
            // the same collection for this result.
            Fields = new MultipartCollection();
        }
    }
}
