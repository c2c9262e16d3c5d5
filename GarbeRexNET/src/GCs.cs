/*
 * Holds the library's shared constants: temp file naming, extension request keys, multipart header
 * fragments, the request buffer size, hosting worker request type names, file size limits, default
 * intervals and configuration key names. Everything is internal except the two configuration keys.
 * Nothing here holds state; each value is a compile-time constant.
 */
using System;

namespace GarbeRex.NET {
    public static class GCs{
        // for common.
        internal const string TEMP_PREFIX = "GARTEFEN-";
        internal const string TEMP_EXTENSION = ".tmp";

        // for extension.
        internal const string GARTEFEN_EXTENSION_ACTION = "GARTEFEN_EXTENSION_ACTION";
        internal const string GARTEFEN_EXTENSION_ACTION_TYPE_PREPARING = "preparing";
        internal const string GARTEFEN_EXTENSION_ACTION_TYPE_ATTACHING = "attaching";
        internal const string GARTEFEN_EXTENSION_ACTION_TYPE = "type";
        internal const string GARTEFEN_EXTENSION_ACTION_KEY = "key";
        internal const string GARTEFEN_EXTENSION_ACTION_NAME = "name";
        internal const string GARTEFEN_EXTENSION_ACTION_LOCAL = "local";
        internal const string GARTEFEN_EXTENSION_ACTION_SIZE = "size";
        internal const string GARTEFEN_EXTENSION_ACTION_MODIFIED = "modified";
        internal const string GARTEFEN_EXTENSION_META_SUFFIX = ".EXTENSION";

        // for request string
        internal const int REQUEST_BUFFER_SIZE = 0x2000;
        internal const string CONTENT_DISPOSITION = "Content-Disposition: form-data;";
        internal const string CONTENT_DISPOSITION_FILENAME = "; filename=";
        internal const string CONTENT_DISPOSITION_CONTENTTYPE = "Content-Type: ";

        // for binder.
        internal const string HTTP_WORKER_REQUEST_NAME_ISAPI = "System.Web.Hosting.ISAPIWorkerRequest";
        internal const string HTTP_WORKER_REQUEST_NAME_IIS7 = "System.Web.Hosting.IIS7WorkerRequest";
        internal const string HTTP_WORKER_REQUEST_NAME_VSHOST = "Microsoft.VisualStudio.WebHost.Request";

        // for trace.
        internal const string TRACE_CATEGORY = "GARTEFEN-TRACE";

        // for file size checking.
        internal const long FAT16_MAXFILESIZE = ((long)(1u << 31)) - 1;
        internal const long FAT32_MAXFILESIZE = 0xFFFFFFFF;
        internal const long INT32_MAXFILESIZE = int.MaxValue;
        internal const long UINT32_MAXFILESIZE = uint.MaxValue;
        /// <summary>
        /// A value of -1 means no limit: the size filters leave their status at NoAction when their
        /// limit equals it.
        /// </summary>
        internal const long DEF_FILESIZE_LIMIT = -1;

        // for request timeout (default)
        internal const int DEF_UPLOAD_TIMEOUT = 60 * 60; // seconds.
        internal const int DEF_CLEANER_INTERVAL = 60 * 1000; // one minute.
        internal const int DEF_TIMEAGO_CLEANING = 24; // hours.

        #region keys to keep config from web.config.
        /// <summary>
        /// These two are public constants, so assemblies using them copy the values when built and
        /// must be rebuilt if a value changes.
        /// </summary>
        public const string GARTEFEN_ENV_KEY             = "GARBEREXNET_ENVIRONMENT_KEY";
        public const string GARTEFEN_COL_KEY             = "GARBEREXNET_COLLECTION_KEY";
        #endregion

        #region debug category
        internal const string DEBUG_CATEGORY = "GARTEFEN-DEBUG";
        #endregion
    }
}
