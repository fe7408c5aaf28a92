/*
 * Wraps a System.Printing PrintQueue for display. The constructor rejects null and hands the queue
 * to Apply. Apply stores the queue, fetches its print capabilities and copies its name, then
 * reduces the queue's problem flags to one status text and joins name and status into DisplayName.
 * Apply is public and virtual, so it can be called again with a queue to refresh all of these
 * values together.
 */
using System;
using System.Printing;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// PrintQueue와 일대일로 대응되는 ViewModel
    /// </summary>
    public class PrintQueueViewModel : ViewModel
    {
        /// <summary>
        /// PrintQueueViewModel 인스턴스를 초기화합니다.
        /// </summary>
        public PrintQueueViewModel(PrintQueue printQueue)
        {
            if (printQueue == null)
                throw new ArgumentNullException("printQueue");

            Apply(printQueue);
        }

        public virtual void Apply(PrintQueue printQueue)
        {
            if (printQueue == null)
                throw new ArgumentNullException("printQueue");

            PrintQueue = printQueue;
            // Capabilities are fetched again on each Apply, so they always belong to the queue
            // passed in most recently.
            PrintCapabilities = printQueue.GetPrintCapabilities();

            Name = printQueue.Name;

            // Only the first true flag counts, checked in the order error, not available, offline,
            // out of memory, out of paper, output bin full, paper jammed. A queue that is both
            // offline and out of paper therefore reports offline.
            if (PrintQueue.IsInError)
            {
                Status = Properties.Resources.PrintQueueViewModel_PrintQueueStatus_Error;
            }
            else if (PrintQueue.IsNotAvailable)
            {
                Status = Properties.Resources.PrintQueueViewModel_PrintQueueStatus_IsNotAvailable;
            }
            else if (PrintQueue.IsOffline)
            {
                Status = Properties.Resources.PrintQueueViewModel_PrintQueueStatus_Offline;
            }
            else if (PrintQueue.IsOutOfMemory)
            {
                Status = Properties.Resources.PrintQueueViewModel_PrintQueueStatus_OutOfMemory;
            }
            else if (PrintQueue.IsOutOfPaper)
            {
                Status = Properties.Resources.PrintQueueViewModel_PrintQueueStatus_OutOfPaper;
            }
            else if (PrintQueue.IsOutputBinFull)
            {
                Status = Properties.Resources.PrintQueueViewModel_PrintQueueStatus_OutputBinFull;
            }
            else if (PrintQueue.IsPaperJammed)
            {
                Status = Properties.Resources.PrintQueueViewModel_PrintQueueStatus_PaperJammed;
            }
            else
            {
                // With none of these flags set the status is empty, which the check below treats
                // as having no status.
                Status = "";
            }

            // For example, Name "Office" with the offline resource text T gives "Office (T)". An
            // empty or whitespace status leaves DisplayName equal to Name.
            if (!string.IsNullOrWhiteSpace(Status))
            {
                DisplayName = string.Format("{0} ({1})", Name, Status);
            }
            else
            {
                DisplayName = Name;
            }
        }

        public PrintQueue PrintQueue { get; private set; }

        public PrintCapabilities PrintCapabilities { get; private set; }

        #region Name
        private string name;

        /// <summary>
        /// Gets 프린터 이름
        /// </summary>
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value, "Name"); }
        }
        #endregion Name

        #region Status
        private string status;

        /// <summary>
        /// Gets 프린터 상태
        /// </summary>
        public string Status
        {
            get { return status; }
            set { SetProperty(ref status, value, "Status"); }
        }
        #endregion Status

        #region DisplayName
        private string displayName;

        public string DisplayName
        {
            get { return displayName; }
            set { SetProperty(ref displayName, value, "DisplayName"); }
        }
        #endregion DisplayName
    }
}
