/*
 * View model for the canceled stage; it adds nothing of its own and only passes the dispatcher to
 * its closable base.
 */
using System.Windows.Threading;
using Weldefen.Coolendar2InstallerApi.ViewModels;

namespace Weldefen.Coolendar2.Uninstaller.ViewModels
{
    /// <summary>
    /// 취소 단계에서 표시하는 뷰 모델.
    /// </summary>
    public class CanceledViewModel : ClosableViewModel
    {
        #region 生失 諒猿
        public CanceledViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }
        #endregion
    }
}
