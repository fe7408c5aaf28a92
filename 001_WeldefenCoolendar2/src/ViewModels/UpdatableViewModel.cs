/*
 * Registers each instance as a weak listener for engine state changes when it is built and queues
 * a first parameterless Update on the dispatcher. Later events arrive in ReceiveWeakEvent, which
 * calls the three-argument Update with the event's state, tag type and tag.
 */
using System;
using System.ServiceModel;
using System.Windows;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.Client;

namespace Weldefen.Coolendar2.ViewModels
{
    public abstract class UpdatableViewModel : ContentViewModel, IWeakEventListener
    {
        protected UpdatableViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
            App.AddEngineStateChangedEventListener(this);

            // Queued rather than called, so on the dispatcher thread derived constructors finish
            // before Update runs.
            dispatcher.BeginInvoke(() => { this.Update(); });
        }

        protected virtual void Update(StateType stateType, TagType tagType, object tag)
        {
        }

        protected virtual void Update()
        {
        }

        public virtual bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(App.EngineStateChangedWeakEventManager))
            {
                var args = (StateChangedEventArgs)e;

                this.Update(args.StateType, args.TagType, args.Tag);

                return true;
            }

            // False tells the WeakEventManager this listener did not handle that manager's event.
            return false;
        }
    }
}
