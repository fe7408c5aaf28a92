using System;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.SourceLibrary
{
    /// <summary>
    /// Runs an action on a dispatcher once a delay has passed without another request: each
    /// OverrideNRun restarts the delay, so a burst of requests runs the action once.
    /// </summary>
    public class DelayedAction
    {
        private readonly Dispatcher dispatcher;
        private readonly DispatcherPriority priority;
        private readonly DispatcherTimer timer;
        private Action action;

        public DelayedAction(Action action, DispatcherPriority priority, Dispatcher dispatcher, int delayInMilliseconds)
        {
            if (dispatcher == null)
                throw new ArgumentNullException("dispatcher");
            if (delayInMilliseconds < 0)
                throw new ArgumentOutOfRangeException("delayInMilliseconds");

            this.action = action;
            this.priority = priority;
            this.dispatcher = dispatcher;
            this.timer = new DispatcherTimer(TimeSpan.FromMilliseconds(delayInMilliseconds), priority, this.Timer_Tick, dispatcher);
            this.timer.Stop();
        }

        /// <summary>
        /// Without a fixed action: each OverrideNRun(Action) names the action to run.
        /// </summary>
        public DelayedAction(Dispatcher dispatcher, int delayInMilliseconds)
            : this(null, DispatcherPriority.Normal, dispatcher, delayInMilliseconds)
        {
        }

        /// <summary>
        /// Cancels a pending run and schedules the action again after the full delay.
        /// </summary>
        public void OverrideNRun()
        {
            if (this.action == null)
                throw new InvalidOperationException("No action is set for this DelayedAction.");

            // The timer belongs to the dispatcher's thread; requests from other threads are posted
            // to it.
            if (!this.dispatcher.CheckAccess())
            {
                this.dispatcher.BeginInvoke(new Action(this.OverrideNRun), this.priority);
                return;
            }
            this.timer.Stop();
            this.timer.Start();
        }

        /// <summary>
        /// Replaces the action, then behaves as OverrideNRun().
        /// </summary>
        public void OverrideNRun(Action action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            this.action = action;
            this.OverrideNRun();
        }

        public void Cancel()
        {
            if (!this.dispatcher.CheckAccess())
            {
                this.dispatcher.BeginInvoke(new Action(this.Cancel), this.priority);
                return;
            }
            this.timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            this.timer.Stop();
            var current = this.action;
            if (current != null)
                current();
        }
    }
}
