/*
 * A collapsed element that copies every new From value into To, not at once but through a
 * DelayedAction. A binding on From feeds values in, and To is read by bindings on the other side.
 * The delayed object is created on the first change of From, and each later change passes a new
 * assignment to the same object through OverrideNRun.
 */
using System.Windows;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.Controls
{
    public class OneWayToSourceElement : FrameworkElement
    {
        /// <summary>
        /// Both fields are assigned in the static constructor below, not inline.
        /// </summary>
        public static readonly DependencyProperty FromProperty;
        public static readonly DependencyProperty ToProperty;
        static OneWayToSourceElement()
        {
            OneWayToSourceElement.FromProperty = DependencyProperty.Register(
                "From",
                typeof(object),
                typeof(OneWayToSourceElement),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(From_Changed))
            );
            OneWayToSourceElement.ToProperty = DependencyProperty.Register(
                "To",
                typeof(object),
                typeof(OneWayToSourceElement)
            );

            // Collapsed by default, so the element takes no space in layout.
            VisibilityProperty.OverrideMetadata(typeof(OneWayToSourceElement), new FrameworkPropertyMetadata(Visibility.Collapsed));
        }

        public object From
        {
            get
            {
                return GetValue(FromProperty);
            }
            set
            {
                SetValue(FromProperty, value);
            }
        }

        private DelayedAction setToDelayedAction;
        /// <summary>
        /// Created lazily, using this element's Dispatcher and the value 200.
        /// </summary>
        private DelayedAction SetToDelayedAction
        {
            get
            {
                if (setToDelayedAction == null)
                {
                    setToDelayedAction = new DelayedAction(Dispatcher, 200);
                }

                return setToDelayedAction;
            }
        }

        /// <summary>
        /// The lambda captures e, so To is later given the value that From had at this change, not
        /// a value read again when the action runs.
        /// </summary>
        private static void From_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OneWayToSourceElement)d).SetToDelayedAction.OverrideNRun(() =>
            {
                ((OneWayToSourceElement)d).To = e.NewValue;
            });
        }
        

        /// <summary>
        /// Registered with no callback and a null default; To changes only through the delayed
        /// assignment or a direct set.
        /// </summary>
        public object To
        {
            get
            {
                return GetValue(ToProperty);
            }
            set
            {
                SetValue(ToProperty, value);
            }
        }
    }
}
