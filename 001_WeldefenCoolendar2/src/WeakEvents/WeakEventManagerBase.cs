/*
 * Generic base giving a WPF WeakEventManager subclass static AddListener and RemoveListener
 * methods and one manager per TManager type, created on first use and registered through
 * SetCurrentManager. Subclasses implement the typed StartListening and StopListening, which the
 * sealed object overrides call after casting the source.
 */
using System.Windows;

namespace WeakEvents
{
    public abstract class WeakEventManagerBase<TManager, TEventSource> : WeakEventManager
        where TManager : WeakEventManagerBase<TManager, TEventSource>, new() where TEventSource : class
    {
        public static void AddListener(TEventSource source, IWeakEventListener listener)
        {
            var manager = CurrentManager;
            manager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(TEventSource source, IWeakEventListener listener)
        {
            var manager = CurrentManager;
            manager.ProtectedRemoveListener(source, listener);
        }

        protected static TManager CurrentManager
        {
            get
            {
                var desiredType = typeof(TManager);
                // GetCurrentManager returns null until a manager of this type has been registered.
                var manager = (TManager)GetCurrentManager(desiredType);

                // at first use, create and register a new manager
                if (manager == null)
                {
                    manager = new TManager();
                    SetCurrentManager(desiredType, manager);
                }

                return manager;
            }
        }

        protected sealed override void StartListening(object source)
        {
            // Sources reach this override from the typed AddListener, so the cast expects
            // TEventSource.
            StartListening((TEventSource)source);
        }

        protected sealed override void StopListening(object source)
        {
            StopListening((TEventSource)source);
        }

        protected abstract void StartListening(TEventSource source);

        protected abstract void StopListening(TEventSource source);
    }
}
