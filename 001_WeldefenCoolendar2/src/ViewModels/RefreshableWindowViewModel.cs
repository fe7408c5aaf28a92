/*
 * Gives window view models a refresh command that is built once and enabled through CanRefresh.
 * CanRefresh requires a connection, no engine action under way and no work in progress on this
 * window. Subclasses override Refresh to do the reload and CanRefresh to add their own conditions.
 */
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.Client;

namespace Weldefen.Coolendar2.ViewModels
{
    public abstract class RefreshableWindowViewModel : VersatileWindowViewModel
    {
        protected RefreshableWindowViewModel(Dispatcher dispatcher) : base(dispatcher)
        { }
        
        private DelegateCommand refreshCommand;

        public ICommand RefreshCommand
        {
            get
            {
                if (refreshCommand == null)
                {
                    refreshCommand = new DelegateCommand(Refresh, CanRefresh);
                }
                return refreshCommand;
            }
        }

        public virtual bool CanRefresh()
        {
            return App.Engine.ConnectionInfo.IsConnected
                && App.Engine.ActionState == ActionState.None
                && !IsInProgress;
        }

        public virtual void Refresh()
        {
            CanRefresh();
        }
    }
}
