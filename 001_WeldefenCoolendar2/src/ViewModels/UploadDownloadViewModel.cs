/*
 * Holds one transfer's fixed facts and its changing state, and turns state changes into property
 * notifications for the view. The list drives it. Start moves it to InProgress, ReportProgress
 * updates bytes, speed and remaining time while InProgress, End picks Complete or Fail,
 * SetFileAlreadyExists parks it, and Reset returns it to StandBy with its counters cleared.
 * Progress, StateText and the state flags are derived from state, size and bytes, so they are
 * announced along with the fields they read.
 */
using System;
using System.IO;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// One transfer: what is moved (file info key, size, local path, direction) and how far it got.
    /// The state only moves through Start, ReportProgress, Complete, Fail, SetFileAlreadyExists and
    /// Reset, so the list decides when each happens.
    /// </summary>
    public class UploadDownloadViewModel : DispatcherViewModel
    {
        /// <summary>
        /// Every name here reads state, so each change of State raises them all; a new state-based
        /// property needs adding to this array.
        /// </summary>
        private static readonly string[] affectedPropertiesOfState = new[] {
            "State", "IsStandByState", "IsInProgressState", "IsFileAlreadyExistsState",
            "IsCompletedState", "IsErrorState", "IsEndedState", "StateText",
        };

        private UploadDownloadState state;
        private long transferredSize;
        private string errorMessage;
        private string speedText;
        private string remainingTimeText;
        /// <summary>
        /// Set by Start; ReportProgress measures elapsed time from it.
        /// </summary>
        private DateTime startTime;

        public UploadDownloadViewModel(Dispatcher dispatcher, bool isUpload, int fileInfoKey, long fileSize, string filePath)
            : base(dispatcher)
        {
            // Whitespace-only paths are rejected too, since FileName and FolderPath are derived
            // from the path.
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException("filePath");

            this.IsUpload = isUpload;
            this.FileInfoKey = fileInfoKey;
            this.FileSize = fileSize;
            this.FilePath = filePath;
        }

        public bool IsUpload { get; private set; }

        public int FileInfoKey { get; private set; }

        public long FileSize { get; private set; }

        public string FilePath { get; private set; }

        public string FileName
        {
            get { return Path.GetFileName(this.FilePath); }
        }

        public string FolderPath
        {
            get { return Path.GetDirectoryName(this.FilePath); }
        }

        public UploadDownloadState State
        {
            get { return this.state; }
            private set { this.SetProperty(ref this.state, value, affectedPropertiesOfState); }
        }

        public bool IsStandByState { get { return this.state == UploadDownloadState.StandBy; } }

        public bool IsInProgressState { get { return this.state == UploadDownloadState.InProgress; } }

        public bool IsFileAlreadyExistsState { get { return this.state == UploadDownloadState.FileAlreadyExists; } }

        public bool IsCompletedState { get { return this.state == UploadDownloadState.Completed; } }

        public bool IsErrorState { get { return this.state == UploadDownloadState.Error; } }

        /// <summary>
        /// Completed and Error are the states nothing moves out of without the user.
        /// </summary>
        public bool IsEndedState
        {
            get { return this.state == UploadDownloadState.Completed || this.state == UploadDownloadState.Error; }
        }

        public string StateText
        {
            get
            {
                switch (this.state)
                {
                    case UploadDownloadState.StandBy:
                        return this.IsUpload ? Properties.Resources.UploadDownloadListItem_Label_UploadStandBy : Properties.Resources.UploadDownloadListItem_Label_DownloadStandBy;
                    case UploadDownloadState.InProgress:
                        return Properties.Resources.UploadDownloadListItem_Label_IsInProgress;
                    case UploadDownloadState.Completed:
                        return this.IsUpload ? Properties.Resources.UploadDownloadListItem_Label_UploadCompleted : Properties.Resources.UploadDownloadListItem_Label_DownloadCompleted;
                    // A parked download shows the path it would overwrite.
                    case UploadDownloadState.FileAlreadyExists:
                        return this.FilePath;
                    // Error, and any other value, shows the stored error message.
                    default:
                        return this.errorMessage;
                }
            }
        }

        public long TransferredSize
        {
            get { return this.transferredSize; }
            // Progress is derived from the bytes, so it is announced with them.
            private set { this.SetProperty(ref this.transferredSize, value, "TransferredSize", "Progress"); }
        }

        /// <summary>
        /// Percent done, 0 to 100; an empty file counts as done once it completes.
        /// </summary>
        public double Progress
        {
            get
            {
                // Guards the division below against an empty or non-positive size.
                if (this.FileSize <= 0)
                    return this.IsCompletedState ? 100 : 0;
                // Example: 250 of 1000 bytes gives 25, and a report past the size, such as 1200 of
                // 1000, is capped at 100.
                return Math.Min(100, this.transferredSize * 100.0 / this.FileSize);
            }
        }

        public string ErrorMessage
        {
            get { return this.errorMessage; }
            // StateText shows this message in the Error state, so it is announced too.
            private set { this.SetProperty(ref this.errorMessage, value, "ErrorMessage", "StateText"); }
        }

        public string SpeedText
        {
            get { return this.speedText; }
            private set { this.SetProperty(ref this.speedText, value, "SpeedText"); }
        }

        public string RemainingTimeText
        {
            get { return this.remainingTimeText; }
            private set { this.SetProperty(ref this.remainingTimeText, value, "RemainingTimeText"); }
        }

        public void Start(long initialTransferredSize = 0)
        {
            // Clears any earlier error. The bytes start at the given offset: 0 for a fresh
            // transfer, or the bytes already on disk when a download continues.
            this.startTime = DateTime.Now;
            this.ErrorMessage = null;
            this.TransferredSize = initialTransferredSize;
            this.State = UploadDownloadState.InProgress;
        }

        /// <summary>
        /// Speed and remaining time come from the bytes moved since Start.
        /// </summary>
        public void ReportProgress(long transferredSize)
        {
            // Reports that arrive after the transfer ended or was reset are dropped, so the bar
            // does not move back.
            if (!this.IsInProgressState)
                return;

            this.TransferredSize = transferredSize;

            var seconds = (DateTime.Now - this.startTime).TotalSeconds;
            // No rate is computed at the first instant or before any bytes; this also keeps the
            // division below off zero.
            if (seconds <= 0 || transferredSize <= 0)
                return;

            // Uses all bytes counted since Start, the starting offset included. Example: 3,000,000
            // bytes after 2 seconds give 1,500,000 per second.
            var bytePerSecond = (long)(transferredSize / seconds);
            this.SpeedText = string.Format(Properties.Resources.UploadDownloadViewModel_N_TheBytePerSecond, bytePerSecond.ToReadableFileSize("#.#"));
            // The rate can round down to 0, as with a few bytes over many seconds; then no
            // remaining time is computed.
            if (bytePerSecond > 0)
            {
                // Example: 9,000,000 bytes in total with 3,000,000 done at 1,500,000 per second
                // leaves 4 seconds, shown as 0:00:04. A negative remainder becomes 0.
                var remaining = TimeSpan.FromSeconds(Math.Max(0, this.FileSize - transferredSize) / (double)bytePerSecond);
                this.RemainingTimeText = string.Format(Properties.Resources.UploadDownloadViewModel_N_TheRemainingTime, remaining.ToString(@"h\:mm\:ss"));
            }
        }

        public void Complete()
        {
            // Completion fills the bar even if the last report fell short.
            this.TransferredSize = this.FileSize;
            this.RemainingTimeText = null;
            this.State = UploadDownloadState.Completed;
        }

        public void Fail(string errorMessage)
        {
            // Bytes and speed stay as they were; only the remaining time is cleared.
            this.ErrorMessage = errorMessage;
            this.RemainingTimeText = null;
            this.State = UploadDownloadState.Error;
        }

        /// <summary>
        /// How a started transfer ended: done without error, else failed, with the user's cancel
        /// told apart from other errors.
        /// </summary>
        public void End(Exception error, bool isCancelRequested)
        {
            if (error == null)
                this.Complete();
            else
                this.Fail(isCancelRequested ? Properties.Resources.UploadDownloadListViewModel_S_CanceledByUser : error.Message);
        }

        public void SetFileAlreadyExists()
        {
            this.State = UploadDownloadState.FileAlreadyExists;
        }

        /// <summary>
        /// Back to StandBy so RunNext can pick the item up again, with the error, speed, remaining
        /// time and bytes cleared.
        /// </summary>
        public void Reset()
        {
            this.ErrorMessage = null;
            this.SpeedText = null;
            this.RemainingTimeText = null;
            this.TransferredSize = 0;
            this.State = UploadDownloadState.StandBy;
        }
    }
}
