/*
 * Shows the items of a Selector one at a time, as a slide show. Each item has an IsAvailable flag,
 * and only available items take part. displayIndex counts positions among available items only.
 * AdjustDisplay is the one place that sets each container's visibility, selects the shown item and
 * starts its opacity animation. Loading, collection changes, availability changes, mouse enter and
 * leave, selection changes, property changes and the end of each animation all hand AdjustDisplay
 * to OverrideNRun on the one shared DelayedAction. When an animation completes, displayIndex goes
 * up by one, which moves the show to the next available item and wraps to the first.
 */
namespace Weldefen.Coolendar2.Controls
{
    #region Using Directives

    using System;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    using Weldefen.Coolendar2.SourceLibrary;
    using System.Windows.Controls;

    #endregion
    
    public class OneByOneBox : Selector
    {
        #region Fields

        /// <summary>
        /// Opacity timeline shared by every shown item. It is built once in the constructor and is
        /// frozen when it can be.
        /// </summary>
        private DoubleAnimationUsingKeyFrames displayAnimation;
        /// <summary>
        /// Clock of the animation that is running now, or null when none runs. StopAnimation stops
        /// it and clears it before any new clock is made.
        /// </summary>
        private AnimationClock displayAnimationClock;
        
        /// <summary>
        /// True while the pointer is over the control. AdjustDisplay starts no new animation while
        /// it is set, so the show pauses on the current item.
        /// </summary>
        private bool isMouseEnter;
        /// <summary>
        /// Zero-based position among available items only, not an index into Items. AdjustDisplay
        /// moves it back to 0 when it is negative or past the last available item.
        /// </summary>
        private int displayIndex;

        /// <summary>
        /// Time at which the fade-in reaches full opacity. AdjustDisplay seeks to this time to show
        /// an item opaque at once.
        /// </summary>
        private static readonly TimeSpan FullOpaqueTiming = TimeSpan.FromSeconds(0.5);

        public static readonly DependencyProperty UseHiddenToHideContentProperty =
            DependencyProperty.Register(
                "UseHiddenToHideContent",
                typeof (bool),
                typeof (OneByOneBox),
                new FrameworkPropertyMetadata(false, UseHiddenToHideContent_Changed));

        public static readonly DependencyProperty IsAutoProperty = DependencyProperty.Register(
            "IsAuto",
            typeof (bool),
            typeof (OneByOneBox),
            new FrameworkPropertyMetadata(true, IsAuto_Changed));

        #endregion

        #region Constructors and Destructors

        static OneByOneBox()
        {
            // Lets the theme style keyed by this type apply. The control itself is kept out of tab
            // order and focus.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof (OneByOneBox), new FrameworkPropertyMetadata(typeof (OneByOneBox)));
            IsTabStopProperty.OverrideMetadata(typeof (OneByOneBox), new FrameworkPropertyMetadata(false));
            UIElement.FocusableProperty.OverrideMetadata(typeof (OneByOneBox), new FrameworkPropertyMetadata(false));
        }

        public OneByOneBox()
        {
            // Timeline: opacity is 0 at 0 s, rises linearly to 1 by 0.5 s, holds 1 until 3.5 s,
            // then fades to 0 at 4 s, when the clock completes and the next item comes up.
            this.displayAnimation = new DoubleAnimationUsingKeyFrames();
            this.displayAnimation.KeyFrames.Add(
                new DiscreteDoubleKeyFrame(
                    0,
                    KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))));
            this.displayAnimation.KeyFrames.Add(
                new LinearDoubleKeyFrame(
                    1,
                    KeyTime.FromTimeSpan(FullOpaqueTiming)));
            this.displayAnimation.KeyFrames.Add(
                new DiscreteDoubleKeyFrame(
                    1,
                    KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3.5))));
            this.displayAnimation.KeyFrames.Add(
                new LinearDoubleKeyFrame(
                    0,
                    KeyTime.FromTimeSpan(TimeSpan.FromSeconds(4))));

            if (displayAnimation.CanFreeze)
            {
                displayAnimation.Freeze();
            }
          
            this.Loaded += this.OneByOneBox_Loaded;
            this.MouseEnter += this.OneByOneBox_MouseEnter;
            this.MouseLeave += this.OneByOneBox_MouseLeave;
            this.SelectionChanged += this.OneByOneBox_SelectionChanged;
        }

        #endregion

        #region Public Properties

        public bool UseHiddenToHideContent
        {
            get
            {
                return (bool)GetValue(UseHiddenToHideContentProperty);
            }
            set
            {
                SetValue(UseHiddenToHideContentProperty, value);
            }
        }

        /// <summary>
        /// Re-applies the current shown or hidden state to each generated container, so that hidden
        /// items switch between Hidden, which keeps their layout space, and Collapsed. Items that
        /// have no container yet are skipped.
        /// </summary>
        private static void UseHiddenToHideContent_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            OneByOneBox box = (OneByOneBox)o;
            for (int i = 0; i < box.Items.Count; ++i)
            {
                OneByOneBoxItem item = (OneByOneBoxItem)box.ItemContainerGenerator.ContainerFromIndex(i);
                if (item == null)
                {
                    continue;
                }
                box.SetVisibility(item, item.Visibility == Visibility.Visible);
            }
        }
        
        public bool IsAuto
        {
            get
            {
                return (bool)GetValue(IsAutoProperty);
            }
            set
            {
                SetValue(IsAutoProperty, value);
            }
        }

        private static void IsAuto_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            OneByOneBox box = (OneByOneBox)o;
            // Turning IsAuto off leaves the current item shown with no animation, because
            // AdjustDisplay stops the clock and makes no new one. Turning it on starts at full
            // opacity.
            box.AdjustDisplayDelayedAction.OverrideNRun(() => box.AdjustDisplay(true));
        }

        #endregion
        
        #region Methods

        /// <summary>
        /// A hidden container gets Hidden or Collapsed depending on UseHiddenToHideContent.
        /// </summary>
        private void SetVisibility(OneByOneBoxItem container, bool isVisible)
        {
            container.Visibility = isVisible ? Visibility.Visible : (UseHiddenToHideContent ? Visibility.Hidden : Visibility.Collapsed);
        }

        /// <summary>
        /// Counts the containers whose IsAvailable is true. The result bounds displayIndex in
        /// AdjustDisplay.
        /// </summary>
        private int GetAvailableItemCount()
        {
            int availableCount = 0;
            for (int i = 0; i < Items.Count; ++i)
            {
                OneByOneBoxItem item = (OneByOneBoxItem)ItemContainerGenerator.ContainerFromIndex(i);
                if (item.IsAvailable)
                {
                    availableCount++;
                }
            }
            return availableCount;
        }

        private void StopAnimation()
        {
            if (displayAnimationClock != null)
            {
                displayAnimationClock.Controller.Stop();
                displayAnimationClock = null;
            }
        }

        private DelayedAction adjustDisplayDelayedAction;
        private DelayedAction AdjustDisplayDelayedAction
        {
            get
            {
                if (adjustDisplayDelayedAction == null)
                {
                    // Created on first use with this control's Dispatcher and 0.
                    adjustDisplayDelayedAction = new DelayedAction(Dispatcher, 0);
                }
                return adjustDisplayDelayedAction;
            }
        }

        /// <summary>
        /// With displayOpaqueFirst set, the new clock is sought to FullOpaqueTiming, so the item
        /// appears fully opaque and has 3.5 s left before it completes. Completion calls this with
        /// false, so the next item fades in from 0.
        /// </summary>
        private void AdjustDisplay(bool displayOpaqueFirst = false)
        {
            StopAnimation();

            int availableItemCount = GetAvailableItemCount();
            if (displayIndex < 0)
            {
                displayIndex = 0;
            }
            if (displayIndex >= availableItemCount)
            {
                displayIndex = 0;
            }

            // With a single available item, it is shown and selected and no clock is started, so
            // nothing cycles.
            if (availableItemCount == 1)
            {
                for (int i = 0; i < Items.Count; ++i)
                {
                    OneByOneBoxItem item = (OneByOneBoxItem)ItemContainerGenerator.ContainerFromIndex(i);
                    if (item.IsAvailable)
                    {
                        SetVisibility(item, true);
                        this.SelectedItem = Items[i];
                    }
                    else
                    {
                        SetVisibility(item, false);
                    }
                }
            }
            else
            {
                // Example: A and C, D are available and B is not, with displayIndex 1. A gets
                // availableIndex 0 and is hidden. B is hidden and not counted. C gets 1, so it is
                // shown, selected and animated. D gets 2 and is hidden.
                int availableIndex = 0;
                for (int i = 0; i < Items.Count; ++i)
                {
                    OneByOneBoxItem item = (OneByOneBoxItem)ItemContainerGenerator.ContainerFromIndex(i);
                    if (!item.IsAvailable)
                    {
                        SetVisibility(item, false);
                        continue;
                    }

                    if (availableIndex == displayIndex)
                    {
                        SetVisibility(item, true);
                        SelectedItem = Items[i];
                        // The clock is attached to the container's Opacity only when cycling is on
                        // and the pointer is outside.
                        if (!isMouseEnter && this.IsAuto)
                        {
                            displayAnimationClock = displayAnimation.CreateClock();
                            displayAnimationClock.Completed += displayAnimationClock_Completed;
                            item.ApplyAnimationClock(UIElement.OpacityProperty, displayAnimationClock);

                            if (displayOpaqueFirst)
                            {
                                displayAnimationClock.Controller.Seek(FullOpaqueTiming, TimeSeekOrigin.BeginTime);
                            }
                        }
                    }
                    else
                    {
                        SetVisibility(item, false);
                    }
                    
                    availableIndex++;
                }
            }
        }
              
        #endregion

        #region Methods

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new OneByOneBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already OneByOneBoxItem are used as their own containers. Other items
            // are wrapped in a new one by GetContainerForItemOverride.
            return item is OneByOneBoxItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            OneByOneBoxItem container = (OneByOneBoxItem)element;
            // Removing the handler before adding it keeps one subscription per container, even
            // when the same container is prepared again.
            container.IsAvailableChanged -= item_IsAvailableChanged;
            container.IsAvailableChanged += item_IsAvailableChanged;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loaded can run more than once, so each subscription here is removed before it is added,
        /// which avoids duplicate handlers.
        /// </summary>
        private void OneByOneBox_Loaded(object sender, RoutedEventArgs e)
        {
            ((INotifyCollectionChanged)Items).CollectionChanged -= Items_CollectionChanged;
            ((INotifyCollectionChanged)Items).CollectionChanged += Items_CollectionChanged;

            for (int i = 0; i < Items.Count; ++i)
            {
                OneByOneBoxItem item = (OneByOneBoxItem)ItemContainerGenerator.ContainerFromIndex(i);
                item.IsAvailableChanged -= item_IsAvailableChanged;
                item.IsAvailableChanged += item_IsAvailableChanged;
            }

            // First layout pass: the current item is shown opaque right away.
            AdjustDisplayDelayedAction.OverrideNRun(() => AdjustDisplay(true));
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Reset:
                    // Only newly added items need the availability handler. A container that is
                    // not generated yet gets it in PrepareContainerForItemOverride.
                    if (e.NewItems != null)
                    {
                        for (int i = 0; i < e.NewItems.Count; ++i)
                        {
                            OneByOneBoxItem item = (OneByOneBoxItem)ItemContainerGenerator.ContainerFromItem(e.NewItems[i]);
                            if (item == null) continue;
                            item.IsAvailableChanged -= item_IsAvailableChanged;
                            item.IsAvailableChanged += item_IsAvailableChanged;
                        }
                    }
                    break;
            }

            // Any change to the item list can shift which item sits at displayIndex, so the
            // display is rebuilt.
            AdjustDisplayDelayedAction.OverrideNRun(() => AdjustDisplay(true));
        }

        private void item_IsAvailableChanged(object sender, EventArgs e)
        {
            // Events from a container that no longer maps to an item are ignored.
            if (ItemContainerGenerator.IndexFromContainer((OneByOneBoxItem) sender) == -1)
            {
                return;
            }
            AdjustDisplayDelayedAction.OverrideNRun(() => AdjustDisplay(true));
        }

        private void OneByOneBox_MouseEnter(object sender, MouseEventArgs e)
        {
            this.isMouseEnter = true;
            // Rebuilding with isMouseEnter set stops the running clock and leaves the current item
            // shown.
            AdjustDisplayDelayedAction.OverrideNRun(() => AdjustDisplay(true));
        }

        private void OneByOneBox_MouseLeave(object sender, MouseEventArgs e)
        {
            this.isMouseEnter = false;
            // Restarts the animation on the current item from full opacity.
            AdjustDisplayDelayedAction.OverrideNRun(() => AdjustDisplay(true));
        }

        private void OneByOneBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // displayIndex counts only available items, so unavailable items before the
            // selection are left out.
            int availableIndex = 0;
            // Example: with SelectedIndex 2 and the item at index 1 unavailable, only index 0 is
            // counted, so displayIndex becomes 1.
            for (int i = 0; i < this.SelectedIndex; ++i)
            {
                OneByOneBoxItem item = (OneByOneBoxItem)ItemContainerGenerator.ContainerFromIndex(i);
                if (item != null && item.IsAvailable)
                {
                    availableIndex++;
                }
            }
            displayIndex = availableIndex;
            AdjustDisplayDelayedAction.OverrideNRun(() => AdjustDisplay(true));
        }

        private void displayAnimationClock_Completed(object sender, EventArgs e)
        {
            // The next pass wraps displayIndex to 0 once it passes the last available item.
            displayIndex++;
            AdjustDisplayDelayedAction.OverrideNRun(() => AdjustDisplay(false));
        }

        #endregion
    }
}
