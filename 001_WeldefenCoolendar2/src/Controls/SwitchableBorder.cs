/*
 * Border that shows one of five alternative child elements, or a default one, chosen by five
 * boolean flags, and hands the chosen child its own data context. Every flag, child and
 * data-context property shares one change callback. That callback does not switch the child
 * itself; it goes through a DelayedAction that is created on first use on the element's Dispatcher
 * at Loaded priority. AdjustChild then checks the flags in order from first to fifth. The
 * lowest-numbered true flag wins, and the default slot is used only when all five flags are false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Weldefen.Coolendar2.SourceLibrary;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Controls
{
    /// <summary>
    /// Child is driven by the slot properties, so a Child set directly is replaced the next time
    /// AdjustChild runs.
    /// </summary>
    public class SwitchableBorder : Border
    {
        #region None-Action properties

        #region IsFirst
        /// <summary>
        /// Defaults to false. WPF does not raise the change callback for a default value, so a
        /// child is first chosen only after some slot property is actually set.
        /// </summary>
        public static readonly DependencyProperty IsFirstProperty =
            DependencyProperty.Register("IsFirst", typeof(bool), typeof(SwitchableBorder),
            new FrameworkPropertyMetadata(false, Property_Changed)
        );

        /// <summary>
        /// Highest-precedence flag: when it is true, FirstChild is shown whatever the other four
        /// flags hold.
        /// </summary>
        public bool IsFirst
        {
            get
            {
                return (bool)GetValue(IsFirstProperty);
            }

            set
            {
                SetValue(IsFirstProperty, value);
            }
        }

        /// <summary>
        /// True exactly when AdjustChild would fall through to its else branch and pick
        /// DefaultChild.
        /// </summary>
        bool IsDefault
        {
            get
            {
                return !IsFirst && !IsSecond && !IsThird && !IsFourth && !IsFifth;
            }
        }
        #endregion

        #region FirstDataContext
        /// <summary>
        /// Given to FirstChild as its DataContext each time that slot is chosen, provided
        /// FirstChild is a FrameworkElement.
        /// </summary>
        public static readonly DependencyProperty FirstDataContextProperty =
            DependencyProperty.Register("FirstDataContext", typeof(object), typeof(SwitchableBorder),
            new FrameworkPropertyMetadata(null, Property_Changed)
        );

        public object FirstDataContext
        {
            get
            {
                return GetValue(FirstDataContextProperty);
            }

            set
            {
                SetValue(FirstDataContextProperty, value);
            }
        }
        #endregion

        #region FirstChild
        /// <summary>
        /// Typed as UIElement, so any element can be placed here, but only FrameworkElement
        /// instances receive the paired data context.
        /// </summary>
        public static readonly DependencyProperty FirstChildProperty =
            DependencyProperty.Register("FirstChild", typeof(UIElement), typeof(SwitchableBorder),
            new FrameworkPropertyMetadata(null, Property_Changed)
        );

        public UIElement FirstChild
        {
            get
            {
                return (UIElement)GetValue(FirstChildProperty);
            }

            set
            {
                SetValue(FirstChildProperty, value);
            }
        }
        #endregion

        #region IsSecond
        /// <summary>
        /// Second in precedence: it takes effect only while IsFirst is false.
        /// </summary>
        public static readonly DependencyProperty IsSecondProperty =
            DependencyProperty.Register("IsSecond", typeof(bool), typeof(SwitchableBorder),
            new FrameworkPropertyMetadata(false, Property_Changed)
        );

        public bool IsSecond
        {
            get
            {
                return (bool)GetValue(IsSecondProperty);
            }

            set
            {
                SetValue(IsSecondProperty, value);
            }
        }
        #endregion

        #region SecondDataContext
        /// <summary>
        /// Applied to SecondChild only when that slot wins. Changing it while another slot is shown
        /// still schedules AdjustChild, but the shown child keeps its own context.
        /// </summary>
        public static readonly DependencyProperty SecondDataContextProperty =
            DependencyProperty.Register("SecondDataContext", typeof(object), typeof(SwitchableBorder),
            new FrameworkPropertyMetadata(null, Property_Changed)
        );

        public object SecondDataContext
        {
            get
            {
                return GetValue(SecondDataContextProperty);
            }

            set
            {
                SetValue(SecondDataContextProperty, value);
            }
        }
        #endregion

        #region SecondChild
        /// <summary>
        /// Stays out of the Border until IsSecond is the winning flag.
        /// </summary>
        public static readonly DependencyProperty SecondChildProperty =
            DependencyProperty.Register("SecondChild", typeof(UIElement), typeof(SwitchableBorder),
            new FrameworkPropertyMetadata(null, Property_Changed)
        );

        public UIElement SecondChild
        {
            get
            {
                return (UIElement)GetValue(SecondChildProperty);
            }

            set
            {
                SetValue(SecondChildProperty, value);
            }
        }
        #endregion

        #region IsThird
        /// <summary>
        /// Used only when IsFirst and IsSecond are both false.
        /// </summary>
        public static readonly DependencyProperty IsThirdProperty =
            DependencyProperty.Register("IsThird", typeof(bool), typeof(SwitchableBorder),
            new FrameworkPropertyMetadata(false, Property_Changed)
        );

        public bool IsThird
        {
            get
            {
                return (bool)GetValue(IsThirdProperty);
            }

            set
            {
                SetValue(IsThirdProperty, value);
            }
        }
        #endregion

        #region ThirdDataContext
        public static readonly DependencyProperty ThirdDataContextProperty =
            DependencyProperty.Register("ThirdDataContext", typeof(object), typeof(SwitchableBorder),
            new FrameworkPropertyMetadata(null, Property_Changed)
        );

        public object ThirdDataContext
        {
            get
            {
                return GetValue(ThirdDataContextProperty);
            }

            set
            {
                SetValue(ThirdDataContextProperty, value);
            }
        }
        #endregion

        #region ThirdChild
        public static readonly DependencyProperty ThirdChildProperty =
            DependencyProperty.Register("ThirdChild", typeof(UIElement), typeof(SwitchableBorder),
            new FrameworkPropertyMetadata(null, Property_Changed)
        );

        public UIElement ThirdChild
        {
            get
            {
                return (UIElement)GetValue(ThirdChildProperty);
            }

            set
            {
                SetValue(ThirdChildProperty, value);
            }
        }
        #endregion

        #region IsFourth
        /// <summary>
        /// Used only when the first three flags are false. For example, with IsSecond and IsFourth
        /// both true, SecondChild is shown.
        /// </summary>
        public static readonly DependencyProperty IsFourthProperty =
            DependencyProperty.Register("IsFourth", typeof(bool), typeof(SwitchableBorder),
            new FrameworkPropertyMetadata(false, Property_Changed)
        );

        public bool IsFourth
        {
            get
            {
                return (bool)GetValue(IsFourthProperty);
            }

            set
            {
                SetValue(IsFourthProperty, value);
            }
        }
        #endregion

        #region FourthDataContext
        public static readonly DependencyProperty FourthDataContextProperty =
            DependencyProperty.Register("FourthDataContext", typeof(object), typeof(SwitchableBorder),
            new FrameworkPropertyMetadata(null, Property_Changed)
        );

        public object FourthDataContext
        {
            get
            {
                return GetValue(FourthDataContextProperty);
            }

            set
            {
                SetValue(FourthDataContextProperty, value);
            }
        }
        #endregion

        #region FourthChild
        public static readonly DependencyProperty FourthChildProperty =
            DependencyProperty.Register("FourthChild", typeof(UIElement), typeof(SwitchableBorder),
            new FrameworkPropertyMetadata(null, Property_Changed)
        );

        public UIElement FourthChild
        {
            get
            {
                return (UIElement)GetValue(FourthChildProperty);
            }

            set
            {
                SetValue(FourthChildProperty, value);
            }
        }
        #endregion

        #region IsFifth
        /// <summary>
        /// Lowest-precedence flag, checked last before falling back to the default slot.
        /// </summary>
        public static readonly DependencyProperty IsFifthProperty =
            DependencyProperty.Register("IsFifth", typeof(bool), typeof(SwitchableBorder),
            new FrameworkPropertyMetadata(false, Property_Changed)
        );

        public bool IsFifth
        {
            get
            {
                return (bool)GetValue(IsFifthProperty);
            }

            set
            {
                SetValue(IsFifthProperty, value);
            }
        }
        #endregion

        #region FifthDataContext
        public static readonly DependencyProperty FifthDataContextProperty =
            DependencyProperty.Register("FifthDataContext", typeof(object), typeof(SwitchableBorder),
            new FrameworkPropertyMetadata(null, Property_Changed)
        );

        public object FifthDataContext
        {
            get
            {
                return GetValue(FifthDataContextProperty);
            }

            set
            {
                SetValue(FifthDataContextProperty, value);
            }
        }
        #endregion

        #region FifthChild
        public static readonly DependencyProperty FifthChildProperty =
            DependencyProperty.Register("FifthChild", typeof(UIElement), typeof(SwitchableBorder),
            new FrameworkPropertyMetadata(null, Property_Changed)
        );

        public UIElement FifthChild
        {
            get
            {
                return (UIElement)GetValue(FifthChildProperty);
            }

            set
            {
                SetValue(FifthChildProperty, value);
            }
        }
        #endregion

        #region DefaultDataContext
        /// <summary>
        /// Paired with DefaultChild and applied only when none of the five flags is true.
        /// </summary>
        public static readonly DependencyProperty DefaultDataContextProperty =
            DependencyProperty.Register("DefaultDataContext", typeof(object), typeof(SwitchableBorder),
            new FrameworkPropertyMetadata(null, Property_Changed)
        );

        public object DefaultDataContext
        {
            get
            {
                return GetValue(DefaultDataContextProperty);
            }

            set
            {
                SetValue(DefaultDataContextProperty, value);
            }
        }
        #endregion

        #region DefaultChild
        /// <summary>
        /// Shown when all five flags are false; a null value leaves the Border empty.
        /// </summary>
        public static readonly DependencyProperty DefaultChildProperty =
            DependencyProperty.Register("DefaultChild", typeof(UIElement), typeof(SwitchableBorder),
            new FrameworkPropertyMetadata(null, Property_Changed)
        );

        public UIElement DefaultChild
        {
            get
            {
                return (UIElement)GetValue(DefaultChildProperty);
            }

            set
            {
                SetValue(DefaultChildProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// Shared by every property above. The cast succeeds because each property is registered
        /// with SwitchableBorder as its owner. The callback calls OverrideNRun on the lazily
        /// created DelayedAction instead of calling AdjustChild directly.
        /// </summary>
        static void Property_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SwitchableBorder).AdjustChildDelayedAction.OverrideNRun();
        }

        #endregion

        #region Helper methods and properties
        /// <summary>
        /// Children that are not FrameworkElement, null included, are skipped, because only
        /// FrameworkElement carries a DataContext.
        /// </summary>
        void ApplyDataContext(UIElement child, object dataContext)
        {
            if (child is FrameworkElement)
            {
                (child as FrameworkElement).DataContext = dataContext;
            }
        }

        DelayedAction adjustChildDelayedAction;
        /// <summary>
        /// Created on first access, which is the first slot-property change, because it needs this
        /// instance's Dispatcher. Later changes reuse the same DelayedAction.
        /// </summary>
        DelayedAction AdjustChildDelayedAction
        {
            get
            {
                if (adjustChildDelayedAction == null)
                {
                    // AdjustChild is scheduled through DelayedAction on this element's Dispatcher
                    // at Loaded priority, with 50 as the last argument.
                    adjustChildDelayedAction = new DelayedAction(AdjustChild, DispatcherPriority.Loaded, Dispatcher, 50);
                }

                return adjustChildDelayedAction;
            }
        }

        /// <summary>
        /// Reapplies the winning slot's data context on every run, so a changed data context
        /// reaches the child even when the shown child stays the same.
        /// </summary>
        void AdjustChild()
        {
            if (IsFirst)
            {
                // The data context is set before the element is assigned as Child, so it is
                // already in place when the element enters the Border.
                ApplyDataContext(FirstChild, FirstDataContext);
                Child = FirstChild;
            }
            else if (IsSecond)
            {
                ApplyDataContext(SecondChild, SecondDataContext);
                Child = SecondChild;
            }
            else if (IsThird)
            {
                ApplyDataContext(ThirdChild, ThirdDataContext);
                Child = ThirdChild;
            }
            else if (IsFourth)
            {
                ApplyDataContext(FourthChild, FourthDataContext);
                Child = FourthChild;
            }
            else if (IsFifth)
            {
                ApplyDataContext(FifthChild, FifthDataContext);
                Child = FifthChild;
            }
            else
            {
                ApplyDataContext(DefaultChild, DefaultDataContext);
                // When DefaultChild is null, this clears the Border's content.
                Child = DefaultChild;
            }
        }
        #endregion
    }
}
