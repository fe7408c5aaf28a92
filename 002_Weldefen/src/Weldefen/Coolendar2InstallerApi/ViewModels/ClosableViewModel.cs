/*
 * Gives view models a CloseCommand that raises CloseRequested, which the window's owner handles to
 * close the window. Subclasses can override OnCloseRequested to change what the command does.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2InstallerApi.SourceLibrary;

namespace Weldefen.Coolendar2InstallerApi.ViewModels
{
    /// <summary>
    /// A view model that can ask its window to close; the window owner subscribes CloseRequested.
    /// </summary>
    public abstract class ClosableViewModel : DispatcherViewModel
    {
        protected ClosableViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        public ICommand CloseCommand
        {
            get
            {
                // Created on first read and reused after that. It has no CanExecute delegate, so
                // it is always enabled.
                if (this.closeCommand == null)
                    this.closeCommand = new DelegateCommand(this.OnCloseRequested);
                return this.closeCommand;
            }
        }
        private DelegateCommand closeCommand;

        public event EventHandler CloseRequested;
        protected virtual void OnCloseRequested()
        {
            // Copying to a local avoids a null call if a handler is removed between the check and
            // the call. With no subscriber, nothing happens.
            var handler = this.CloseRequested;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
