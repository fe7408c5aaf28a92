using System.Windows.Threading;
using Weldefen.Coolendar2InstallerApi.ViewModels;

namespace Weldefen.Coolendar2.Uninstaller.ViewModels
{
    /// <summary>
    /// 설치 완료 단계에서 표시하는 뷰 모델.
    /// </summary>
    public class CompletedViewModel : ClosableViewModel
    {
        #region 生失 諒猿
        /// <summary>
        /// The completed page only needs the close action of its base.
        /// </summary>
        public CompletedViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }
        #endregion
    }
}
