/*
 * Base for view models that queue or run work on one WPF Dispatcher given at construction. The
 * constructor rejects null, so both helpers use the stored Dispatcher without checks.
 */
using System;
using System.ServiceModel;
using System.Windows;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.Client;

namespace Weldefen.Coolendar2.ViewModels
{
    using System.Windows.Threading;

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
        /// BeginInvoke queues the action and returns at once, while Invoke below blocks until it
        /// has run; both default to Loaded priority.
        /// </summary>
        public void BeginInvoke(Action action, DispatcherPriority priority = DispatcherPriority.Loaded, params object[] args)
        {
            Dispatcher.BeginInvoke(action, priority, args);
        }

        public void Invoke(Action action, DispatcherPriority priority = DispatcherPriority.Loaded, params object[] args)
        {
            Dispatcher.Invoke(action, priority, args);
        }
    }
}
