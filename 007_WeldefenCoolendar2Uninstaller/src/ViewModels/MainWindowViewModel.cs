/*
 * Runs the main window as a stage machine. Stage selects which of five child view models is
 * active, and each Is...Stage boolean mirrors it for binding. The children are created lazily on
 * first access, and their events move the stage forward. Confirmation starts the background
 * uninstall; the uninstallation child then reports completed, canceled or error. Every closable
 * child forwards its close request up through this view model. Each change of stage also sets the
 * base class's CloseMode.
 */
using System;
using Weldefen.Coolendar2InstallerApi.ViewModels;
using System.Windows.Threading;
using Weldefen.Coolendar2InstallerApi.Configuration;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Weldefen.Coolendar2InstallerApi.SourceLibrary;
using System.Security.Principal;
using Weldefen.Coolendar2.Uninstaller.ViewModels;
using Weldefen.Coolendar2.Uninstaller.Properties;

namespace Weldefen.Coolendar2.Uninstaller.ViewModels
{
    /// <summary>
    /// 삭제자의 주 창을 담당하는 뷰 모델
    /// </summary>
    public class MainWindowViewModel : WindowViewModel
    {
        #region 生失 諒猿
        public MainWindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }
        #endregion

        #region 설치 단계
        /// <summary>
        /// 설치 단계
        /// </summary>
        private UninstallerStage stage;

        /// <summary>
        /// Requires a non-null exception. The message is applied before the stage switches, so the
        /// error view already holds its text when it becomes active.
        /// </summary>
        private void GoToErrorStage(Exception exception)
        {
            if (exception == null) { throw new ArgumentNullException("exception"); }

            this.ErrorViewModel.ApplyException(exception);
            this.Stage = UninstallerStage.Error;
        }
        #endregion

        #region 상태
        /// <summary>
        /// 설치 단계
        /// </summary>
        public UninstallerStage Stage
        {
            get
            {
                return this.stage;
            }

            set
            {
                // All five boolean names are notified with Stage so their bindings stay in sync.
                // The switch below runs only when SetProperty returns true.
                if (base.SetProperty(ref this.stage, value, "Stage", "IsConfirmationStage", "IsCanceledStage", "IsUninstallationStage", "IsCompletedStage", "IsErrorStage"))
                {
                    switch (this.stage)
                    {
                        // Mapping: confirmation uses Normal, the running uninstallation uses
                        // Cancel, and the three end stages (canceled, completed, error) use OK.
                        case UninstallerStage.Confirmation:
                            base.CloseMode = WindowCloseMode.Normal;
                            break;
                        case UninstallerStage.Uninstallation:
                            base.CloseMode = WindowCloseMode.Cancel;
                            break;
                        case UninstallerStage.Canceled:
                        case UninstallerStage.Completed:
                        case UninstallerStage.Error:
                            base.CloseMode = WindowCloseMode.OK;
                            break;
                        default:
                            // A value outside the five known stages throws, but only after
                            // SetProperty has already stored it in the field.
                            throw new InvalidOperationException(string.Format("Unknown stage {0}.", this.stage));
                    }
                }
            }
        }

        /// <summary>
        /// 정보 입력 단계에서 있는지 여부
        /// </summary>
        public bool IsConfirmationStage
        {
            get
            {
                return this.stage == UninstallerStage.Confirmation;
            }

            set
            {
                // A false value leaves Stage unchanged, so clearing one binding cannot reset the
                // stage; the other four boolean setters follow the same rule.
                this.Stage = value ? UninstallerStage.Confirmation : this.Stage;
            }
        }

        /// <summary>
        /// 취소 단계에서 있는지 여부
        /// </summary>
        public bool IsCanceledStage
        {
            get
            {
                return this.stage == UninstallerStage.Canceled;
            }

            set
            {
                this.Stage = value ? UninstallerStage.Canceled : this.Stage;
            }
        }

        /// <summary>
        /// 설치 단계에서 있는지 여부
        /// </summary>
        public bool IsUninstallationStage
        {
            get
            {
                return this.stage == UninstallerStage.Uninstallation;
            }

            set
            {
                this.Stage = value ? UninstallerStage.Uninstallation : this.Stage;
            }
        }

        /// <summary>
        /// 설치가 완료된 단계에서 있는지 여부
        /// </summary>
        public bool IsCompletedStage
        {
            get
            {
                return this.stage == UninstallerStage.Completed;
            }

            set
            {
                this.Stage = value ? UninstallerStage.Completed : this.Stage;
            }
        }

        /// <summary>
        /// 오류가 발생한 단계에서 있는지 여부
        /// </summary>
        public bool IsErrorStage
        {
            get
            {
                return this.stage == UninstallerStage.Error;
            }

            set
            {
                this.Stage = value ? UninstallerStage.Error : this.Stage;
            }
        }
        #endregion

        #region 하위 클래스
        /// <summary>
        /// 정보 입력 단계의 하위 뷰 모델
        /// </summary>
        private ConfirmationViewModel confirmationViewModel;
        /// <summary>
        /// 정보 입력 단계의 하위 뷰 모델
        /// </summary>
        public ConfirmationViewModel ConfirmationViewModel
        {
            get
            {
                if (this.confirmationViewModel == null)
                {
                    // Every child view model shares this window's dispatcher.
                    this.confirmationViewModel = new ConfirmationViewModel(this.Dispatcher);
                    this.confirmationViewModel.UninstallRequested += delegate {
                        // The stage switches first, which sets CloseMode to Cancel before the
                        // worker starts. The delete choice is read once here; changing it later
                        // has no effect on the running uninstallation. StartAsync throws if a run
                        // is already started.
                        this.Stage = UninstallerStage.Uninstallation;
                        this.UninstallationViewModel.StartAsync(this.ConfirmationViewModel.IsDeleteUserConfigHandling);
                    };
                    // Close requests from the child are forwarded to this view model's own close
                    // notification, which App turns into closing the window.
                    this.confirmationViewModel.CloseRequested += delegate { this.OnCloseRequested(); };
                }
                return this.confirmationViewModel;
            }
        }

        /// <summary>
        /// 설치 단계의 하위 뷰 모델
        /// </summary>
        private UninstallationViewModel uninstallationViewModel;
        /// <summary>
        /// 설치 단계의 하위 뷰 모델
        /// </summary>
        public UninstallationViewModel UninstallationViewModel
        {
            get
            {
                if (this.uninstallationViewModel == null)
                {
                    this.uninstallationViewModel = new UninstallationViewModel(this.Dispatcher);
                    // UninstallationViewModel raises these three events from a dispatcher
                    // callback, so the stage always changes on the UI thread.
                    this.uninstallationViewModel.Completed += delegate { this.Stage = UninstallerStage.Completed; };
                    // ErrorEventArgs rejects a null exception, so GoToErrorStage's null check
                    // holds here.
                    this.uninstallationViewModel.Error += delegate(object _, ErrorEventArgs e) { this.GoToErrorStage(e.Exception); };
                    this.uninstallationViewModel.Canceled += delegate { this.Stage = UninstallerStage.Canceled; };
                }
                return this.uninstallationViewModel;
            }
        }

        /// <summary>
        /// 취소 단계의 하위 뷰 모델
        /// </summary>
        private CanceledViewModel canceledViewModel;
        /// <summary>
        /// 취소 단계의 하위 뷰 모델
        /// </summary>
        public CanceledViewModel CanceledViewModel
        {
            get
            {
                if (this.canceledViewModel == null)
                {
                    this.canceledViewModel = new CanceledViewModel(this.Dispatcher);
                    // Closing from the canceled, completed or error child is forwarded the same
                    // way as from confirmation.
                    this.canceledViewModel.CloseRequested += delegate { this.OnCloseRequested(); };
                }
                return this.canceledViewModel;
            }
        }

        /// <summary>
        /// 설치 완료 단계의 하위 뷰 모델
        /// </summary>
        private CompletedViewModel completedViewModel;
        /// <summary>
        /// 설치 완료 단계의 하위 뷰 모델
        /// </summary>
        public CompletedViewModel CompletedViewModel
        {
            get
            {
                if (this.completedViewModel == null)
                {
                    this.completedViewModel = new CompletedViewModel(this.Dispatcher);
                    this.completedViewModel.CloseRequested += delegate { this.OnCloseRequested(); };
                }
                return this.completedViewModel;
            }
        }

        /// <summary>
        /// 오류 단계의 하위 뷰 모델
        /// </summary>
        private ErrorViewModel errorViewModel;
        /// <summary>
        /// 오류 단계의 하위 뷰 모델
        /// </summary>
        public ErrorViewModel ErrorViewModel
        {
            get
            {
                if (this.errorViewModel == null)
                {
                    this.errorViewModel = new ErrorViewModel(this.Dispatcher);
                    this.errorViewModel.CloseRequested += delegate { this.OnCloseRequested(); };
                }
                return this.errorViewModel;
            }
        }
        #endregion
    }
}
