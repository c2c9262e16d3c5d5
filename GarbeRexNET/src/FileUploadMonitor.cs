/*
 * Publishes the progress of one upload into application-wide state keyed by the ProgressID query
 * value, and renders a self-refreshing HTML page from that state. The constructor decides from the
 * query string whether monitoring is active and builds the key names. The internal setters then
 * write figures for an upload stage and a save stage, and the getters read them back from shared
 * state, so a page served to another request with the same ProgressID sees them.
 * InitializeProgressInfo seeds the entries and DestroyProgressInfo clears them. ShowMonitor reads
 * the current values on each reload, shows the save view once Step1Percent reaches 100, and closes
 * the window once the close flag is set.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;

namespace GarbeRex.NET
{
    /// <summary>
    /// The fixed Guid and AutoDual interface are what COM clients bind to; changing either or the
    /// member order alters the exposed interface.
    /// </summary>
    [Guid("04CD2501-FF9F-43f3-A9C2-F15D44366487"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class FileUploadMonitor : Base
    {
        /// <summary>
        /// Holds the application-state key names for one upload, built once in the constructor.
        /// </summary>
        protected struct ProgressInfoName
        {
            /// <summary>
            /// There is one key per published figure. Each is null until the constructor builds it,
            /// which happens only when monitoring is on, and every accessor checks _isUseMonitor
            /// before using one.
            /// </summary>
            public String Step1Percent, Step1TotalSize, Step1CurSize;
            public String Step1TimeLeft, Step1TimeElapsed, Step1TransferRate;
            public String Step2Percent, Step2TotalSize, Step2CurSize;
            public String Step2SrcFilename, Step2DestFilename;
            public String StepClose;
        }

        /// <summary>
        /// This instance's keys; their fields stay null when monitoring is off.
        /// </summary>
        private ProgressInfoName _progInfoName = new ProgressInfoName();
        /// <summary>
        /// This is "0" when monitoring is off, otherwise the raw query value, which is appended to
        /// every key and echoed, URL-encoded, into the refresh link.
        /// </summary>
        private String _progressID;
        /// <summary>
        /// Set only in the constructor and never changed, so it gates every read, write and page
        /// render for the life of the instance.
        /// </summary>
        private Boolean _isUseMonitor;
        private int _step1Percent, _step1TotalSize, _step1CurSize;
        private int _step1TimeLeft, _step1TimeElapsed, _step1TransferRate;
        private int _step2Percent, _step2TotalSize, _step2CurSize;
        private String _step2SrcFilename, _step2DestFilename;
        private bool _stepClose;

        /// <summary>
        /// Reads ProgressID from the query string up to three times; a value such as "abc" enables
        /// monitoring and yields keys that end in "abc".
        /// </summary>
        public FileUploadMonitor()
        {
            // An absent, empty or "0" ProgressID turns monitoring off, so every setter below
            // becomes a no-op and every getter returns 0, "" or false.
            if ((_Request.QueryString["ProgressID"] == null) ||
                (_Request.QueryString["ProgressID"] == "") ||
                (_Request.QueryString["ProgressID"] == "0"))
            {
                _isUseMonitor = false;
                // The keys are left unbuilt in this branch, which is harmless because nothing
                // reads them while _isUseMonitor is false.
                _progressID = "0";
            }
            else
            {
                _isUseMonitor = true;
                // Any non-empty value other than "0" is accepted as is; it is only concatenated
                // into keys and encoded on output.
                _progressID = _Request.QueryString["ProgressID"];

                // Each key ends with the request's ProgressID, so concurrent uploads with
                // different IDs keep separate entries in application state; two requests sharing
                // an ID read and write the same entries.
                _progInfoName.Step1Percent = "GarbeRex_Step1Percent" + _progressID;
                _progInfoName.Step1TotalSize = "GarbeRex_Step1TotalSize" + _progressID;
                _progInfoName.Step1CurSize = "GarbeRex_Step1CurSize" + _progressID;

                _progInfoName.Step1TimeLeft = "GarbeRex_Step1TimeLeft" + _progressID;
                _progInfoName.Step1TimeElapsed = "GarbeRex_Step1TimeElapsed" + _progressID;
                _progInfoName.Step1TransferRate = "GarbeRex_Step1TransferRate" + _progressID;

                _progInfoName.Step2Percent = "GarbeRex_Step2Percent" + _progressID;
                _progInfoName.Step2TotalSize = "GarbeRex_Step2TotalSize" + _progressID;
                _progInfoName.Step2CurSize = "GarbeRex_Step2CurSize" + _progressID;
                _progInfoName.Step2SrcFilename = "GarbeRex_Step2SrcFilename" + _progressID;
                _progInfoName.Step2DestFilename = "GarbeRex_Step2DestFilename" + _progressID;

                // This key matches the one built in Progress, so both classes read and write the
                // same close flag for a given ProgressID.
                _progInfoName.StepClose = "GarbeRex_StepClose" + _progressID;
            }
        }

        /// <summary>
        /// Exposes the constructor's decision to other code in the assembly; it cannot change after
        /// construction.
        /// </summary>
        internal bool IsUseMonitor
        {
            get { return _isUseMonitor; }
        }
        /// <summary>
        /// Percent of the first stage; ShowMonitor shows the upload view while it is below 100 and
        /// the save view from 100 upward.
        /// </summary>
        internal int Step1Percent
        {
            get
            {
                // The value is read back from shared application state rather than the private
                // field, so another request with the same ProgressID sees it; the cast assumes the
                // stored object is a boxed int, as the setter writes.
                if (_isUseMonitor && (_Application[_progInfoName.Step1Percent] != null))
                    return (int)_Application[_progInfoName.Step1Percent];
                // Returning 0 covers both a missing entry and disabled monitoring, which is how a
                // fresh or destroyed upload reads.
                return 0;
            }
            set
            {
                // The private field is written too, but getters never read it; application state
                // is the value other requests see.
                if (_isUseMonitor)
                {
                    _step1Percent = value;
                    _Application[_progInfoName.Step1Percent] = value;
                }
            }
        }
        /// <summary>
        /// Byte count for the first stage; ShowMonitor picks B, K or M from it and leaves the size
        /// text blank when it is 0 or less.
        /// </summary>
        internal int Step1TotalSize
        {
            get
            {
                if (_isUseMonitor && (_Application[_progInfoName.Step1TotalSize] != null))
                    return (int)_Application[_progInfoName.Step1TotalSize];
                return 0;
            }
            set
            {
                if (_isUseMonitor)
                {
                    _step1TotalSize = value;
                    _Application[_progInfoName.Step1TotalSize] = value;
                }
            }
        }
        /// <summary>
        /// ShowMonitor scales this with the unit chosen from Step1TotalSize, so both sizes print in
        /// the same unit even when this one alone is below the threshold.
        /// </summary>
        internal int Step1CurSize
        {
            get
            {
                if (_isUseMonitor && (_Application[_progInfoName.Step1CurSize] != null))
                    return (int)_Application[_progInfoName.Step1CurSize];
                return 0;
            }
            set
            {
                if (_isUseMonitor)
                {
                    _step1CurSize = value;
                    _Application[_progInfoName.Step1CurSize] = value;
                }
            }
        }
        /// <summary>
        /// Seconds remaining, which ShowMonitor turns into zero-padded hours, minutes and seconds.
        /// </summary>
        internal int Step1TimeLeft
        {
            get
            {
                if (_isUseMonitor && (_Application[_progInfoName.Step1TimeLeft] != null))
                    return (int)_Application[_progInfoName.Step1TimeLeft];
                return 0;
            }
            set
            {
                if (_isUseMonitor)
                {
                    _step1TimeLeft = value;
                    _Application[_progInfoName.Step1TimeLeft] = value;
                }
            }
        }
        /// <summary>
        /// ShowMonitor uses this only as a gate: while it is 0 or less, the time-left text is
        /// replaced by a blank.
        /// </summary>
        internal int Step1TimeElapsed
        {
            get
            {
                if (_isUseMonitor && (_Application[_progInfoName.Step1TimeElapsed] != null))
                    return (int)_Application[_progInfoName.Step1TimeElapsed];
                return 0;
            }
            set
            {
                if (_isUseMonitor)
                {
                    _step1TimeElapsed = value;
                    _Application[_progInfoName.Step1TimeElapsed] = value;
                }
            }
        }
        /// <summary>
        /// Bytes per second; shown with one decimal as KB/sec above 1,024 or MB/sec above
        /// 1,048,576, and as an empty string when 0 or less.
        /// </summary>
        internal int Step1TransferRate
        {
            get
            {
                if (_isUseMonitor && (_Application[_progInfoName.Step1TransferRate] != null))
                    return (int)_Application[_progInfoName.Step1TransferRate];
                return 0;
            }
            set
            {
                if (_isUseMonitor)
                {
                    _step1TransferRate = value;
                    _Application[_progInfoName.Step1TransferRate] = value;
                }
            }
        }
        /// <summary>
        /// Drives the save-stage bar, and a value of 0 also selects the generic wait message
        /// instead of file names.
        /// </summary>
        internal int Step2Percent
        {
            get
            {
                if (_isUseMonitor && (_Application[_progInfoName.Step2Percent] != null))
                    return (int)_Application[_progInfoName.Step2Percent];
                return 0;
            }
            set
            {
                if (_isUseMonitor)
                {
                    _step2Percent = value;
                    _Application[_progInfoName.Step2Percent] = value;
                }
            }
        }
        /// <summary>
        /// Byte count for the save stage, scaled and formatted the same way as Step1TotalSize.
        /// </summary>
        internal int Step2TotalSize
        {
            get
            {
                if (_isUseMonitor && (_Application[_progInfoName.Step2TotalSize] != null))
                    return (int)_Application[_progInfoName.Step2TotalSize];
                return 0;
            }
            set
            {
                if (_isUseMonitor)
                {
                    _step2TotalSize = value;
                    _Application[_progInfoName.Step2TotalSize] = value;
                }
            }
        }
        /// <summary>
        /// Printed in the unit chosen from Step2TotalSize, beside it in the save view.
        /// </summary>
        internal int Step2CurSize
        {
            get
            {
                if (_isUseMonitor && (_Application[_progInfoName.Step2CurSize] != null))
                    return (int)_Application[_progInfoName.Step2CurSize];
                return 0;
            }
            set
            {
                if (_isUseMonitor)
                {
                    _step2CurSize = value;
                    _Application[_progInfoName.Step2CurSize] = value;
                }
            }
        }
        /// <summary>
        /// Returns "" rather than null when monitoring is off or nothing was stored, so callers can
        /// compare and encode without a null check.
        /// </summary>
        internal string Step2SrcFilename
        {
            get
            {
                if (_isUseMonitor && (_Application[_progInfoName.Step2SrcFilename] != null))
                    return _Application[_progInfoName.Step2SrcFilename].ToString();
                return "";
            }
            set
            {
                if (_isUseMonitor)
                {
                    // A null value is stored as null, which the getter then reports as "".
                    _step2SrcFilename = value;
                    _Application[_progInfoName.Step2SrcFilename] = value;
                }
            }
        }
        /// <summary>
        /// The exact value "Database" switches ShowMonitor's wording from "as" to "to"; any other
        /// value is treated as a file name.
        /// </summary>
        internal string Step2DestFilename
        {
            get
            {
                if (_isUseMonitor && (_Application[_progInfoName.Step2DestFilename] != null))
                    return _Application[_progInfoName.Step2DestFilename].ToString();
                return "";
            }
            set
            {
                if (_isUseMonitor)
                {
                    _step2DestFilename = value;
                    _Application[_progInfoName.Step2DestFilename] = value;
                }
            }
        }
        /// <summary>
        /// Read by ShowMonitor on every refresh; writing true makes the next rendered page close
        /// its window.
        /// </summary>
        internal bool IsUploadClosed
        {
            get
            {
                // False when monitoring is off, the entry is missing or it holds false; only a
                // stored true reports the upload as closed.
                return (_isUseMonitor && (_Application[_progInfoName.StepClose] != null) && (bool)_Application[_progInfoName.StepClose]);
            }
            set
            {
                if (_isUseMonitor)
                {
                    _stepClose = value;
                    _Application[_progInfoName.StepClose] = value;
                }
            }
        }

        /// <summary>
        /// Seeds every entry with 0, "" or false so the monitor page shows an empty first stage
        /// before any figures arrive.
        /// </summary>
        internal void InitializeProgressInfo()
        {
            // Does nothing when monitoring is off, so callers need not check IsUseMonitor first.
            if (!_isUseMonitor) return;

            // Step1Percent starts at 0, below 100, so ShowMonitor renders the upload stage first.
            _Application[_progInfoName.Step1Percent] = 0;
            _Application[_progInfoName.Step1TotalSize] = 0;
            _Application[_progInfoName.Step1CurSize] = 0;

            _Application[_progInfoName.Step1TimeLeft] = 0;
            _Application[_progInfoName.Step1TimeElapsed] = 0;
            _Application[_progInfoName.Step1TransferRate] = 0;

            _Application[_progInfoName.Step2Percent] = 0;
            _Application[_progInfoName.Step2TotalSize] = 0;
            _Application[_progInfoName.Step2CurSize] = 0;
            _Application[_progInfoName.Step2SrcFilename] = "";
            _Application[_progInfoName.Step2DestFilename] = "";

            // Written as false explicitly so that a true flag left under the same ProgressID from
            // an earlier upload does not close the new monitor straight away.
            _Application[_progInfoName.StepClose] = false;
        }
        /// <summary>
        /// Setting an entry to null makes the getters fall back to 0, "" or false, so a monitor
        /// page still refreshing after cleanup reads defaults.
        /// </summary>
        internal void DestroyProgressInfo()
        {
            if (!_isUseMonitor) return;

            // Each getter's null check makes a null entry read exactly as if it had never been
            // written.
            _Application[_progInfoName.Step1Percent] = null;
            _Application[_progInfoName.Step1TotalSize] = null;
            _Application[_progInfoName.Step1CurSize] = null;

            _Application[_progInfoName.Step1TimeLeft] = null;
            _Application[_progInfoName.Step1TimeElapsed] = null;
            _Application[_progInfoName.Step1TransferRate] = null;

            _Application[_progInfoName.Step2Percent] = null;
            _Application[_progInfoName.Step2TotalSize] = null;
            _Application[_progInfoName.Step2CurSize] = null;
            _Application[_progInfoName.Step2SrcFilename] = null;
            _Application[_progInfoName.Step2DestFilename] = null;

            // Clearing the close flag makes IsUploadClosed false again, so a page still refreshing
            // after this keeps reloading rather than closing.
            _Application[_progInfoName.StepClose] = null;
        }
        /// <summary>
        /// Writes one snapshot page that reloads itself every second with the same ProgressID; the
        /// page shows the first stage until Step1Percent reaches 100, then the second.
        /// </summary>
        public void ShowMonitor()
        {
            // No page is written when monitoring is off, leaving the response untouched.
            if (!_isUseMonitor)
                return;

            // A missing User-Agent becomes empty, so the MSIE test below falls through to the
            // two-cell bar instead of failing on null.
            String uAgent = _Request.UserAgent ?? String.Empty;

            // A negative Expires keeps the browser from showing a cached snapshot on each refresh.
            _Response.Expires = -1;
            // With buffering on, the whole snapshot is held until the Flush at the end and reaches
            // the browser together.
            _Response.Buffer = true;

            // Any exception while rendering is caught here and ends the response instead of
            // propagating to the caller.
            try
            {
                _Response.Write("<html>\r\n");
                _Response.Write("<head>\r\n");
                _Response.Write("<title>Uploading Files...</title>\r\n");
                // The script path is HTML-attribute-encoded and the ID URL-encoded, since both
                // come from the request and go inside the meta tag.
                _Response.Write("<meta HTTP-EQUIV='Refresh' CONTENT='1; URL=" + HttpUtility.HtmlAttributeEncode(_Request.ServerVariables["SCRIPT_NAME"]) + "?ProgressID=" + HttpUtility.UrlEncode(_progressID) + "'>\r\n");
                // The progress class gives each bar cell 2% width, which matches the 50 cells the
                // MSIE loop writes.
                _Response.Write("<style type='text/css'>\r\n");
                _Response.Write("td {font-size: 9pt}\r\n");
                _Response.Write("td.progress {font-size:1pt; width:2%; height:8px}\r\n");
                _Response.Write("</style>\r\n");
                _Response.Write("</head>\r\n");
                // Once the close flag is set, the loaded page closes its top window, which ends
                // the refresh loop.
                if (IsUploadClosed)
                    _Response.Write("<body onload='javascript: top.window.close();'>\r\n");
                else
                    _Response.Write("<body bgcolor=#d4d0c8 topmargin=0>\r\n");

                //*******************************************
                // Progress for the 1st Steps
                //*******************************************
                if (Step1Percent < 100)
                {
                    // Every use of Step1Percent below reads application state again rather than a
                    // local copy.
                    _Response.Write("<table border=0 style='FONT-SIZE: 9pt' width=365 cellpadding=2 cellspacing=0 bgcolor=#d4d0c8>\r\n");
                    _Response.Write("<tr>\r\n");
                    // IsEvalVersion comes from the base class and here only changes the heading
                    // text.
                    if (IsEvalVersion)
                        _Response.Write("    <td colspan=2 height=30 valign=bottom> Uploading files... &nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;[GarbeRex.NET Pro v3.5 evaluation ver.]</td>\r\n");
                    else
                        _Response.Write("    <td colspan=2 height=30 valign=bottom> Uploading files... </td>\r\n");
                    _Response.Write("</tr>\r\n");
                    _Response.Write("<tr>\r\n");
                    _Response.Write("    <td colspan=2 width=360>\r\n");
                    _Response.Write("    <table border=1 cellPadding=0 cellSpacing=0 width=355 height=8 style='BORDER-BOTTOM: 0px inset; BORDER-LEFT: 0px inset; BORDER-RIGHT: 0px inset; BORDER-TOP: 0px inset'>\r\n");
                    _Response.Write("    <tr><td>\r\n");
                    _Response.Write("        <table border=0 cellPadding=0 cellSpacing=2 width=355 height=8>\r\n");
                    _Response.Write("        <tr>\r\n");
                    // For user agents containing "MSIE" the bar is 50 cells of 2% each: cell i is
                    // filled when i < percent, so 37% fills cells 0..36 in steps of 2, giving 19
                    // cells. Other browsers get two cells sized percent and 100 - percent.
                    if (uAgent.IndexOf("MSIE") >= 0) // Interenet Explorer
                    {
                        // i runs 0, 2, …, 98, producing exactly 50 cells; 0 percent leaves all of
                        // them empty, and 99 already fills all 50 because the last cell, 98, is
                        // below it.
                        for (int i = 0; i <= 98; i += 2)
                        {
                            if (i < Step1Percent)
                                _Response.Write("    <td bgcolor='darkblue' class='progress'>&nbsp;</td>\r\n");
                            else
                                _Response.Write("    <td class='progress'>&nbsp;</td>\r\n");
                        }
                    }
                    else
                    {
                        // The non-MSIE bar uses two cells: at 37 percent the filled cell is 37%
                        // wide and the empty one 63%.
                        _Response.Write("            <td bgcolor='darkblue' width='" + Step1Percent + "%' height='8'><img width='1' height='8'></td>\r\n");
                        _Response.Write("            <td width='" + Convert.ToString(100 - Step1Percent) + "%'></td>\r\n");
                    }
                    _Response.Write("        </tr>\r\n");
                    _Response.Write("        </table>\r\n");
                    _Response.Write("        </td></tr>\r\n");
                    _Response.Write("    </table>\r\n");
                    _Response.Write("    </td>\r\n");
                    _Response.Write("</tr>\r\n");

                    _Response.Write("<tr>\r\n");
                    _Response.Write("    <td width=50%>\r\n");
                    // Declared without values; every branch below assigns both strings that are
                    // printed later.
                    int nTotalSize, nCurSize, nTransferRate;
                    String strTotalSize, strCurSize, strTransferRate, strTimeLeft;
                    // A total of zero or less leaves both strings empty, which later prints a
                    // blank cell instead of the size column.
                    if (Step1TotalSize <= 0)
                    {
                        strTotalSize = "";
                        strCurSize = "";
                    }
                    else if (Step1TotalSize > (1024 * 1024)) // 1M
                    {
                        // The value is scaled, multiplied by 100 and truncated to int, so it
                        // rounds down to two decimals: 1,572,864 bytes gives 150 and prints 1.50M.
                        nTotalSize = (int)((Step1TotalSize / (1024.0 * 1024.0)) * 100);
                        nCurSize = (int)((Step1CurSize / (1024.0 * 1024.0)) * 100);
                        strTotalSize = String.Format("{0:#0.00}M", nTotalSize / 100.0);
                        strCurSize = String.Format("{0:#0.00}M", nCurSize / 100.0);
                    }
                    else if (Step1TotalSize > 1024)
                    {
                        // A total of exactly 1,048,576 lands here and prints 1024.00K; 1,536 bytes
                        // gives 1.50K, and a current size of 700 bytes gives 68, shown as 0.68K.
                        nTotalSize = (int)((Step1TotalSize / 1024.0) * 100);
                        nCurSize = (int)((Step1CurSize / 1024.0) * 100);
                        strTotalSize = String.Format("{0:#0.00}K", nTotalSize / 100.0);
                        strCurSize = String.Format("{0:#0.00}K", nCurSize / 100.0);
                    }
                    else // less than 1K
                    {
                        // Totals from 1 to 1,024 bytes print as plain integers with a B suffix,
                        // for example 1024B.
                        strTotalSize = Step1TotalSize.ToString() + "B";
                        strCurSize = Step1CurSize.ToString() + "B";
                    }
                    // Copied to a local so the truncated value can replace it inside the branches
                    // below.
                    nTransferRate = Step1TransferRate;
                    if (nTransferRate <= 0)
                    {
                        strTransferRate = "";
                    }
                    else if (nTransferRate > (1024 * 1024)) // 1M
                    {
                        // One decimal, truncated: 2,621,440 bytes per second gives 25 and prints
                        // 2.5MB/sec.
                        nTransferRate = (int)((nTransferRate / (1024.0 * 1024.0)) * 10);
                        strTransferRate = String.Format("{0:#0.0}MB/sec", nTransferRate / 10.0);
                    }
                    else if (nTransferRate > 1024)
                    {
                        // 3,000 bytes per second is 2.93 KB; it is truncated to 29 and prints
                        // 2.9KB/sec.
                        nTransferRate = (int)((nTransferRate / 1024.0) * 10);
                        strTransferRate = String.Format("{0:#0.0}KB/sec", nTransferRate / 10.0);
                    }
                    else // less than 1K
                    {
                        strTransferRate = nTransferRate.ToString() + "B/sec";
                    }
                    strTimeLeft = "";
                    // Seconds left become HH:MM:SS with zero padding: 3,725 seconds gives
                    // 01:02:05. Hours are not capped, so 100 hours or more show three digits.
                    int nTime = Step1TimeLeft;
                    // Longs hold the hour and minute parts, while the seconds stay in the int
                    // nTime.
                    long nLeftHour, nLeftMin;
                    if (nTime >= 3600)
                    {
                        nLeftHour = nTime / 3600;
                        if (nLeftHour < 10)
                            strTimeLeft = "0";
                        strTimeLeft += nLeftHour.ToString() + ":";
                    }
                    else
                        strTimeLeft = "00:";
                    // Only the remainder below an hour feeds the minute part; 45 seconds yields
                    // "00:", then "00:", then "45", which is 00:00:45.
                    nTime = nTime % 3600;
                    if (nTime >= 60)
                    {
                        nLeftMin = nTime / 60;
                        if (nLeftMin < 10)
                            strTimeLeft += "0";
                        strTimeLeft += nLeftMin + ":";
                    }
                    else
                        strTimeLeft += "00:";
                    nTime = nTime % 60;
                    if (nTime < 10)
                        strTimeLeft += "0";
                    // Negative values also run through this code, but the check below keeps them
                    // from being printed.
                    strTimeLeft += nTime;
                    // Time left is shown only when both elapsed and remaining time are positive,
                    // hiding the line before any estimate exists.
                    if ((Step1TimeElapsed <= 0) || (Step1TimeLeft <= 0))
                        _Response.Write("&nbsp;</td>\r\n");
                    else
                        _Response.Write(strTimeLeft + " left (At " + strTransferRate + ")</td>\r\n");

                    // An empty total, meaning a size of 0 or less, prints a blank cell; otherwise
                    // the text reads like "0.68K / 1.50K (45%)".
                    if (strTotalSize == "")
                        _Response.Write("<td>&nbsp;</td>\r\n");
                    else
                    {
                        _Response.Write("    <td align=right width=50%>" + strCurSize + " / " + strTotalSize + " (");
                        // The percent printed here is the same stored Step1Percent that filled the
                        // bar.
                        _Response.Write(Step1Percent + "%)</td>\r\n");
                    }
                    _Response.Write("</tr>\r\n");
                    _Response.Write("</table>\r\n");
                }
                //*******************************************
                // Progress for the 2nd Steps
                //*******************************************
                else
                {
                    // Reached once Step1Percent is 100 or more, so the upload-stage sizes, rate
                    // and time are no longer shown.
                    _Response.Write("<table border=0 style='FONT-SIZE: 9pt' width=365 cellpadding=2 cellspacing=0 bgcolor=#d4d0c8>\r\n");
                    _Response.Write("<tr>\r\n");
                    // nowrap keeps long file names on one line; both names are HTML-encoded below
                    // because they are stored text written by other code.
                    _Response.Write("    <td colspan=2 height=30 valign=bottom nowrap>");
                    // Step2Percent of 0 means saving has not reported a file yet, so a generic
                    // wait message replaces the file names.
                    if (Step2Percent == 0)
                        _Response.Write("Please, wait for saving files...");
                    else if (Step2DestFilename != "Database")
                        _Response.Write(" Saving " + HttpUtility.HtmlEncode(Step2SrcFilename) + " as " + HttpUtility.HtmlEncode(Step2DestFilename));
                    else // Database
                        _Response.Write(" Saving " + HttpUtility.HtmlEncode(Step2SrcFilename) + " to " + HttpUtility.HtmlEncode(Step2DestFilename));
                    _Response.Write("    </td>\r\n");
                    _Response.Write("</tr>\r\n");
                    _Response.Write("<tr>\r\n");
                    _Response.Write("    <td colspan=2 width=360>\r\n");
                    _Response.Write("    <table border=1 cellPadding=0 cellSpacing=0 width=355 height=8 style='BORDER-BOTTOM: 0px inset; BORDER-LEFT: 0px inset; BORDER-RIGHT: 0px inset; BORDER-TOP: 0px inset'>\r\n");
                    _Response.Write("      <tr><td>\r\n");
                    _Response.Write("      <table border=0 cellPadding=0 cellSpacing=2 width=355 height=8>\r\n");
                    _Response.Write("        <tr>\r\n");
                    // Same 50-cell MSIE bar as the first stage in a different colour; here
                    // Step2Percent is not limited below 100, and any value of 99 or more fills
                    // every cell.
                    if (uAgent.IndexOf("MSIE") >= 0) // Interenet Explorer
                    {
                        for (int i = 0; i <= 98; i += 2)
                        {
                            if (i < Step2Percent)
                                _Response.Write("    <td bgcolor='Indigo' class='progress'>&nbsp;</td>\r\n");
                            else
                                _Response.Write("    <td class='progress'>&nbsp;</td>\r\n");
                        }
                    }
                    else
                    {
                        // Both widths come straight from Step2Percent: 40 gives a 40% filled cell
                        // and a 60% empty one.
                        _Response.Write("            <td bgcolor='Indigo' width='" + Step2Percent + "%' height='8'><img width='1' height='8'></td>\r\n");
                        _Response.Write("            <td width='" + Convert.ToString(100 - Step2Percent) + "%'></td>");
                    }
                    _Response.Write("        </tr>\r\n");
                    _Response.Write("      </table>\r\n");
                    _Response.Write("      </td></tr>\r\n");
                    _Response.Write("    </table>\r\n");
                    _Response.Write("    </td>\r\n");
                    _Response.Write("</tr>\r\n");
                    _Response.Write("<tr>\r\n");
                    // This empty left cell keeps the size text in the right half, matching the
                    // two-column layout of the first stage.
                    _Response.Write("    <td height=18 width=50%></td>\r\n");

                    // Declared without values; every branch below assigns both strings before they
                    // are printed.
                    int nTotalSize, nCurSize;
                    String strTotalSize, strCurSize;
                    // Same unit scaling and truncation as the first stage, applied to the
                    // save-stage sizes.
                    if (Step2TotalSize <= 0)
                    {
                        strTotalSize = "";
                        strCurSize = "";
                    }
                    else if (Step2TotalSize > (1024 * 1024)) // 1M
                    {
                        // Same truncation to two decimals as the first stage: 2,097,152 bytes
                        // prints 2.00M.
                        nTotalSize = (int)((Step2TotalSize / (1024.0 * 1024.0)) * 100);
                        nCurSize = (int)((Step2CurSize / (1024.0 * 1024.0)) * 100);
                        strTotalSize = String.Format("{0:#0.00}M", nTotalSize / 100.0);
                        strCurSize = String.Format("{0:#0.00}M", nCurSize / 100.0);
                    }
                    else if (Step2TotalSize > 1024)
                    {
                        // 2,048 bytes gives 200 and prints 2.00K, with the current size scaled by
                        // the same divisor.
                        nTotalSize = (int)((Step2TotalSize / 1024.0) * 100);
                        nCurSize = (int)((Step2CurSize / 1024.0) * 100);
                        strTotalSize = String.Format("{0:#0.00}K", nTotalSize / 100.0);
                        strCurSize = String.Format("{0:#0.00}K", nCurSize / 100.0);
                    }
                    else // less than 1K
                    {
                        // Small totals print as raw byte counts with a B suffix.
                        strTotalSize = Step2TotalSize.ToString() + "B";
                        strCurSize = Step2CurSize.ToString() + "B";
                    }
                    _Response.Write("    <td align=right valign=top width=50%>\r\n");
                    // Unlike the first stage, an empty total leaves this right-hand cell empty
                    // rather than writing a separate blank cell.
                    if (strTotalSize != "")
                    {
                        _Response.Write(strCurSize + " / " + strTotalSize + " (" +
                            Step2Percent + "%)");
                    }
                    _Response.Write("    </td>\r\n");
                    _Response.Write("</tr>\r\n");
                    _Response.Write("</table>\r\n");
                }

                // The closing tags are written after either stage branch, so the page is complete
                // before the flush.
                _Response.Write("</body>\r\n");
                _Response.Write("</html>\r\n");
                // Flush sends the buffered snapshot, after which the meta refresh requests the
                // same script again with the same ProgressID one second later.
                _Response.Flush();
            }
            catch (Exception)
            {
                // Ending the response stops any further output for this request; the exception is
                // neither logged nor rethrown.
                _Response.End();
            }
        }
    }
}
