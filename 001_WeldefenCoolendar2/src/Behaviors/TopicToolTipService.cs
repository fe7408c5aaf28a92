/*
 * Builds a tooltip for a calendar topic from values set on a WPF element as attached properties:
 * type, name, flags, dates, description, repeat text and shared user keys. Every one of these
 * properties uses the same change callback, which creates one helper per element on first use and
 * invalidates it, so a change to any value rebuilds the whole text. LoadToolTipAsync builds the
 * text from the attached values and calls the engine only when user keys are present, to fetch
 * names. On both paths the repeat section is appended last, in the one place that applies the
 * final text and reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Weldefen.Coolendar2;
using Weldefen.Coolendar2.Controls;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.Behaviors
{
    public static class TopicToolTipService
    {
        /// <summary>
        /// Private per-element slot for the helper. A plain helper is used here, so the text
        /// changes only when one of the attached values changes.
        /// </summary>
        private static readonly DependencyProperty HelperProperty
            = DependencyProperty.RegisterAttached("Helper", typeof(ToolTipServiceHelper), typeof(TopicToolTipService));

        private static ToolTipServiceHelper GetHelper(FrameworkElement target)
        {
            return (ToolTipServiceHelper)target.GetValue(HelperProperty);
        }

        private static void SetHelper(FrameworkElement target, ToolTipServiceHelper value)
        {
            target.SetValue(HelperProperty, value);
        }

        /// <summary>
        /// With the NonSpecified default, the callback runs only when a different type is set.
        /// </summary>
        public static readonly DependencyProperty TopicTypeProperty =
            DependencyProperty.RegisterAttached(
                "TopicType",
                typeof (TopicType),
                typeof (TopicToolTipService),
                new FrameworkPropertyMetadata(TopicType.NonSpecified, ToolTipRelatedProperty_Changed));

        public static TopicType GetTopicType(FrameworkElement target)
        {
            return (TopicType)target.GetValue(TopicTypeProperty);
        }

        public static void SetTopicType(FrameworkElement target, TopicType value)
        {
            target.SetValue(TopicTypeProperty, value);
        }

        /// <summary>
        /// The list is stored by reference. The callback runs only when a different list is
        /// assigned, so adding keys to the same list instance raises no change.
        /// </summary>
        public static readonly DependencyProperty UserKeysProperty =
            DependencyProperty.RegisterAttached(
                "UserKeys",
                typeof(IList<int>),
                typeof(TopicToolTipService),
                new FrameworkPropertyMetadata(null, ToolTipRelatedProperty_Changed));

        public static IList<int> GetUserKeys(FrameworkElement target)
        {
            return (IList<int>)target.GetValue(UserKeysProperty);
        }

        public static void SetUserKeys(FrameworkElement target, IList<int> value)
        {
            target.SetValue(UserKeysProperty, value);
        }

        /// <summary>
        /// The DateTime.Now default is evaluated once, when the property is registered, so every
        /// element that never sets this value shares that one moment.
        /// </summary>
        public static readonly DependencyProperty KeyDateProperty =
            DependencyProperty.RegisterAttached(
                "KeyDate",
                typeof(DateTime),
                typeof(TopicToolTipService),
                new FrameworkPropertyMetadata(DateTime.Now, ToolTipRelatedProperty_Changed));

        public static DateTime GetKeyDate(FrameworkElement target)
        {
            return (DateTime)target.GetValue(KeyDateProperty);
        }

        public static void SetKeyDate(FrameworkElement target, DateTime value)
        {
            target.SetValue(KeyDateProperty, value);
        }

        /// <summary>
        /// Same registration-time default as KeyDate. This is the start of the displayed period and
        /// the year used in the join-date count.
        /// </summary>
        public static readonly DependencyProperty ActualStartDateProperty =
            DependencyProperty.RegisterAttached(
                "ActualStartDate",
                typeof(DateTime),
                typeof(TopicToolTipService),
                new FrameworkPropertyMetadata(DateTime.Now, ToolTipRelatedProperty_Changed));

        public static DateTime GetActualStartDate(FrameworkElement target)
        {
            return (DateTime)target.GetValue(ActualStartDateProperty);
        }

        public static void SetActualStartDate(FrameworkElement target, DateTime value)
        {
            target.SetValue(ActualStartDateProperty, value);
        }

        /// <summary>
        /// End of the displayed period; the join-date case does not use it.
        /// </summary>
        public static readonly DependencyProperty ActualEndDateProperty =
            DependencyProperty.RegisterAttached(
                "ActualEndDate",
                typeof(DateTime),
                typeof(TopicToolTipService),
                new FrameworkPropertyMetadata(DateTime.Now, ToolTipRelatedProperty_Changed));

        public static DateTime GetActualEndDate(FrameworkElement target)
        {
            return (DateTime)target.GetValue(ActualEndDateProperty);
        }

        public static void SetActualEndDate(FrameworkElement target, DateTime value)
        {
            target.SetValue(ActualEndDateProperty, value);
        }

        /// <summary>
        /// A null, empty or whitespace-only name is left out of the text.
        /// </summary>
        public static readonly DependencyProperty TopicNameProperty =
            DependencyProperty.RegisterAttached(
                "TopicName",
                typeof(string),
                typeof(TopicToolTipService),
                new FrameworkPropertyMetadata(null, ToolTipRelatedProperty_Changed));

        public static string GetTopicName(FrameworkElement target)
        {
            return (string)target.GetValue(TopicNameProperty);
        }

        public static void SetTopicName(FrameworkElement target, string value)
        {
            target.SetValue(TopicNameProperty, value);
        }

        /// <summary>
        /// Shown in its own paragraph, and only when not blank.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.RegisterAttached(
                "Description",
                typeof(string),
                typeof(TopicToolTipService),
                new FrameworkPropertyMetadata(null, ToolTipRelatedProperty_Changed));

        public static string GetDescription(FrameworkElement target)
        {
            return (string)target.GetValue(DescriptionProperty);
        }

        public static void SetDescription(FrameworkElement target, string value)
        {
            target.SetValue(DescriptionProperty, value);
        }

        /// <summary>
        /// Passed to the period text only; the join-date case ignores it.
        /// </summary>
        public static readonly DependencyProperty IsAllDayProperty =
            DependencyProperty.RegisterAttached(
                "IsAllDay",
                typeof(bool),
                typeof(TopicToolTipService),
                new FrameworkPropertyMetadata(false, ToolTipRelatedProperty_Changed));

        public static bool GetIsAllDay(FrameworkElement target)
        {
            return (bool)target.GetValue(IsAllDayProperty);
        }

        public static void SetIsAllDay(FrameworkElement target, bool value)
        {
            target.SetValue(IsAllDayProperty, value);
        }

        /// <summary>
        /// Appears in the flag bracket only when IsHoliday is false, because holiday takes
        /// precedence.
        /// </summary>
        public static readonly DependencyProperty IsAnniversaryProperty =
            DependencyProperty.RegisterAttached(
                "IsAnniversary",
                typeof(bool),
                typeof(TopicToolTipService),
                new FrameworkPropertyMetadata(false, ToolTipRelatedProperty_Changed));

        public static bool GetIsAnniversary(FrameworkElement target)
        {
            return (bool)target.GetValue(IsAnniversaryProperty);
        }

        public static void SetIsAnniversary(FrameworkElement target, bool value)
        {
            target.SetValue(IsAnniversaryProperty, value);
        }

        public static readonly DependencyProperty IsHolidayProperty =
            DependencyProperty.RegisterAttached(
                "IsHoliday",
                typeof(bool),
                typeof(TopicToolTipService),
                new FrameworkPropertyMetadata(false, ToolTipRelatedProperty_Changed));

        public static bool GetIsHoliday(FrameworkElement target)
        {
            return (bool)target.GetValue(IsHolidayProperty);
        }

        public static void SetIsHoliday(FrameworkElement target, bool value)
        {
            target.SetValue(IsHolidayProperty, value);
        }

        public static readonly DependencyProperty IsImportantProperty =
            DependencyProperty.RegisterAttached(
                "IsImportant",
                typeof(bool),
                typeof(TopicToolTipService),
                new FrameworkPropertyMetadata(false, ToolTipRelatedProperty_Changed));

        public static bool GetIsImportant(FrameworkElement target)
        {
            return (bool)target.GetValue(IsImportantProperty);
        }

        public static void SetIsImportant(FrameworkElement target, bool value)
        {
            target.SetValue(IsImportantProperty, value);
        }

        /// <summary>
        /// Free text shown at the end of the tooltip under a bracketed Repeat heading, when not
        /// blank.
        /// </summary>
        public static readonly DependencyProperty RepeatStringProperty =
            DependencyProperty.RegisterAttached(
                "RepeatString",
                typeof(string),
                typeof(TopicToolTipService),
                new FrameworkPropertyMetadata(null, ToolTipRelatedProperty_Changed));

        public static string GetRepeatString(FrameworkElement target)
        {
            return (string)target.GetValue(RepeatStringProperty);
        }

        public static void SetRepeatString(FrameworkElement target, string value)
        {
            target.SetValue(RepeatStringProperty, value);
        }

        /// <summary>
        /// Shared callback for every attached property. The first change on an element creates and
        /// stores the helper, and every change invalidates it, so setting two properties in a row
        /// invalidates twice.
        /// </summary>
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
            // Topic Type
            var topicType = TopicToolTipService.GetTopicType(context.Target);
            // The type always opens the text in brackets, even for NonSpecified, using its
            // localized string.
            context.ToolTipBuffer.Append("[");
            context.ToolTipBuffer.Append(topicType.ToLocalizedString());
            context.ToolTipBuffer.Append("]");

            // Topic Name
            var topicName = GetTopicName(context.Target);
            if (string.IsNullOrWhiteSpace(topicName) == false)
            {
                context.ToolTipBuffer.Append(" ");
                context.ToolTipBuffer.Append(topicName);
            }

            // Important | Anniversary | Holiday
            var isImportant = GetIsImportant(context.Target);
            var isAnniversary = GetIsAnniversary(context.Target);
            var isHoliday = GetIsHoliday(context.Target);
            // Flags share one bracket, with importance first. Holiday wins over anniversary, so
            // important plus anniversary plus holiday gives "[Importance, Holiday]" with the
            // resource texts, and anniversary alone gives "[Anniversary]".
            if (isImportant || isAnniversary || isHoliday)
            {
                context.ToolTipBuffer.Append(" [");
                if (isImportant)
                    context.ToolTipBuffer.Append(Properties.Resources.N_Importance);
                if (isHoliday)
                {
                    if (isImportant)
                        context.ToolTipBuffer.Append(", ");
                    context.ToolTipBuffer.Append(Properties.Resources.N_Holiday);
                }
                else if (isAnniversary)
                {
                    if (isImportant)
                        context.ToolTipBuffer.Append(", ");
                    context.ToolTipBuffer.Append(Properties.Resources.N_Anniversary);
                }
                context.ToolTipBuffer.Append("]");
            }

            // KeyDate, ActualStartDate, ActualEndDate, IsAllDay + Description
            var keyDate = GetKeyDate(context.Target);
            var actualStartDate = GetActualStartDate(context.Target);
            var actualEndDate = GetActualEndDate(context.Target);
            var isAllDay = GetIsAllDay(context.Target);

            // A blank line always separates the header from the date section.
            context.ToolTipBuffer.AppendLine();
            context.ToolTipBuffer.AppendLine();
            switch (topicType)
            {
                case TopicType.JoinDate:
                    // The format receives the key date as argument 0 and a whole-year count as
                    // argument 1. The count uses years only, so a key date in year Y and a start
                    // in year Y+5 give 5 whatever the months and days are.
                    context.ToolTipBuffer.AppendFormat(
                        Properties.Resources.TopicToolTipService_ToolTip_JoinDate_Format,
                        keyDate, actualStartDate.Year - keyDate.Year);
                    break;

                default:
                    // Every other type shows the period that ScheduleToolTipService builds from
                    // the all-day flag, the start and the end.
                    context.ToolTipBuffer.Append(ScheduleToolTipService.GetDisplayedPeriodText(isAllDay, actualStartDate, actualEndDate));
                    break;
            }

            var description = GetDescription(context.Target);
            if (string.IsNullOrWhiteSpace(description) == false)
            {
                context.ToolTipBuffer.AppendLine();
                context.ToolTipBuffer.AppendLine();
                context.ToolTipBuffer.Append(description);
            }

            // Repeat
            var repeatString = GetRepeatString(context.Target);
            // Holds the closing steps: the repeat section, applying the buffer, and Succeed. The
            // path without users and the path after users load both end this way, so the repeat
            // section always comes after the user list.
            Action addRepeatStringToToolTipNApplyNCallSuccessAction = () =>
                {
                    if (string.IsNullOrWhiteSpace(repeatString) == false)
                    {
                        context.ToolTipBuffer.AppendLine();
                        context.ToolTipBuffer.AppendLine();
                        context.ToolTipBuffer.Append("[");
                        context.ToolTipBuffer.Append(Properties.Resources.N_Repeat);
                        context.ToolTipBuffer.AppendLine("]");
                        context.ToolTipBuffer.Append(repeatString);
                    }

                    context.ApplyToolTipBuffer();
                    context.Succeed();
                };

            // Users
            var userKeys = GetUserKeys(context.Target);
            // With null or empty user keys, no request is made and the tooltip completes
            // synchronously.
            if (userKeys == null || userKeys.Any() == false)
            {
                addRepeatStringToToolTipNApplyNCallSuccessAction();
                return;
            }

            // The text built so far is applied before the request is sent. The user section is
            // appended to the same buffer when the reply arrives.
            context.ApplyToolTipBuffer();
            App.Engine.GetUserByKeyAsync(userKeys, e2 => context.BeginInvoke(() =>
            {
                // Only the async result is checked before the user section is added; this callback
                // does not compare keys.
                if (context.CheckAsyncEndedArgs(e2) == false) return;

                // A reply with no users at all aborts with the share-info failure message instead
                // of showing an empty user section.
                if (e2.Result.Any() == false)
                {
                    context.Abort(Properties.Resources.ToolTipService_S_FailedToLoadTopicShareInfo);
                    return;
                }

                context.ToolTipBuffer.AppendLine();
                context.ToolTipBuffer.AppendLine();
                context.ToolTipBuffer.Append("[");
                context.ToolTipBuffer.Append(Properties.Resources.N_User);
                context.ToolTipBuffer.AppendLine("]");
                // Users are sorted by name, with ties ordered by Id. Each entry is written as
                // Name(Id) between the helper's separators.
                ToolTipServiceHelper.AppendValuesWithSeparator(context.ToolTipBuffer, e2.Result.OrderBy(p => p.Name).ThenBy(p => p.Id), item =>
                {
                    context.ToolTipBuffer.Append(item.Name);
                    context.ToolTipBuffer.Append("(");
                    context.ToolTipBuffer.Append(item.Id);
                    context.ToolTipBuffer.Append(")");
                });
                addRepeatStringToToolTipNApplyNCallSuccessAction();
            }), false);
        }
    }
}
