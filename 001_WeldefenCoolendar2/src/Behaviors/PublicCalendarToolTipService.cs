/*
 * Gives elements that show a public calendar a tooltip that is loaded only when it is needed. Each
 * time Key changes, the element's ToolTipServiceHelper (created once and kept in a private
 * attached property) is marked stale, and the next opening runs LoadToolTipAsync. That method
 * fetches the calendar by key from App.Engine and returns to the target's dispatcher. It checks
 * that Key is unchanged and the request succeeded, then builds the name, an optional description
 * and the culture in the context's buffer and applies them in one step.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Weldefen.Coolendar2Api.Client;

namespace Weldefen.Coolendar2.Behaviors
{
    /// <summary>
    /// 공용캘린더의 툴팁에 관한 1차 첨부된 프로퍼티들과 그것들의 static 메서드들을 포함하고 있다.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    public static class PublicCalendarToolTipService
    {
        /// <summary>
        /// Holds the element's own helper so that it is created only once; being private, it cannot
        /// be set from markup.
        /// </summary>
        private static readonly DependencyProperty HelperProperty = DependencyProperty.RegisterAttached("Helper", typeof(ToolTipServiceHelper), typeof(PublicCalendarToolTipService));
        /// <summary>
        /// 1차 첨부된 프로퍼티 Key를 나타낸다. 읽고 쓰기가 가능하며 이 필드는 <c>DependencyProperty</c> 개체이다.
        /// </summary>
        public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached("Key", typeof(int), typeof(PublicCalendarToolTipService), new FrameworkPropertyMetadata(-1, Key_Changed));

        private static ToolTipServiceHelper GetHelper(FrameworkElement target)
        {
            return (ToolTipServiceHelper)target.GetValue(HelperProperty);
        }

        private static void SetHelper(FrameworkElement target, ToolTipServiceHelper value)
        {
            target.SetValue(HelperProperty, value);
        }

        /// <summary>
        /// 공용캘린더의 툴팁에 관한 1차 첨부된 프로퍼티 Key의 값을 가져온다.
        /// </summary>
        /// <param name="target">값을 들고 있을 개체.</param>
        /// <returns>공용캘린더의 툴팁에 관한 1차 첨부된 프로퍼티 Key의 값.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "It will be validated by DependencyProperty GetValue method.")]
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        public static int GetKey(FrameworkElement target)
        {
            // Returns the registered default -1 when Key was never set.
            return (int)target.GetValue(KeyProperty);
        }

        /// <summary>
        /// 공용캘린더의 툴팁에 관한 1차 첨부된 프로퍼티 Key의 값을 설정한다.
        /// </summary>
        /// <param name="target">값을 가지도록 설정할 개체.</param>
        /// <param name="value">공용캘린더의 툴팁에 관한 1차 첨부된 프로퍼티 Key의 값.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "It will be validated by DependencyProperty SetValue method.")]
        public static void SetKey(FrameworkElement target, int value)
        {
            target.SetValue(KeyProperty, value);
        }

        /// <summary>
        /// e is unused because a change of Key only needs to mark the tooltip stale.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "This event is DependencyPropertyChanged event.")]
        private static void Key_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var target = (FrameworkElement)o;
            var helper = GetHelper(target);
            // On first use the helper is created, which subscribes to ToolTipOpening and shows the
            // loading text; later changes reuse it instead of subscribing again.
            if (helper == null)
            {
                helper = new ToolTipServiceHelper(target, LoadToolTipAsync);
                SetHelper(target, helper);
            }
            // Loading waits until the tooltip next opens, so repeated Key changes cost no
            // requests.
            helper.InvalidateToolTip();
        }

        private static void LoadToolTipAsync(ToolTipServiceHelper sender, LoadToolTipAsyncContext context)
        {
            // The key is captured at request time so the response can be checked against the
            // element's Key once it arrives.
            var requestedKey = new int[] { GetKey(context.Target) };
            App.Engine.GetPublicCalendarByKeyAsync(requestedKey, delegate(AsyncEndedEventArgs<IList<CoolendarPublicApi.DataContracts.PublicCalendar>> e2)
            {
                context.BeginInvoke(delegate
                {
                    // A Key changed mid-request aborts with keepInvalidated true, so this result
                    // is dropped and the next opening reloads.
                    if (!context.CheckKeyConsistency(requestedKey[0], GetKey(context.Target)))
                    {
                        return;
                    }
                    if (!context.CheckAsyncEndedArgs(e2))
                    {
                        return;
                    }

                    var pc = e2.Result.FirstOrDefault(p => p.Key == requestedKey[0]);

                    // Nothing has been applied yet, so the invalid-key message replaces the
                    // loading text; without keepInvalidated it stays until Key changes.
                    if (pc == null)
                    {
                        context.AbortByInvalidKey("PublicCalendarKey", requestedKey[0]);
                        return;
                    }

                    context.ToolTipBuffer.Append(pc.Name);

                    // The description, after a blank line, appears only when it has visible text.
                    if (!string.IsNullOrWhiteSpace(pc.Description))
                    {
                        context.ToolTipBuffer.AppendLine();
                        context.ToolTipBuffer.AppendLine();
                        context.ToolTipBuffer.Append(pc.Description);
                    }

                    string cultureName;
                    // The CultureInfo constructor throws for a code it cannot resolve; the catch
                    // then shows the raw code instead, and a null code leaves the culture line
                    // empty.
                    try
                    {
                        cultureName = new System.Globalization.CultureInfo(pc.CultureCode).DisplayName;
                    }
                    catch
                    {
                        cultureName = pc.CultureCode;
                    }

                    // The culture section is always added after a blank line, as a bracketed
                    // resource label on its own line followed by the culture name.
                    context.ToolTipBuffer.AppendLine();
                    context.ToolTipBuffer.AppendLine();
                    context.ToolTipBuffer.Append("[");
                    context.ToolTipBuffer.Append(Properties.Resources.N_Culture);
                    context.ToolTipBuffer.AppendLine("]");
                    context.ToolTipBuffer.Append(cultureName);

                    // The whole text is applied once, and Succeed keeps it cached until Key
                    // changes.
                    context.ApplyToolTipBuffer();
                    context.Succeed();
                },
                System.Windows.Threading.DispatcherPriority.Loaded);
            }, false);
        }
    }
}
