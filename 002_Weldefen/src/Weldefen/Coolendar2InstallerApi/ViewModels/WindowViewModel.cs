using System.Windows.Threading;

namespace Weldefen.Coolendar2InstallerApi.ViewModels
{
    /// <summary>
    /// The view model of a wizard's main window; its window reads CloseMode when the user closes it.
    /// </summary>
    public abstract class WindowViewModel : ClosableViewModel
    {
        protected WindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        public WindowCloseMode CloseMode
        {
            get { return this.closeMode; }
            set { this.SetProperty(ref this.closeMode, value, "CloseMode"); }
        }
        private WindowCloseMode closeMode;
    }
}
