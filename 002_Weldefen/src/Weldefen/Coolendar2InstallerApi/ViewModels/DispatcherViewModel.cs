using System;
using System.Windows.Threading;

namespace Weldefen.Coolendar2InstallerApi.ViewModels
{
    /// <summary>
    /// A view model that work running on the thread pool hands back to its UI thread.
    /// </summary>
    public abstract class DispatcherViewModel : ViewModel
    {
        protected DispatcherViewModel(Dispatcher dispatcher)
        {
            if (dispatcher == null)
                throw new ArgumentNullException("dispatcher");

            this.Dispatcher = dispatcher;
        }

        protected Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// Queues the action on the UI thread and returns at once, at Loaded priority by default.
        /// </summary>
        public void BeginInvoke(Action action, DispatcherPriority priority = DispatcherPriority.Loaded)
        {
            Dispatcher.BeginInvoke(priority, action);
        }
    }
}
