/*
 * View model for the error stage. It keeps the message of the exception that ended the
 * uninstallation in ErrorText, and notifies bindings through the base class's SetProperty.
 */
using System;
using Weldefen.Coolendar2InstallerApi.ViewModels;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Uninstaller.ViewModels
{
    /// <summary>
    /// 오류 단계에서 표시하는 뷰 모델.
    /// </summary>
    public class ErrorViewModel : ClosableViewModel
    {
        #region 生失 諒猿
        public ErrorViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }
        #endregion

        #region 상태
        /// <summary>
        /// 오류 텍스트.
        /// </summary>
        private string errorText;
        #endregion

        #region 상태 속성
        /// <summary>
        /// 오류 텍스트.
        /// </summary>
        public string ErrorText
        {
            get
            {
                return this.errorText;
            }

            // The setter is private, so ApplyException is the only way to change the text from
            // outside.
            private set
            {
                this.SetProperty(ref this.errorText, value, "ErrorText");
            }
        }
        #endregion

        #region 메서드
        /// <summary>
        /// 전달받은 예외를 저장한다.
        /// </summary>
        /// <param name="exception"></param>
        public void ApplyException(Exception exception = null)
        {
            // A null exception clears the text to empty instead of throwing.
            this.ErrorText = exception != null ? exception.Message : "";
        }
        #endregion
    }
}
