/*
 * Represents one upload or download row in a list, adding selection, the user's answers for a
 * transfer and per-row commands on top of the transfer data passed to the base class. The row does
 * no work itself: every command forwards to the command method provider given at construction,
 * which decides both whether an action is allowed and what it does. Actions that can cover several
 * rows receive an array holding just this row, so a single row's button and a multi-row action go
 * through the same provider methods. Folder opening, running and saving as take the row directly.
 * Each command is created on first read and then reused.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.ViewModels
{
    public class UploadDownloadListItemViewModel : UploadDownloadViewModel, ISelectableViewModel
    {
        #region Constructor/Destructor

        public UploadDownloadListItemViewModel(Dispatcher dispatcher, IUploadDownloadListItemCommandMethodProvider commandMethodProvider, bool isUpload, int fileInfoKey, long fileSize, string filePath, bool isAutoRun)
            : base(dispatcher, isUpload, fileInfoKey, fileSize, filePath)
        {
            // The base constructor has already run by the time of this check. A null provider is
            // rejected here because every command below calls it.
            if (commandMethodProvider == null)
            {
                throw new ArgumentNullException("commandMethodProvider");
            }

            this.commandMethodProvider = commandMethodProvider;
            // Fixed for the row's lifetime, since the setter is private and only assigned here.
            this.IsAutoRun = isAutoRun;
        }

        #endregion

        #region Method

        /// <summary>
        /// Returns the answers gathered from the user to their starting values, so the row can be
        /// processed again without stale choices: size 0, no directive and no cancel request.
        /// </summary>
        public void ResetUserInput()
        {
            ExistedFileSize = 0L;
            ExistedFileDirective = ExistedFileDirective.NotSpecified;
            IsCancelRequested = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Shared by all nine commands; it is the only path from this row to the code that carries
        /// out transfers.
        /// </summary>
        private IUploadDownloadListItemCommandMethodProvider commandMethodProvider;

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                SetProperty<bool>(ref isSelected, value, "IsSelected");
            }
        }
        private bool isSelected;

        public long ExistedFileSize
        {
            get
            {
                return existedFileSize;
            }
            set
            {
                SetProperty<long>(ref existedFileSize, value, "ExistedFileSize");
            }
        }
        private long existedFileSize;

        public ExistedFileDirective ExistedFileDirective
        {
            get
            {
                return existedFileDirective;
            }
            set
            {
                SetProperty<ExistedFileDirective>(ref existedFileDirective, value, "ExistedFileDirective");
            }
        }
        private ExistedFileDirective existedFileDirective;

        /// <summary>
        /// Set by other code and cleared by ResetUserInput. Inside this class it only records the
        /// request and triggers nothing.
        /// </summary>
        public bool IsCancelRequested
        {
            get
            {
                return isCancelRequested;
            }
            set
            {
                SetProperty<bool>(ref isCancelRequested, value, "IsCancelRequested");
            }
        }
        private bool isCancelRequested;

        public bool IsAutoRun { get; private set; }

        #endregion

        #region Commands

        public ICommand CancelCommand
        {
            get
            {
                // The command is built once and cached in the field, so bindings that read the
                // property repeatedly get the same instance and its handlers.
                if (cancelCommand == null)
                {
                    cancelCommand = new DelegateCommand(
                        delegate
                        {
                            // A new one-element array is made on each call, so the provider
                            // receives this row as a batch of one.
                            commandMethodProvider.CancelUploadDownload(new UploadDownloadListItemViewModel[] { this });
                        },
                        delegate
                        {
                            // Whether the command is enabled is left entirely to the provider,
                            // which is asked with the same one-row batch; a fresh array is built
                            // on every query.
                            return commandMethodProvider.CanCancelUploadDownload(new UploadDownloadListItemViewModel[] { this });
                        }
                    );
                }

                return cancelCommand;
            }
        }
        private DelegateCommand cancelCommand;

        public ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    closeCommand = new DelegateCommand(
                        delegate
                        {
                            // Closing also uses the batch form, so it follows the same provider
                            // path as closing several selected rows.
                            commandMethodProvider.CloseUploadDownload(new UploadDownloadListItemViewModel[] { this });
                        },
                        delegate
                        {
                            return commandMethodProvider.CanCloseUploadDownload(new UploadDownloadListItemViewModel[] { this });
                        }
                    );
                }

                return closeCommand;
            }
        }
        private DelegateCommand closeCommand;

        public ICommand OpenFolderCommand
        {
            get
            {
                if (openFolderCommand == null)
                {
                    openFolderCommand = new DelegateCommand(
                        delegate
                        {
                            // Opening the folder takes the row itself rather than an array, so
                            // this action works on one row at a time.
                            commandMethodProvider.OpenFolderOfUploadDownload(this);
                        },
                        delegate
                        {
                            return commandMethodProvider.CanOpenFolderOfUploadDownload(this);
                        }
                    );
                }

                return openFolderCommand;
            }
        }
        private DelegateCommand openFolderCommand;

        public ICommand RunCommand
        {
            get
            {
                if (runCommand == null)
                {
                    runCommand = new DelegateCommand(
                        delegate
                        {
                            // Running the file also takes the single row; whether it may run is
                            // decided only by the provider's CanRunFileOfUploadDownload.
                            commandMethodProvider.RunFileOfUploadDownload(this);
                        },
                        delegate
                        {
                            return commandMethodProvider.CanRunFileOfUploadDownload(this);
                        }
                    );
                }

                return runCommand;
            }
        }
        private DelegateCommand runCommand;

        public ICommand RetryCommand
        {
            get
            {
                if (retryCommand == null)
                {
                    retryCommand = new DelegateCommand(
                        delegate
                        {
                            // Retrying passes a one-row batch, like cancel and close.
                            commandMethodProvider.RetryUploadDownload(new UploadDownloadListItemViewModel[] { this });
                        },
                        delegate
                        {
                            return commandMethodProvider.CanRetryUploadDownload(new UploadDownloadListItemViewModel[] { this });
                        }
                    );
                }

                return retryCommand;
            }
        }
        private DelegateCommand retryCommand;

        public ICommand ContinueCommand
        {
            get
            {
                if (continueCommand == null)
                {
                    continueCommand = new DelegateCommand(
                        delegate
                        {
                            // Continue, overwrite and skip below also pass one-row batches,
                            // matching the other actions that can cover several rows.
                            commandMethodProvider.ContinueUploadDownload(new UploadDownloadListItemViewModel[] { this });
                        },
                        delegate
                        {
                            return commandMethodProvider.CanContinueUploadDownload(new UploadDownloadListItemViewModel[] { this });
                        }
                    );
                }

                return continueCommand;
            }
        }
        private DelegateCommand continueCommand;

        public ICommand OverwriteCommand
        {
            get
            {
                if (overwriteCommand == null)
                {
                    overwriteCommand = new DelegateCommand(
                        delegate
                        {
                            commandMethodProvider.OverwriteFileOfUploadDownload(new UploadDownloadListItemViewModel[] { this });
                        },
                        delegate
                        {
                            return commandMethodProvider.CanOverwriteFileOfUploadDownload(new UploadDownloadListItemViewModel[] { this });
                        }
                    );
                }

                return overwriteCommand;
            }
        }
        private DelegateCommand overwriteCommand;

        public ICommand SaveAsCommand
        {
            get
            {
                if (saveAsCommand == null)
                {
                    saveAsCommand = new DelegateCommand(
                        delegate
                        {
                            // Save as takes the single row, like opening the folder and running
                            // the file.
                            commandMethodProvider.SaveFileAsOfUploadDownload(this);
                        },
                        delegate
                        {
                            return commandMethodProvider.CanSaveFileAsOfUploadDownload(this);
                        }
                    );
                }

                return saveAsCommand;
            }
        }
        private DelegateCommand saveAsCommand;

        public ICommand SkipCommand
        {
            get
            {
                if (skipCommand == null)
                {
                    skipCommand = new DelegateCommand(
                        delegate
                        {
                            commandMethodProvider.SkipUploadDownload(new UploadDownloadListItemViewModel[] { this });
                        },
                        delegate
                        {
                            return commandMethodProvider.CanSkipUploadDownload(new UploadDownloadListItemViewModel[] { this });
                        }
                    );
                }

                return skipCommand;
            }
        }
        private DelegateCommand skipCommand;

        #endregion
    }
}
