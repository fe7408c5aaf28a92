/*
 * Gives windows an action icon that follows the application's current one. The field starts with
 * the icon the application reports when the instance is created. The constructor registers the
 * instance for the application's icon-change weak event, whose notifications arrive in
 * ReceiveWeakEvent.
 */
using System;
using System.Windows.Media;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.ViewModels
{
    public abstract class VersatileWindowViewModel : WindowViewModel
    {
        protected VersatileWindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
            // Subscribe to the App.ActionIconChanged event.
            Weldefen.Coolendar2.App.AddActionIconChangedEventListener(this);
        }

        public ImageSource ActionIcon
        {
            get
            {
                return actionIcon;
            }
            private set
            {
                SetProperty<ImageSource>(ref actionIcon, value, "ActionIcon");
            }
        }
        private ImageSource actionIcon = Weldefen.Coolendar2.App.GetActionIcon();

        public override bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(Weldefen.Coolendar2.App.ActionIconChangedWeakEventManager))
            {
                var actionIconChangedEventArgs = (ActionIconChangedEventArgs)e;
                // The new icon is assigned through the dispatcher at Loaded priority, so the bound
                // property changes on the dispatcher's thread.
                BeginInvoke(new Action(() => ActionIcon = actionIconChangedEventArgs.Icon), DispatcherPriority.Loaded);
                return true;
            }

            return base.ReceiveWeakEvent(managerType, sender, e);
        }
    }
}
