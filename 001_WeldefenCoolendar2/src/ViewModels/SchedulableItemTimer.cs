/*
 * Keeps schedulable item view models up to date on a WPF dispatcher thread. A DispatcherTimer
 * bound to the given dispatcher ticks about once a second. Each tick pushes the current local time
 * into every item of every registered collection, then raises Tick. Collections are kept by
 * reference and enumerated again on each tick. Nothing happens until Start is called or IsEnabled
 * is set to true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Weldefen.Coolendar2.ViewModels;

namespace Weldefen.Coolendar2.ViewModels
{
    public class SchedulableItemTimer
    {
        private const int IntervalMilleSeconds = 1000;
        /// <summary>
        /// Loaded is below DataBind and Render, so ticks run after pending binding and rendering
        /// work on the same dispatcher.
        /// </summary>
        private const DispatcherPriority Priority = DispatcherPriority.Loaded;

        private DispatcherTimer timer;
        private List<IEnumerable<SchedulableItemViewModel>> schedulableItemCollections;

        public SchedulableItemTimer(Dispatcher dispatcher)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            this.timer = new DispatcherTimer(Priority, dispatcher);
            // This overload takes days, hours, minutes, seconds and milliseconds, so 1000 ms gives
            // one second.
            this.timer.Interval = new TimeSpan(0,0,0, 0, IntervalMilleSeconds);
            this.timer.Tick += new EventHandler(timer_Tick);
        }

        /// <summary>
        /// The list is created on first access, so callers never see null.
        /// </summary>
        private List<IEnumerable<SchedulableItemViewModel>> SchedulableItemCollections
        {
            get
            {
                if (schedulableItemCollections == null)
                {
                    schedulableItemCollections = new List<IEnumerable<SchedulableItemViewModel>>();
                }
                return schedulableItemCollections;
            }
        }

        public void Start()
        {
            this.timer.Start();
        }

        public void Stop()
        {
            this.timer.Stop();
        }

        public bool IsEnabled
        {
            get { return this.timer.IsEnabled; }
            set { this.timer.IsEnabled = value; }
        }

        public void RegisterCollection(IEnumerable<SchedulableItemViewModel> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            // Registering the same instance twice does nothing, so each collection is updated only
            // once per tick.
            if (this.SchedulableItemCollections.Contains(collection))
            {
                return;
            }

            this.SchedulableItemCollections.Add(collection);
        }

        public void UnregisterCollection(IEnumerable<SchedulableItemViewModel> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            // Removing a collection that was never registered does nothing, because List.Remove
            // just returns false.
            this.SchedulableItemCollections.Remove(collection);
        }

        public static void ApplyCommonOperationPerTick(IEnumerable<SchedulableItemViewModel> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            // Time is read once per collection, so all items in one collection get the same
            // instant.
            DateTime now = DateTime.Now;

            foreach (SchedulableItemViewModel item in collection)
            {
                item.ApplyDateTime(now);
            }
        }

        private void ApplyCommonOperationPerTick()
        {
            foreach (var schedulableItemCollection in this.SchedulableItemCollections)
            {
                ApplyCommonOperationPerTick(schedulableItemCollection);
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Items are updated before Tick is raised, so handlers see refreshed values.
            this.ApplyCommonOperationPerTick();

            this.OnTick();
        }

        // Events
        public event EventHandler Tick;

        // Event Invokers
        protected virtual void OnTick()
        {
            // The local copy keeps the call from hitting null if the last handler unsubscribes
            // after the check.
            EventHandler handler = this.Tick;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }





}
