/*
 * An ASP.NET HTTP module that, in Init, reads the garberex.net/settings configuration section into
 * a DXTEnvironment, loads file signature data into a shared list and creates a one-shot timer for
 * cleaning old temp files. On each request it acts only on multipart requests whose query string
 * carries use=gartefen. For those it raises the script timeout, starts the cleaner on first use
 * and hands the request to MultipartProcessor. The parsed fields and the environment are then
 * either put into HttpContext.Items for page code, or, for intermediate extension steps, answered
 * directly with a plain-text response. EndRequest restores the saved script timeout, and disposal
 * stops the cleaner.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Configuration;
using System.Threading;
using System.Timers;
using System.Web;
using System.Web.Hosting;
using System.Collections.Generic;

using Timer = System.Timers.Timer;

namespace GarbeRex.NET
{
    /// <summary>
    /// Intercepts and handles the MultiPart/Form-data HTTP requests.
    /// </summary>
    /// <seealso cref="System.Web.IHttpModule" />
    public class FileUploadMonitorModule
        : IHttpModule
    {
        /// <summary>
        /// Created in InitCleaner with AutoReset off, so each elapsed pass fires once and
        /// OnCleanerTimeElapsed has to call Start again; its Enabled flag also backs
        /// IsCleanerRunning.
        /// </summary>
        Timer _timer;
        // True from StartCleaner to StopCleaner; a cleaning pass restarts the timer only then.
        bool _cleanerRunning;
        /// <summary>
        /// Age threshold in hours, copied from TimeAgoForCleaning when the cleaner starts and
        /// passed to RemoveTempResources on each pass.
        /// </summary>
        int _timeAgo;
        /// <summary>
        /// Directory the cleaner scans; it is assigned only in StartCleaner, so it stays null until
        /// the cleaner has started with EnableCleaner true.
        /// </summary>
        DirectoryInfo _dir;
    
        /// <summary>
        /// Initializes a new instance of the <see cref="FileUploadMonitorModule"/> class.
        /// </summary>
        public FileUploadMonitorModule()
        {
        }
        /// <summary>
        /// Disposes of the resources (other than memory) used by the module that implements
        /// <see cref="T:System.Web.IHttpModule"/>.
        /// </summary>
        public void Dispose()
        {
            GARTEFENUtil.LogLine(string.Format("Module[{0}] disposed.", this.GetHashCode()));
            // Passing false stops the timer but keeps the timer object; only the application's
            // Disposed handler passes true and disposes it.
            StopCleaner(false);
        }
        /// <summary>
        /// Initializes a module and prepares it to handle requests.
        /// </summary>
        /// <param name="context">An <see cref="T:System.Web.HttpApplication"/> that provides access to the methods, properties, and events common to all application objects within an ASP.NET application.</param>
        public void Init(HttpApplication context)
        {
            GARTEFENUtil.LogLine(string.Format("Module[{0}] is created in the application[{1}].", GetHashCode(), context.GetHashCode()));
            // Configuration is read once per module instance, and the resulting env is captured by
            // the request handlers below, so every request served by this instance shares it; a
            // missing or malformed setting throws during Init.
            DXTEnvironment env = LoadConfiguration(context);
            LoadSignatureData(env);
            // The timer must exist before the PostMapRequestHandler handler runs, because
            // IsCleanerRunning reads _timer.Enabled.
            InitCleaner();
    
            // PostMapRequestHandler fires after a handler has been chosen but before it executes,
            // so the body is parsed before page code asks for the fields.
            context.PostMapRequestHandler +=
                (s, e) =>
                {
                    HttpApplication application = s as HttpApplication;
                    // The comparison ignores case, so use=GARTEFEN also qualifies; when the
                    // parameter is absent, the null check short-circuits before Equals is called.
                    bool isExtension = application.Request.QueryString["use"] != null && application.Request.QueryString["use"].Equals("gartefen", StringComparison.InvariantCultureIgnoreCase);
                    // only check GARTEFEN mode with query string.
                    if (!(GARTEFENUtil.IsMultipart(application.Request.ContentType) && isExtension))
                    {
                        return;
                    }
    
                    // Marker read by the EndRequest handler to recognize requests this module
                    // handled.
                    application.Context.Items.Add("gartefen", true);
                    // Saved so EndRequest can restore it; for example, 110 is saved, UploadTimeout
                    // (say 3600) applies while the upload is parsed, and 110 is set back at the
                    // end.
                    application.Context.Items.Add("oldscripttimeout", application.Context.Server.ScriptTimeout);
                    application.Context.Server.ScriptTimeout = env.UploadTimeout;
                    // The cleaner starts lazily on the first qualifying upload because
                    // StartCleaner needs env; with EnableCleaner false, StartCleaner does nothing.
                    if (!this.IsCleanerRunning)
                    {
                        StartCleaner(env);
                    }
                    
                    HandleUploadProcess(application, env);
                }
                ;
            // EndRequest runs for every request, so the marker is checked before ScriptTimeout is
            // touched.
            context.EndRequest +=
                (s, e) =>
                {
                    HttpApplication application = s as HttpApplication;
                    IDictionary items = application.Context.Items;
                    if (items.Contains("gartefen") && (bool)items["gartefen"])
                    {
                        if (items.Contains("oldscripttimeout"))
                        {
                            // The int stored in PostMapRequestHandler; requests that returned
                            // early never added the marker and keep their timeout.
                            int oldScriptTimeout = (int)items["oldscripttimeout"];
                            application.Context.Server.ScriptTimeout = oldScriptTimeout;
                        }
                    }
                };
            // Raised when this HttpApplication instance is torn down.
            context.Disposed +=
                (s, e) =>
                {
                    GARTEFENUtil.LogLine(string.Format("The application[{0}] disposed.", s.GetHashCode()));
                    // True disposes the timer, so the cleaner cannot run again on this module
                    // instance.
                    StopCleaner(true);
                };
        }
        #region Configuration
        /// <summary>
        /// Loads the configuration.
        /// </summary>
        /// <param name="app">The application.</param>
        /// <returns>
        /// The <c>DXTEnvironment</c> object.
        /// </returns>
        /// <exception cref="GarbeRex.NET.GarbeRexConfigurationException">
        /// </exception>
        private DXTEnvironment LoadConfiguration(HttpApplication app)
        {
            // 1. environment
            DXTEnvironment env = new DXTEnvironment();
    
            // 2. configuration section
            string tempValue = null;
            long longTemp = 0;
            int intTemp = 0;
            bool booleanTemp = false;
            // Values starting with "/" or "~/" are treated as virtual paths and mapped to physical
            // ones; any other value is used as a physical path unchanged.
            Func<string, string> mapPath = HostingEnvironment.MapPath;
            // 2.1. settings section
            Hashtable automationSettings = app.Context.GetSection("garberex.net/settings") as Hashtable;
            // The section must come back as a Hashtable; a section of any other type yields null
            // here and fails the same way as a missing one.
            if (automationSettings == null)
            {
                throw new GarbeRexConfigurationException("[DEXTNET.FileUploadMonitorModule.LoadConfiguration] <garberex.net><settings .../> not found.");
            }
            // 2.2. temp path
            tempValue = automationSettings["tempPath"] as string;
            // tempPath is the only attribute with no fallback; the other settings below take
            // defaults when absent.
            if (string.IsNullOrEmpty(tempValue))
            {
                throw new GarbeRexConfigurationException("[DEXTNET.FileUploadMonitorModule.LoadConfiguration] <garberex.net><settings tempPath .../> not found.");
            }
            if (tempValue.StartsWith("/") || tempValue.StartsWith("~/"))
            {
                env.TempRepository = mapPath(tempValue);
            }
            else
            {
                env.TempRepository = tempValue;
            }
            // 2.3. default path
            tempValue = automationSettings["defaultPath"] as string;
            if (string.IsNullOrEmpty(tempValue))
            {
                // An empty or absent defaultPath makes the parameterless Save overloads write into
                // the temp repository itself.
                env.DefaultRepository = env.TempRepository;
            }
            else if (tempValue.StartsWith("/") || tempValue.StartsWith("~/"))
            {
                env.DefaultRepository = mapPath(tempValue);
            }
            else
            {
                env.DefaultRepository = tempValue;
            }
            // 2.4. upload timeout
            tempValue = automationSettings["uploadTimeout"] as string;
            // An absent attribute takes the default, but a present value that does not parse
            // throws; this null, parse, else throw pattern repeats for the numeric, boolean and
            // enum settings below.
            if (tempValue == null)
            {
                // default
                env.UploadTimeout = GCs.DEF_UPLOAD_TIMEOUT;
            }
            else if (int.TryParse(tempValue, out intTemp))
            {
                // Values under 60 are raised to 60 rather than rejected: "30" becomes 60 while
                // "600" stays 600.
                env.UploadTimeout = intTemp < 60 ? 60 : intTemp;
            }
            else 
            {
                throw new GarbeRexConfigurationException("[DEXTNET.FileUploadMonitorModule.LoadConfiguration] The uploadTimeout should be a value of Int32 great than or equal to 60.");
            }
            // 2.5. max file length
            tempValue = automationSettings["maxFileLength"] as string;
            if (tempValue == null)
            {
                // default
                env.MaxFileLength = GCs.DEF_FILESIZE_LIMIT;
            }
            else if (long.TryParse(tempValue, out longTemp))
            {
                // Every value at or below -1 collapses to -1, so "-50" becomes -1, while 0 and
                // positive values are kept as given.
                env.MaxFileLength = longTemp <= -1 ? -1 : longTemp;
            }
            else
            {
                throw new GarbeRexConfigurationException("[DEXTNET.FileUploadMonitorModule.LoadConfiguration] The maxFileLength should be a value of Int64 great than or equal to -1.");
            }
            // 2.6. max total length
            tempValue = automationSettings["maxTotalLength"] as string;
            if (tempValue == null)
            {
                // default
                env.MaxTotalLength = GCs.DEF_FILESIZE_LIMIT;
            }
            else if (long.TryParse(tempValue, out longTemp))
            {
                env.MaxTotalLength = longTemp <= -1 ? -1 : longTemp;
            }
            else
            {
                throw new GarbeRexConfigurationException("[DEXTNET.FileUploadMonitorModule.LoadConfiguration] The maxTotalLength should be a value of Int64 great than or equal to -1.");
            }
            // 2.7. white extension filter
            tempValue = automationSettings["whiteExtensions"] as string;
            if (tempValue != null)
            {
                // The whole list is trimmed and lowercased once; for example, " JPG, .png,,gif "
                // yields the tokens ".jpg", ".png" and ".gif".
                tempValue = tempValue.Trim().ToLowerInvariant();
                string[] fileExtensions = tempValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                string token = null;
                foreach (var item in fileExtensions)
                {
                    // RemoveEmptyEntries drops only zero-length pieces, so whitespace-only pieces
                    // between commas are skipped here instead.
                    if (!string.IsNullOrWhiteSpace(item))
                    {
                        token = item.Trim();
                        env.ExtensionTokens.Add(token.StartsWith(".") ? token : "." + token);
                    }
                }
            }
            // 2.8. available no ext filed value
            tempValue = automationSettings["availableNoFileExtension"] as string;
            // When the attribute is absent, files without an extension are permitted.
            if (tempValue == null)
            {
                // default
                env.PermittedEmptyExtension = true;
            }
            else if (bool.TryParse(tempValue, out booleanTemp))
            {
                env.PermittedEmptyExtension = booleanTemp;
            }
            else
            {
                throw new GarbeRexConfigurationException("[DEXTNET.FileUploadMonitorModule.LoadConfiguration] The availableNoFileExtension should be \"true\" or \"false\".");
            }
            // 2.9. filter action
            tempValue = automationSettings["filterAction"] as string;
            FilterAction filterAction;
            if (tempValue == null)
            {
                // default
                env.FilterAction = FilterAction.Error;
            }
            else if (Enum.TryParse<FilterAction>(tempValue, true, out filterAction))
            {
                env.FilterAction = filterAction;
            }
            else
            {
                throw new GarbeRexConfigurationException("[DEXTNET.FileUploadMonitorModule.LoadConfiguration] The filterAction should be one of \"error, flushing\".");
            }
            // 2.10. input character encoding
            tempValue = automationSettings["encoding"] as string;
            if (tempValue == null)
            {
                // default
                env.CharEncoding = Encoding.UTF8;
            }
            else
            {
                try
                {
                    // A purely numeric value is taken as a code page and anything else as an
                    // encoding name, so "65001" and "utf-8" both give UTF-8; an ArgumentException
                    // for an unknown one becomes a configuration error.
                    env.CharEncoding = int.TryParse(tempValue, out intTemp) ? Encoding.GetEncoding(intTemp) : Encoding.GetEncoding(tempValue);
                }
                catch (ArgumentException)
                {
                    throw new GarbeRexConfigurationException(string.Format("[DEXTNET.FileUploadMonitorModule.LoadConfiguration] The encoding value({0}) is not a valid code page or name.", tempValue));
                }
            }
            // 2.11. compact mode
            tempValue = automationSettings["compact"] as string;
            if (tempValue == null)
            {
                // default
                env.IsCompact = false;
            }
            else if (bool.TryParse(tempValue, out booleanTemp))
            {
                env.IsCompact = booleanTemp;
            }
            else
            {
                throw new GarbeRexConfigurationException("[DEXTNET.FileUploadMonitorModule.LoadConfiguration] The compact should be \"true\" or \"false\".");
            }
            // 2.12. cleaner interval time
            tempValue = automationSettings["cleanerIntervalTime"] as string;
            // The interval is in milliseconds, as System.Timers.Timer expects; values under 60000
            // are raised to 60000, so passes are at least a minute apart.
            if (tempValue == null)
            {
                // default
                env.CleanerIntervalTime = GCs.DEF_CLEANER_INTERVAL;
            }
            else if (int.TryParse(tempValue, out intTemp))
            {
                // over one minute.
                env.CleanerIntervalTime = intTemp < 60000 ? 60000 : intTemp;
            }
            else
            {
                throw new GarbeRexConfigurationException("[DEXTNET.FileUploadMonitorModule.LoadConfiguration] The cleanerIntervalTime should be a value of Int32 great than or equal to 60000.");
            }
            // 2.13. cleaning time ago for temp file
            tempValue = automationSettings["timeAgoForCleaning"] as string;
            // The value is in hours, because RemoveTempResources subtracts it with AddHours;
            // anything below 1 becomes 1.
            if (tempValue == null)
            {
                // default
                env.TimeAgoForCleaning = GCs.DEF_TIMEAGO_CLEANING;
            }
            else if (int.TryParse(tempValue, out intTemp))
            {
                // over one hour.
                env.TimeAgoForCleaning = intTemp < 1 ? 1 : intTemp;
            }
            else
            {
                throw new GarbeRexConfigurationException("[DEXTNET.FileUploadMonitorModule.LoadConfiguration] The timeAgoForCleaning should be a value of Int32 great than or equal to 1.");
            }
            // 2.14. enable cleaner
            tempValue = automationSettings["enableCleaner"] as string;
            // The cleaner stays off unless the attribute is "true"; otherwise StartCleaner never
            // arms the timer.
            if (tempValue == null)
            {
                // default
                env.EnableCleaner = false;
            }
            else if (bool.TryParse(tempValue, out booleanTemp))
            {
                env.EnableCleaner = booleanTemp;
            }
            else
            {
                throw new GarbeRexConfigurationException("[DEXTNET.FileUploadMonitorModule.LoadConfiguration] The enableCleaner should be \"true\" or \"false\".");
            }
            // 2.15. signature data file path
            tempValue = automationSettings["signatureDataFilePath"] as string;
            // Without a path, LoadSignatureData falls back to the embedded resource.
            if (!string.IsNullOrEmpty(tempValue))
            {
                if (tempValue.StartsWith("/") || tempValue.StartsWith("~/"))
                {
                    env.SignatureDataFilePath = mapPath(tempValue);
                }
                else
                {
                    env.SignatureDataFilePath = tempValue;
                }
            }
            // 2.16. method of file signature checking
            tempValue = automationSettings["methodFileSignatureChecking"] as string;
            FileSignatureMethod signatureMethod;
            if (tempValue == null)
            {
                // default
                env.MethodFileSignatureChecking = FileSignatureMethod.NoChecking;
            }
            else if (Enum.TryParse<FileSignatureMethod>(tempValue, true, out signatureMethod))
            {
                env.MethodFileSignatureChecking = signatureMethod;
            }
            else
            {
                throw new GarbeRexConfigurationException("[DEXTNET.FileUploadMonitorModule.LoadConfiguration] The methodFileSignatureChecking should be one of \"noChecking, absenceNotAllow, absenceOrSame\".");
            }
            return env;
        }    

        /// <summary>
        /// Loads the file signature data from the configured file or from the embedded resource.
        /// </summary>
        /// <param name="env">The environment.</param>
        private void LoadSignatureData(DXTEnvironment env)
        {
            FileSignatureLoader loader = new FileSignatureLoader();
            FileSignatureData signatureData = null;
            // A whitespace-only path stored by LoadConfiguration is treated here as no path.
            if (string.IsNullOrWhiteSpace(env.SignatureDataFilePath))
            {
                signatureData = loader.LoadFromResource();
            }
            else
            {
                // An explicit path, already mapped from a virtual path in LoadConfiguration, takes
                // precedence over the resource.
                signatureData = loader.LoadFromFile(env.SignatureDataFilePath);
            }
            // Assigned through the type-level Instance property, so all module instances share one
            // list and each Init replaces it.
            GlobalFileSignatureGroupList.Instance = new FileSignatureGroupList(signatureData);
        }

        /// <summary>
        /// Handles the upload process.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <param name="environment">The environment.</param>
        /// <exception cref="GarbeRex.NET.GarbeRexException">
        /// </exception>
        /// <exception cref="GarbeRex.NET.GarbeRexException"></exception>
        protected virtual void HandleUploadProcess(
                                                    HttpApplication application,
                                                    DXTEnvironment environment)
        {
            try
            {
                // The processor gets the request context and the shared environment and does the
                // body parsing; this module only routes its result.
                MultipartProcessor mp = new MultipartProcessor(application.Context, environment);
                FileUploadInfo parseResult = mp.ParseRequest();
                // Is extension mode
                if (parseResult.IsExtensionMode)
                {
                    // In extension mode an upload spans several requests: Preparing and Attaching
                    // persist state to a meta file and answer the client directly, and only Done
                    // exposes the fields to page code.
                    ExtensionActionType action = parseResult.Extension.Action;
                    // Any other action value matches no case, so nothing is written and nothing is
                    // added to Items.
                    switch (action)
                    {
                        case ExtensionActionType.Preparing:
                        case ExtensionActionType.Attaching:
                            // save metadata and request for continuing upload
                            ExtensionInfo.SerializeToMetaFile(parseResult.Extension);
                            // make response.
                            application.Response.ContentType = "text/plain";
                            // The response is encoded with the configured input encoding.
                            application.Response.ContentEncoding = environment.CharEncoding;
                            application.Response.Write(parseResult.Extension.ToResponseStringForExtension());
                                        
                            GARTEFENUtil.LogLine("extension response: " + parseResult.Extension.ToResponseStringForExtension());
                            // completes processing of the current request
                            application.CompleteRequest();
                            break;
                        case ExtensionActionType.Done:
                            // The meta file is no longer needed once the upload is done, so its
                            // deletion is attempted before the fields are published.
                            GARTEFENUtil.TryToDeleteFile(parseResult.Extension.MetaFilePath, 5);
                            // handling upload
                            // using common key.
                            application.Context.Items.Add(GCs.GARTEFEN_ENV_KEY, environment);
                            // Page code reads the environment and the field collection under these
                            // shared keys, both here and in the non-extension branch.
                            application.Context.Items.Add(GCs.GARTEFEN_COL_KEY, parseResult.Fields);
                            break;
                    }
                }
                else
                {
                    // An ordinary single-request multipart upload is published directly.
                    application.Context.Items.Add(GCs.GARTEFEN_ENV_KEY, environment);
                    application.Context.Items.Add(GCs.GARTEFEN_COL_KEY, parseResult.Fields);
                }
            }
            catch (GarbeRexException)
            {
                // Library exceptions pass through unchanged; any other exception is wrapped with
                // the method tag, so callers see a single exception type.
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexException("[DEXTNET.FileUploadMonitorModule.HandleUploadProcess]", ex);
            }
        }
        #endregion

        #region Temp File Cleaner
        /// <summary>
        /// Gets a value indicating whether this instance is cleaner running.
        /// </summary>
        private bool IsCleanerRunning
        {
            // A timer with AutoReset off clears Enabled when it fires, so this reports false while
            // a cleaning pass is running.
            get { return _timer.Enabled; }
        }
        /// <summary>
        /// Initializes the cleaner.
        /// </summary>
        private void InitCleaner()
        {
            _timer = new Timer();
            // One-shot mode: each pass is rescheduled explicitly after it ends, so passes never
            // overlap.
            _timer.AutoReset = false;
            _timer.Enabled = false;
            // Elapsed is raised on a thread-pool thread, not on a request thread.
            _timer.Elapsed += (s, e) => OnCleanerTimeElapsed(s, e);
            GARTEFENUtil.LogLine(string.Format("Temp file cleaner[{0}] is created.", this.GetHashCode()));
        }
        /// <summary>
        /// Starts the cleaner.
        /// </summary>
        /// <param name="env">The env.</param>
        private void StartCleaner(DXTEnvironment env)
        {
            // Prevents a second start from resetting Interval and the scan settings while the
            // timer is armed.
            if (_timer.Enabled)
            {
                GARTEFENUtil.LogLine(string.Format("Temp file cleaner[{0}] is already begun.", this.GetHashCode()));
                return;
            }
            // With the cleaner disabled, nothing is assigned and _cleanerRunning stays false.
            if (env.EnableCleaner)
            {
                _timer.Interval = env.CleanerIntervalTime;
                _timeAgo = env.TimeAgoForCleaning;
                _dir = new DirectoryInfo(env.TempRepository);
                // Set before Start, so the first pass sees true and reschedules itself.
                _cleanerRunning = true;
                _timer.Start();
                GARTEFENUtil.LogLine(string.Format("Temp file cleaner[{0}] is starting.", this.GetHashCode()));
            }
        }
        /// <summary>
        /// Stops the cleaner.
        /// </summary>
        /// <param name="termination">if set to <c>true</c> [termination].</param>
        private void StopCleaner(bool termination)
        {
            // Cleared first, so a pass already in progress does not restart the timer after this
            // stop.
            _cleanerRunning = false;
            if (_timer.Enabled)
            {
                _timer.Stop();
                GARTEFENUtil.LogLine(string.Format("Temp file cleaner[{0}] stopped.", this.GetHashCode()));
            }
            else
            {
                GARTEFENUtil.LogLine(string.Format("Temp file cleaner[{0}] is already stopped.", this.GetHashCode()));
            }
            if (termination)
            {
                // A disposed timer cannot be started again.
                _timer.Dispose();
            }
        }
        /// <summary>
        /// Called when [cleaner time elapsed].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void OnCleanerTimeElapsed(Object sender, ElapsedEventArgs e)
        {
            try 
            {
                // Any exception from the sweep is swallowed, so one failed pass does not end later
                // ones.
                RemoveTempResources(_dir, _timeAgo);
            }
            catch
            {
                // ignore cleaning failures
            }
            // The timer is re-armed only between StartCleaner and StopCleaner.
            if (_cleanerRunning)
            {
                _timer.Start();
            }
            // SignalTime is when the Elapsed event was raised, not when the sweep finished.
            GARTEFENUtil.LogLine(string.Format("Temp file cleaner[{0}]: {1} worked.", this.GetHashCode(), e.SignalTime.ToLongTimeString()));
        }
        /// <summary>
        /// Removes the temp resources.
        /// </summary>
        /// <param name="temp">The temporary.</param>
        /// <param name="ago">The ago.</param>
        /// <exception cref="GarbeRex.NET.GarbeRexException"></exception>
        protected virtual void RemoveTempResources(DirectoryInfo temp, int ago)
        {
            // A missing directory is logged and skipped rather than thrown, so the timer keeps
            // rescheduling until the directory exists.
            if (!temp.Exists)
	        {
                GARTEFENUtil.LogLine("Temp directory path[" + temp.FullName + "] does not exist.");
                return;
	        }
            // This check comes after the existence check, so a missing directory returns early
            // even when ago is invalid.
            if (ago < 1)
            {
                throw new GarbeRexException("[DEXTNET.FileUploadMonitorModule.RemoveTempResources] The ago parameter should be a value of Int32 great than or equal to 1.");
            }
            
            // get standard time
            DateTime agoTime = DateTime.UtcNow.AddHours(-ago);

            // delete extension meta data temp file
            var tempFiles = _dir.EnumerateFileSystemInfos("GARTEFEN-*.tmp.EXTENSION", SearchOption.AllDirectories);
            // The cutoff is the current UTC time minus ago hours; with ago 24 at 10:00 UTC, an
            // entry last written at 09:59 UTC the previous day is deleted and one from 10:01 is
            // kept.
            foreach (var fi in tempFiles)
            {
                // search for UTC time
                if (fi.LastWriteTimeUtc <= agoTime)
                {
                    try
                    {
                        // Each deletion failure, such as a file still held open, is ignored so the
                        // rest of the sweep continues.
                        fi.Delete();
                    }
                    catch // partial protection
                    {
                    }
                }
            }

            // delete basic temp file 
            tempFiles = _dir.EnumerateFileSystemInfos("GARTEFEN-*.tmp", SearchOption.AllDirectories);
            // Second pass: base temp files, deleted under the same cutoff and with the same
            // per-file failure handling as the meta files above.
            foreach (var fi in tempFiles)
            {
                // search for UTC time
                if (fi.LastWriteTimeUtc <= agoTime)
                {
                    try
                    {
                        fi.Delete();
                    }
                    catch // partial protection
                    {
                    }
                }
            }
        }

        #endregion
        
    }
}
