/*
 * Supplies the operations behind upload and download list commands as pairs of a bool check and a
 * void action taking the same argument. Cancel, close, retry, continue, overwrite and skip work on
 * a list of items, while open folder, run file and save as work on one item.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Threading;
using System.ServiceModel;

namespace Weldefen.Coolendar2.ViewModels {
    public interface IUploadDownloadListItemCommandMethodProvider {

        /// <summary>
        /// Each Can method takes exactly what its action takes, so a caller can test and then run
        /// the action on the same targets.
        /// </summary>
        bool CanCancelUploadDownload(IList<UploadDownloadListItemViewModel> targets);

        void CancelUploadDownload(IList<UploadDownloadListItemViewModel> targets);

        bool CanCloseUploadDownload(IList<UploadDownloadListItemViewModel> targets);

        void CloseUploadDownload(IList<UploadDownloadListItemViewModel> targets);

        /// <summary>
        /// Single-item pairs take one UploadDownloadListItemViewModel rather than a list.
        /// </summary>
        bool CanOpenFolderOfUploadDownload(UploadDownloadListItemViewModel target);

        void OpenFolderOfUploadDownload(UploadDownloadListItemViewModel target);

        bool CanRunFileOfUploadDownload(UploadDownloadListItemViewModel target);

        void RunFileOfUploadDownload(UploadDownloadListItemViewModel target);

        bool CanRetryUploadDownload(IList<UploadDownloadListItemViewModel> targets);

        void RetryUploadDownload(IList<UploadDownloadListItemViewModel> targets);

        bool CanContinueUploadDownload(IList<UploadDownloadListItemViewModel> targets);

        void ContinueUploadDownload(IList<UploadDownloadListItemViewModel> targets);

        bool CanOverwriteFileOfUploadDownload(IList<UploadDownloadListItemViewModel> targets);

        void OverwriteFileOfUploadDownload(IList<UploadDownloadListItemViewModel> targets);

        bool CanSaveFileAsOfUploadDownload(UploadDownloadListItemViewModel target);

        void SaveFileAsOfUploadDownload(UploadDownloadListItemViewModel target);

        bool CanSkipUploadDownload(IList<UploadDownloadListItemViewModel> targets);

        void SkipUploadDownload(IList<UploadDownloadListItemViewModel> targets);
    }
}
