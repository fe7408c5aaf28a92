using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Weldefen.Coolendar2Api.Client;

namespace Weldefen.Coolendar2.Behaviors
{
    /// <summary>
    /// 공용일정의 툴팁에 관한 1차 첨부된 프로퍼티들과 그것들의 static 메서드들을 포함하고 있다.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    public static class PublicScheduleToolTipService
    {
        /// <summary>
        /// Private per-element slot for the helper, created lazily by the change callback so each
        /// element gets exactly one helper and one ToolTipOpening subscription.
        /// </summary>
        private static readonly DependencyProperty HelperProperty = DependencyProperty.RegisterAttached("Helper", typeof(ToolTipServiceHelper), typeof(PublicScheduleToolTipService));
        /// <summary>
        /// 1차 첨부된 프로퍼티 Key를 나타낸다. 읽고 쓰기가 가능하며 이 필드는 <c>DependencyProperty</c> 개체이다.
        /// </summary>
        public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached("Key", typeof(int), typeof(PublicScheduleToolTipService), new FrameworkPropertyMetadata(-1, ToolTipRelatedProperty_Changed));
        /// <summary>
        /// 1차 첨부된 프로퍼티 ActualStartDate를 나타낸다. 읽고 쓰기가 가능하며 이 필드는 <c>DependencyProperty</c> 개체이다.
        /// </summary>
        public static readonly DependencyProperty ActualStartDateProperty = DependencyProperty.RegisterAttached("ActualStartDate", typeof(DateTime), typeof(PublicScheduleToolTipService), new FrameworkPropertyMetadata(DateTime.Now, ToolTipRelatedProperty_Changed));
        /// <summary>
        /// 1차 첨부된 프로퍼티 ActualEndDate를 나타낸다. 읽고 쓰기가 가능하며 이 필드는 <c>DependencyProperty</c> 개체이다.
        /// </summary>
        public static readonly DependencyProperty ActualEndDateProperty = DependencyProperty.RegisterAttached("ActualEndDate", typeof(DateTime), typeof(PublicScheduleToolTipService), new FrameworkPropertyMetadata(DateTime.Now, ToolTipRelatedProperty_Changed));

        private static ToolTipServiceHelper GetHelper(FrameworkElement target)
        {
            return (ToolTipServiceHelper)target.GetValue(HelperProperty);
        }

        private static void SetHelper(FrameworkElement target, ToolTipServiceHelper value)
        {
            target.SetValue(HelperProperty, value);
        }

        /// <summary>
        /// 공용일정의 툴팁에 관한 1차 첨부된 프로퍼티 Key의 값을 가져온다.
        /// </summary>
        /// <param name="target">값을 들고 있을 개체.</param>
        /// <returns>공용일정의 툴팁에 관한 1차 첨부된 프로퍼티 Key의 값.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "It will be validated by DependencyProperty GetValue method.")]
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        public static int GetKey(FrameworkElement target)
        {
            return (int)target.GetValue(KeyProperty);
        }

        /// <summary>
        /// 공용일정의 툴팁에 관한 1차 첨부된 프로퍼티 Key의 값을 설정한다.
        /// </summary>
        /// <param name="target">값을 가지도록 설정할 개체.</param>
        /// <param name="value">공용일정의 툴팁에 관한 1차 첨부된 프로퍼티 Key의 값.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "It will be validated by DependencyProperty SetValue method.")]
        public static void SetKey(FrameworkElement target, int value)
        {
            target.SetValue(KeyProperty, value);
        }

        /// <summary>
        /// 공용일정의 툴팁에 관한 1차 첨부된 프로퍼티 ActualStartDate의 값을 가져온다.
        /// </summary>
        /// <param name="target">값을 들고 있을 개체.</param>
        /// <returns>공용일정의 툴팁에 관한 1차 첨부된 프로퍼티 ActualStartDate의 값.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "It will be validated by DependencyProperty GetValue method.")]
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        public static DateTime GetActualStartDate(FrameworkElement target)
        {
            return (DateTime)target.GetValue(ActualStartDateProperty);
        }

        /// <summary>
        /// 공용일정의 툴팁에 관한 1차 첨부된 프로퍼티 ActualStartDate의 값을 설정한다.
        /// </summary>
        /// <param name="target">값을 가지도록 설정할 개체.</param>
        /// <param name="value">공용일정의 툴팁에 관한 1차 첨부된 프로퍼티 ActualStartDate의 값.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "It will be validated by DependencyProperty SetValue method.")]
        public static void SetActualStartDate(FrameworkElement target, DateTime value)
        {
            target.SetValue(ActualStartDateProperty, value);
        }

        /// <summary>
        /// 공용일정의 툴팁에 관한 1차 첨부된 프로퍼티 ActualEndDate의 값을 가져온다.
        /// </summary>
        /// <param name="target">값을 들고 있을 개체.</param>
        /// <returns>공용일정의 툴팁에 관한 1차 첨부된 프로퍼티 ActualEndDate의 값.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "It will be validated by DependencyProperty GetValue method.")]
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        public static DateTime GetActualEndDate(FrameworkElement target)
        {
            return (DateTime)target.GetValue(ActualEndDateProperty);
        }

        /// <summary>
        /// 공용일정의 툴팁에 관한 1차 첨부된 프로퍼티 ActualEndDate의 값을 설정한다.
        /// </summary>
        /// <param name="target">값을 가지도록 설정할 개체.</param>
        /// <param name="value">공용일정의 툴팁에 관한 1차 첨부된 프로퍼티 ActualEndDate의 값.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "It will be validated by DependencyProperty SetValue method.")]
        public static void SetActualEndDate(FrameworkElement target, DateTime value)
        {
            target.SetValue(ActualEndDateProperty, value);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "This event is DependencyPropertyChanged event.")]
        private static void ToolTipRelatedProperty_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var target = (FrameworkElement)o;
            var helper = GetHelper(target);
            if (helper == null)
            {
                helper = new ToolTipServiceHelper(target, LoadToolTipAsync);
                SetHelper(target, helper);
            }
            helper.InvalidateToolTip();
        }

        private static void LoadToolTipAsync(ToolTipServiceHelper sender, LoadToolTipAsyncContext context)
        {
            // The key is captured now so each callback can compare it with the element's current
            // key and drop results for a key that changed meanwhile.
            var requestedKey = new int[] { GetKey(context.Target) };
            App.Engine.GetPublicScheduleByKeyAsync(requestedKey, delegate(AsyncEndedEventArgs<IList<CoolendarPublicApi.DataContracts.PublicSchedule>> e2)
            {
                // Service callbacks may arrive off the UI thread; the buffer and the ToolTip are
                // touched only inside the dispatched delegate.
                context.BeginInvoke(delegate
                {
                    // On a key change this aborts with keepInvalidated true, so the next opening
                    // loads the new key.
                    if (!context.CheckKeyConsistency(requestedKey[0], GetKey(context.Target)))
                    {
                        return;
                    }
                    if (!context.CheckAsyncEndedArgs(e2))
                    {
                        return;
                    }

                    // The service returns a list; only the entry whose key matches the request is
                    // used, and an empty list ends in an invalid-key abort.
                    var ps = e2.Result.FirstOrDefault(p => p.Key == requestedKey[0]);

                    if (ps == null)
                    {
                        context.AbortByInvalidKey("PublicScheduleKey", requestedKey[0]);
                        return;
                    }

                    context.ToolTipBuffer.Append(ps.Name);

                    if (ps.IsAnniversary || ps.IsHoliday)
                    {
                        context.ToolTipBuffer.Append(" [");
                        // A schedule flagged as both holiday and anniversary shows only the
                        // holiday label.
                        if (ps.IsHoliday)
                        {
                            context.ToolTipBuffer.Append(Properties.Resources.N_Holiday);
                        }
                        else if (ps.IsAnniversary)
                        {
                            context.ToolTipBuffer.Append(Properties.Resources.N_Anniversary);
                        }
                        context.ToolTipBuffer.Append("]");
                    }

                    context.ToolTipBuffer.AppendLine();
                    context.ToolTipBuffer.AppendLine();
                    // The period comes from the element's actual dates, not the schedule's own, so
                    // a repeating item shows the occurrence under the pointer.
                    context.ToolTipBuffer.Append(ScheduleToolTipService.GetDisplayedPeriodText(ps.IsAllDay, GetActualStartDate(context.Target), GetActualEndDate(context.Target)));

                    if (!string.IsNullOrWhiteSpace(ps.Description))
                    {
                        context.ToolTipBuffer.AppendLine();
                        context.ToolTipBuffer.AppendLine();
                        context.ToolTipBuffer.Append(ps.Description);
                    }
                    // The name, period and description are shown now, before the second request,
                    // so the user sees them while calendars load.
                    context.ApplyToolTipBuffer();

                    // The second request runs only after the first succeeded; its result appends
                    // to the same buffer, so nothing may clear it in between.
                    App.Engine.GetPublicCalendarByKeyAsync(ps.PublicCalendarKeys, delegate(AsyncEndedEventArgs<IList<CoolendarPublicApi.DataContracts.PublicCalendar>> e3)
                    {
                        context.BeginInvoke(delegate
                        {
                            // The key is checked again because it may have changed while the
                            // calendar request was pending.
                            if (!context.CheckKeyConsistency(requestedKey[0], GetKey(context.Target)))
                            {
                                return;
                            }
                            if (!context.CheckAsyncEndedArgs(e3))
                            {
                                return;
                            }

                            if (e3.Result.Any())
                            {
                                context.ToolTipBuffer.AppendLine();
                                context.ToolTipBuffer.AppendLine();

                                context.ToolTipBuffer.Append("[");
                                context.ToolTipBuffer.Append(Properties.Resources.N_PublicCalendar);
                                context.ToolTipBuffer.AppendLine("]");

                                // Calendar names are sorted and wrapped by
                                // AppendValuesWithSeparator at about 40 characters per line.
                                ToolTipServiceHelper.AppendValuesWithSeparator(context.ToolTipBuffer, e3.Result.OrderBy(p => p.Name), item => context.ToolTipBuffer.Append(item.Name));
                            }

                            var repeatString = ps.ToRepeatString();
                            if (!string.IsNullOrWhiteSpace(repeatString))
                            {
                                context.ToolTipBuffer.AppendLine();
                                context.ToolTipBuffer.AppendLine();

                                context.ToolTipBuffer.Append("[");
                                context.ToolTipBuffer.Append(Properties.Resources.N_Repeat);
                                context.ToolTipBuffer.AppendLine("]");
                                context.ToolTipBuffer.Append(repeatString);
                            }

                            context.ApplyToolTipBuffer();
                            // Succeed is called only on the final step; an earlier return through
                            // an abort has already called the callback.
                            context.Succeed();
                        },
                        System.Windows.Threading.DispatcherPriority.Loaded);
                    }, false);
                },
                System.Windows.Threading.DispatcherPriority.Loaded);
            }, false);
        }
    }
}
