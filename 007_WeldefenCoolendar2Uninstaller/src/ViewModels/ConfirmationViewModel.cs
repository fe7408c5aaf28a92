/*
 * Backs the confirmation step. It holds the user's choice to keep or delete the user config files,
 * and a command that asks for OK/Cancel confirmation before it raises UninstallRequested. The
 * choice lives in one enum field and is also exposed as two booleans for binding. Setting either
 * boolean to true switches the enum; setting one to false changes nothing. The owner reads
 * IsDeleteUserConfigHandling when it handles the event.
 */
using System;
using Weldefen.Coolendar2InstallerApi.ViewModels;
using System.Windows.Threading;
using Weldefen.Coolendar2.Uninstaller.Properties;
using Weldefen.Coolendar2InstallerApi.SourceLibrary;
using Weldefen.Coolendar2InstallerApi;
using System.Windows;
using System.Windows.Input;

namespace Weldefen.Coolendar2.Uninstaller.ViewModels
{
    /// <summary>
    /// 정보 입력 단계에서 표시하는 뷰 모델.
    /// </summary>
    public class ConfirmationViewModel : ClosableViewModel
    {
        #region 生失 諒猿
        public ConfirmationViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }
        #endregion

        #region 정보
        /// <summary>
        /// 사용자 설정 파일에 대해 어떻게 처리할 것인지 선택을 받는다.
        /// </summary>
        private UserConfigHandling userConfigHandling;
        #endregion

        #region 명령
        /// <summary>
        /// “제거” 명령.
        /// </summary>
        private DelegateCommand uninstallCommand;
        #endregion

        #region 처리 방식 속성
        /// <summary>
        /// 사용자 설정 파일에 대해 어떻게 처리할 것인지 선택을 받는다.
        /// </summary>
        public UserConfigHandling UserConfigHandling
        {
            get
            {
                return this.userConfigHandling;
            }
            set
            {
                // Both boolean properties are derived from this enum, so they are notified along
                // with it; without that, bindings to them would show stale values.
                this.SetProperty(ref this.userConfigHandling, value, "UserConfigHandling", "IsKeepUserConfigHandling", "IsDeleteUserConfigHandling");
            }
        }

        /// <summary>
        /// UserConfigHandling에서 유지 선택이 있는지 여부.
        /// </summary>
        public bool IsKeepUserConfigHandling
        {
            get
            {
                return this.UserConfigHandling == UserConfigHandling.Keep;
            }

            set
            {
                // A false value is ignored because unchecking one option must not overwrite the
                // other's new choice. For example, with Keep selected, checking Delete sets the
                // enum to Delete; Keep then receives false, and the enum stays Delete.
                this.UserConfigHandling = value ? UserConfigHandling.Keep : this.UserConfigHandling;
            }
        }

        /// <summary>
        /// UserConfigHandling에서 삭제 선택이 있는지 여부.
        /// </summary>
        public bool IsDeleteUserConfigHandling
        {
            get
            {
                return this.UserConfigHandling == UserConfigHandling.Delete;
            }

            set
            {
                // The same rule as the keep option applies: only true changes the choice.
                this.UserConfigHandling = value ? UserConfigHandling.Delete : this.UserConfigHandling;
            }
        }
        #endregion

        #region 명령한 속성
        /// <summary>
        /// 명령을 가져온다.
        ///
        /// 제거 명령.
        /// </summary>
        public ICommand UninstallCommand
        {
            get
            {
                // The command is created on first access, so every later read returns the same
                // instance.
                if (this.uninstallCommand == null)
                {
                    this.uninstallCommand = new DelegateCommand(delegate
                    {
                        // Any answer other than OK ends the delegate without raising
                        // UninstallRequested.
                        if (UIHelper.AskOkCancel(Resources.S_UninstallCoolendar2Q, MessageBoxResult.Cancel) != MessageBoxResult.OK)
                        {
                            return;
                        }

                        this.OnUninstallRequested();
                    });
                }
                return this.uninstallCommand;
            }
        }
        #endregion

        #region 통지 메서드
        public event EventHandler UninstallRequested;
        protected virtual void OnUninstallRequested()
        {
            // With no subscribers, confirming the uninstall does nothing.
            if(this.UninstallRequested != null)
            {
                this.UninstallRequested(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
