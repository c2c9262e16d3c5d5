/*
 * Publishes upload progress figures through the shared _Application store, so another request
 * carrying the same ProgressID can read them. The constructor reads ProgressID from _Request's
 * query string and, when one is given, builds one key per figure by appending that ID to a fixed
 * prefix. Without an ID, monitoring is off: getters return 0 or false and setters do nothing.
 * InitializeProgressInfo seeds each key before an upload, setters update the keys as it runs, and
 * DestroyProgressInfo clears the numeric entries afterward.
 */
using System;
using System.Runtime.InteropServices;

namespace GarbeRex.NET
{
	/// <summary>
	/// Progress about the file uploads.
	/// </summary>
    [Guid("E031D398-3327-4a55-9C66-748D767ACAAE"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class Progress : Base
	{
		/// <summary>
		/// Holds the _Application key for each figure. The fields stay null when monitoring is off,
		/// and every access checks _isUseMonitor before using them.
		/// </summary>
		protected struct ProgressInfoName
		{
			public String Percent, TotalSize, TransferSize;
			public String BytesPerSec;
			public String FileName;
			public String TimeLeft, TimeElapsed;
			public String StepClose;
		}

		private ProgressInfoName _progInfoName = new ProgressInfoName();
		private String _progressID;
		private Boolean _isUseMonitor;
		/// <summary>
		/// Setters also copy each value into these fields, but the getters read only from
		/// _Application.
		/// </summary>
		private int _Percent, _TotalSize, _TransferSize;
		private int _TimeLeft, _TimeElapsed, _BytesPerSec;
		private bool _StepClose;

		public Progress()
		{
			// A missing, empty or "0" ID all mean no monitoring. For example, ProgressID=7 gives
			// the key "GarbeRex_Percent7".
			if ((_Request.QueryString["ProgressID"] == null) || 
				(_Request.QueryString["ProgressID"] == "")  ||
				(_Request.QueryString["ProgressID"] == "0"))
			{
				_isUseMonitor = false;
				_progressID = "0";
			} 
			else 
			{
				_isUseMonitor = true;
				_progressID = _Request.QueryString["ProgressID"];
		
				_progInfoName.Percent = "GarbeRex_Percent" + _progressID;
				_progInfoName.TotalSize = "GarbeRex_TotalSize" + _progressID;
				_progInfoName.TransferSize = "GarbeRex_TransferSize" + _progressID;

				_progInfoName.TimeLeft = "GarbeRex_TimeLeft" + _progressID;
				_progInfoName.TimeElapsed = "GarbeRex_TimeElapsed" + _progressID;
				_progInfoName.BytesPerSec = "GarbeRex_BytesPerSec" + _progressID;

				_progInfoName.StepClose = "GarbeRex_StepClose" + _progressID;
			}
		}

		internal bool IsUseMonitor
		{
			get { return _isUseMonitor; }
		}
		public int Percent
		{
			get
			{
                // A null entry means the key was never initialized or was destroyed, so 0 is
                // returned instead of unboxing null.
                if (_isUseMonitor && (_Application[_progInfoName.Percent] != null))
                    return (int)_Application[_progInfoName.Percent];
				return 0;
            }
			set
			{
				if (_isUseMonitor)
				{
					_Percent = value;
					_Application[_progInfoName.Percent] = value;
				}
			}
		}
		public int TotalSize
		{
			get 
			{
				if (_isUseMonitor && (_Application[_progInfoName.TotalSize] != null))
					return (int)_Application[_progInfoName.TotalSize];
                return 0;
			}
			set
			{
				if (_isUseMonitor)
				{
					_TotalSize = value;
					_Application[_progInfoName.TotalSize] = value;
				}
			}
		}
		public int TransferSize
		{
			get 
			{
				if (_isUseMonitor && (_Application[_progInfoName.TransferSize] != null))
					return (int)_Application[_progInfoName.TransferSize];
                return 0;
			}
			set
			{
				if (_isUseMonitor)
				{
					_TransferSize = value;
					_Application[_progInfoName.TransferSize] = value;
				}
			}
		}
		public int TimeLeft
		{
			get 
			{
				if (_isUseMonitor && (_Application[_progInfoName.TimeLeft] != null))
					return (int)_Application[_progInfoName.TimeLeft];
                return 0;
			}
			set
			{
				if (_isUseMonitor)
				{
					_TimeLeft = value;
					_Application[_progInfoName.TimeLeft] = value;
				}
			}
		}
		public int TimeElapsed
		{
			get 
			{
				if (_isUseMonitor && (_Application[_progInfoName.TimeElapsed] != null))
					return (int)_Application[_progInfoName.TimeElapsed];
                return 0;
			}
			set
			{
				if (_isUseMonitor)
				{
					_TimeElapsed = value;
					_Application[_progInfoName.TimeElapsed] = value;
				}
			}
		}
		public int BytesPerSec
		{
			get 
			{
				if (_isUseMonitor && (_Application[_progInfoName.BytesPerSec] != null))
					return (int)_Application[_progInfoName.BytesPerSec];
                return 0;
			}
			set
			{
				if (_isUseMonitor)
				{
					_BytesPerSec = value;
					_Application[_progInfoName.BytesPerSec] = value;
				}
			}
		}
		public bool IsUploadClosed
		{
			get
			{
                // Short-circuiting keeps the bool cast from running on a missing entry, so an
                // unset or cleared key reads as not closed.
                return (_isUseMonitor && (_Application[_progInfoName.StepClose] != null) && (bool)_Application[_progInfoName.StepClose]);
			}
            set
			{
				if (_isUseMonitor)
				{
					_StepClose = value;
					_Application[_progInfoName.StepClose] = value;
				}
			}
		}

        /// <summary>
        /// Writes a starting value under every key, so the getters return 0 or false rather than
        /// falling through on missing entries.
        /// </summary>
        internal void InitializeProgressInfo()
        {
            // Without an ID the keys are null, so the method returns before writing anything.
            if (!_isUseMonitor) return;
            
			_Application[_progInfoName.Percent] = 0;
			_Application[_progInfoName.TotalSize] = 0;
			_Application[_progInfoName.TransferSize] = 0;

			_Application[_progInfoName.TimeLeft] = 0;
			_Application[_progInfoName.TimeElapsed] = 0;
			_Application[_progInfoName.BytesPerSec] = 0;

			// Starting at false lets readers poll IsUploadClosed until a setter marks the upload
			// closed.
			_Application[_progInfoName.StepClose] = false;
        }
        /// <summary>
        /// Nulls only the six numeric entries. The StepClose entry keeps its last value, so
        /// IsUploadClosed still reports it after the numeric getters have fallen back to 0.
        /// </summary>
        internal void DestroyProgressInfo()
        {
            if (!_isUseMonitor) return;
            
			_Application[_progInfoName.Percent] = null;
			_Application[_progInfoName.TotalSize] = null;
			_Application[_progInfoName.TransferSize] = null;

			_Application[_progInfoName.TimeLeft] = null;
			_Application[_progInfoName.TimeElapsed] = null;
			_Application[_progInfoName.BytesPerSec] = null;
        }
	}
}
