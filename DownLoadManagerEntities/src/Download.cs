using System;

namespace DownLoadManagerEntities
{
    /// <summary>
    ///     Download items that are used to hold information about individual downloads
    /// </summary>
    public class Download : DownloadFile
    {
        /// <summary>
        ///     Dynamic Entity
        /// </summary>
        private string _checkid;

        /// <summary>
        /// Holds the untruncated progress; only PercentProgress reads or writes it, and the
        /// truncation happens on every read rather than on store.
        /// </summary>
        private double _progress;

        /// <summary>
        ///     Start Progress
        /// </summary>
        private string _startid;

        /// <summary>
        /// TimeRemaining and RemainingTime are two independent backing fields; setting one never
        /// updates the other, so callers must keep the text and the number in step.
        /// </summary>
        private string _timeremaining;
        /// <summary>
        /// Defaults to 0 for a new instance, which cannot be told apart from a download with no
        /// time left.
        /// </summary>
        private decimal _remainingtime;
        /// <summary>
        /// Plain int with no bounds check; negative values are accepted as set.
        /// </summary>
        private int _yposition;

        /// <summary>
        /// It should check download is paused or not. if no pause, it should set the result to disabled
        /// </summary>
        public string PauseIdDisabled { get; set; }

        /// <summary>
        /// Should contain value if current download is paused.
        /// </summary>
        public string ResumeDisabled { get; set; }

        /// <summary>
        /// Check the current download is stopped or not. if stopped, it should retunrs disabled to stop the current download.
        /// </summary>
        public string StopDisabled { get; set; }

        /// <summary>
        ///     It contains index values of the Download class list
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        ///     Url to download file
        /// </summary>
        public string UrlFile { get; set; }

        /// <summary>
        ///     Entity contains dynamic value to Progress control name...
        /// </summary>
        public string ProgressId { get; set; }

        /// <summary>
        ///     Progress Message
        /// </summary>
        public string ProgressMsg { get; set; }

        /// <summary>
        ///     Pause Entity..
        /// </summary>
        public string PauseId { get; set; }

        /// <summary>
        ///     Pause Flag
        /// </summary>
        public bool IsPause { get; set; }

        /// <summary>
        ///     Resume Entity...
        /// </summary>
        public string ResumeId { get; set; }

        /// <summary>
        ///     Stop Flag
        /// </summary>
        public bool StopFlag { get; set; }

        /// <summary>
        ///     Stop Entity
        /// </summary>
        public string StopId { get; set; }

        /// <summary>
        ///     Downloading path..
        /// </summary>
        public string DownloadPath { get; set; }

        /// <summary>
        ///     Checkbox Id
        /// </summary>
        public string CheckId
        {
            // Plain pass-through; no trimming or null check, so an unset value reads back as null.
            get { return _checkid; }
            set { _checkid = value; }
        }

        /// <summary>
        ///     File Bytes size store
        /// </summary>
        public long BytesSize { get; set; }

        /// <summary>
        ///     Percentage entity
        /// </summary>
        public double PercentProgress
        {
            // The getter drops the fractional part toward zero while the setter keeps the full
            // value, so 42.9 reads back as 42 and -0.5 reads back as -0; a set followed by a get
            // does not round-trip.
            get { return Math.Truncate(_progress); }
            // Stored unclamped: values below 0 or above 100 are kept as given, so any range check
            // belongs to whoever sets the value.
            set { _progress = value; }
        }

        /// <summary>
        ///     Checks where the paused Progress is resumed...
        /// </summary>
        public bool IsResume { get; set; }

        /// <summary>
        ///     Checks if the download thread is running
        /// </summary>
        public bool IsThreadRunning { get; set; }

        /// <summary>
        ///     Download completed flag
        /// </summary>
        public bool DownloadComplete { get; set; }

        /// <summary>
        ///     Dynamically load start id..
        /// </summary>
        public string StartId
        {
            // Like the other string fields, this stays null until assigned, so readers must handle
            // null.
            get { return _startid; }
            set { _startid = value; }
        }

        /// <summary>
        ///     Selected single or all check boxes
        /// </summary>
        public bool IsChecked { get; set; }

        /// <summary>
        ///     progress value when download is in Progress..
        /// </summary>
        public double InProgressDownloadValue { get; set; }

        /// <summary>
        ///     Time remaining text
        /// </summary>
        public string TimeRemaining
        {
            // Null until assigned; this text is not derived from RemainingTime.
            get { return _timeremaining; }
            set { _timeremaining = value; }
        }

        /// <summary>
        ///     Remaining time value
        /// </summary>
        public decimal RemainingTime
        {
            // Returned exactly as stored; no rounding is applied, unlike PercentProgress.
            get { return _remainingtime; }
            set { _remainingtime = value; }
        }

        /// <summary>
        ///     Comment
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        ///     Data entity
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        ///     Content type
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        ///     File Size in percentage..
        /// </summary>
        public string Percent { get; set; }

        /// <summary>
        ///     Y position in y axis
        /// </summary>
        public int YPosition
        {
            // Returned exactly as stored with no adjustment.
            get { return _yposition; }
            set { _yposition = value; }
        }

        /// <summary>
        ///     Initial setup
        /// </summary>
        public bool IsInitiated { get; set; }

        /// <summary>
        ///     Check for Stopped button
        /// </summary>
        private bool _isstopped;

        /// <summary>
        ///     Check for Stopped button
        /// </summary>
        public bool IsStopped
        {
            // Kept separate from StopFlag and IsForcefulStop; setting one of these flags never
            // changes the others.
            get { return _isstopped; }
            set { _isstopped = value; }
        }

        /// <summary>
        ///     Old Download Path
        /// </summary>
        public string OldDownloadPath { get; set; }

        /// <summary>
        /// Container folder path
        /// </summary>
        public string ContainerPath { get; set; }

        /// <summary>
        ///     Restars will check download is restarted or not..
        /// </summary>
        public bool RestartFlag { get; set; }

        /// <summary>
        ///     Check is forcefully stopped..
        /// </summary>
        public bool IsForcefulStop { get; set; }

        /// <summary>
        ///     Parent Id
        /// </summary>
        public int ParentId { get; set; }

        /// <summary>
        ///     Retry count
        /// </summary>
        public int RetryCount { get; set; }

        /// <summary>
        ///     Retry file local name
        /// </summary>
        public string RetryDownloadFileName { get; set; }

        /// <summary>
        ///     Status of the file
        /// </summary>
        public string DownloadFileStatus { get; set; }

        /// <summary>
        ///     Content length of a retrieved http result file
        /// </summary>
        public long DownloadFileSize { get; set; }


        /// <summary>
        ///     Stores local progress copy file name 
        /// </summary>
        private string _updateStatusOnFileInUi;

        /// <summary>
        /// Gets or sets update status on file name
        /// </summary>
        public string UpdateStatusOnFileInUi
        {
            // Plain pass-through to the private field; null until assigned.
            get { return _updateStatusOnFileInUi; }
            set { _updateStatusOnFileInUi = value; }
        }

        /// <summary>
        ///     Checks a second instance accessing a file
        /// </summary>
        public bool IsSecondInstance { get; set; }

        /// <summary>
        ///     To ensure an item re-try
        /// </summary>
        public bool RetryFlag { get; set; }
    }
}
