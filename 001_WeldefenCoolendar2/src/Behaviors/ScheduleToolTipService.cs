/*
 * Attaches schedule tooltips to WPF elements through attached properties. Changing Key,
 * ActualStartDate or ActualEndDate creates a helper for the element on first change, then
 * invalidates its tooltip. The helper gets LoadToolTipAsync to build the text and Update to react
 * to change notifications. LoadToolTipAsync chains engine requests for the schedule, user setting,
 * owner, calendars, shared groups and users. Each continuation runs through the context and
 * re-checks that the element's Key still equals the key that started the chain. Every stage
 * appends to one buffer and re-applies it, so the tooltip fills in step by step until Succeed is
 * called at the end.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.Behaviors
{
    public static class ScheduleToolTipService
    {
        /// <summary>
        /// Forwards to ToPeriodText with the arguments reordered: isAllDay comes first here and
        /// last there. The loader passes the element's ActualStartDate and ActualEndDate rather
        /// than dates from the fetched schedule.
        /// </summary>
        public static string GetDisplayedPeriodText(bool isAllDay, System.DateTime startDate, System.DateTime endDate)
        {
            return Extensions.ToPeriodText(startDate, endDate, isAllDay);
        }

        /// <summary>
        /// Private attached slot holding the element's helper. ToolTipRelatedProperty_Changed fills
        /// it lazily and reads it back, so later property changes reuse the same helper instead of
        /// creating another.
        /// </summary>
        static readonly DependencyProperty HelperProperty = DependencyProperty.RegisterAttached("Helper", typeof(UpdatableToolTipServiceHelper), typeof(ScheduleToolTipService));
        static UpdatableToolTipServiceHelper GetHelper(FrameworkElement target)
        {
            return (UpdatableToolTipServiceHelper)target.GetValue(HelperProperty);
        }
        static void SetHelper(FrameworkElement target, UpdatableToolTipServiceHelper value)
        {
            target.SetValue(HelperProperty, value);
        }

        /// <summary>
        /// Schedule key the tooltip is built for. WPF calls the change callback only when the value
        /// actually changes, so nothing is set up until a key other than the default -1 is
        /// assigned. The loader reads this value both to start a request and to detect a change in
        /// the middle of the chain.
        /// </summary>
        public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached("Key", typeof(int), typeof(ScheduleToolTipService), new FrameworkPropertyMetadata(-1, ToolTipRelatedProperty_Changed));
        public static int GetKey(FrameworkElement target)
        {
            return (int)target.GetValue(KeyProperty);
        }
        public static void SetKey(FrameworkElement target, int value)
        {
            target.SetValue(KeyProperty, value);
        }

        /// <summary>
        /// Start shown in the period line. Changing it re-triggers the tooltip through the same
        /// callback as Key.
        /// </summary>
        public static readonly DependencyProperty ActualStartDateProperty = DependencyProperty.RegisterAttached("ActualStartDate", typeof(System.DateTime), typeof(ScheduleToolTipService), new FrameworkPropertyMetadata(System.DateTime.Now, ToolTipRelatedProperty_Changed));
        public static System.DateTime GetActualStartDate(FrameworkElement target)
        {
            return (System.DateTime)target.GetValue(ActualStartDateProperty);
        }
        public static void SetActualStartDate(FrameworkElement target, System.DateTime value)
        {
            target.SetValue(ActualStartDateProperty, value);
        }

        /// <summary>
        /// End shown in the period line, paired with ActualStartDate. Both are read when the
        /// user-setting stage runs, not when loading begins.
        /// </summary>
        public static readonly DependencyProperty ActualEndDateProperty = DependencyProperty.RegisterAttached("ActualEndDate", typeof(System.DateTime), typeof(ScheduleToolTipService), new FrameworkPropertyMetadata(DateTime.Now, ToolTipRelatedProperty_Changed));
        public static System.DateTime GetActualEndDate(FrameworkElement target)
        {
            return (System.DateTime)target.GetValue(ActualEndDateProperty);
        }
        public static void SetActualEndDate(FrameworkElement target, System.DateTime value)
        {
            target.SetValue(ActualEndDateProperty, value);
        }

        /// <summary>
        /// Shared change callback for all three attached properties; the cast requires them to be
        /// set only on FrameworkElement instances. The helper is created on the first change and
        /// stored, and each later change only calls InvalidateToolTip on that same helper.
        /// </summary>
        static void ToolTipRelatedProperty_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var target = (FrameworkElement)o;

            UpdatableToolTipServiceHelper helper = GetHelper(target);
            if (helper == null)
            {
                helper = new UpdatableToolTipServiceHelper(target, LoadToolTipAsync, Update);
                SetHelper(target, helper);
            }

            helper.InvalidateToolTip();
        }

        /// <summary>
        /// Builds the tooltip in stages, each started from the callback of the previous one and
        /// ending in the repeat text. Each continuation returns without further work when
        /// CheckKeyConsistency rejects requestedKey[0] against the current Key, or when
        /// CheckAsyncEndedArgs rejects the result. A stale or failed chain therefore stops at the
        /// stage it reached.
        /// </summary>
        static void LoadToolTipAsync(ToolTipServiceHelper sender, LoadToolTipAsyncContext context)
        {
            // The key is captured in a one-element array so it can be passed straight to the
            // key-collection requests and compared later against the element's current Key.
            var requestedKey = new[] { GetKey(context.Target) };
            App.Engine.GetScheduleByKeyAsync(requestedKey, (e2) =>
            {
                context.BeginInvoke(() =>
                {
                    // 바인딩 타깃의 Key가 변경되었다면 작업 중단
                    if (!context.CheckKeyConsistency(requestedKey[0], GetKey(context.Target)))
                        return;
                    // 예외 발생시 작업 중단
                    if (!context.CheckAsyncEndedArgs(e2))
                        return;
                    // 일정 정보를 찾지 못함
                    var schedule = e2.Result.FirstOrDefault(p => p.Key == requestedKey[0]);
                    // A successful response that lacks the requested key ends the chain through
                    // AbortByInvalidKey, and nothing after this point runs.
                    if (schedule == null)
                    {
                        context.AbortByInvalidKey("ScheduleKey", requestedKey[0]);
                        return;
                    }
                    // 일정
                    context.ToolTipBuffer.Append(schedule.Name);
                    // Applying right after the name lets the tooltip show the title before the
                    // remaining requests return.
                    context.ApplyToolTipBuffer();

                    #region 중요도&공휴일여부&기념일여부&사용자지정색
                    App.Engine.GetScheduleUserSettingAsync(requestedKey, (e3) =>
                    {
                        context.BeginInvoke(() =>
                        {
                            if (!context.CheckKeyConsistency(requestedKey[0], GetKey(context.Target)))
                                return;
                            if (!context.CheckAsyncEndedArgs(e3))
                                return;
                            // FirstOrDefault yields null when no setting matches, and that null is
                            // what GetActualIsImportant receives.
                            var scheduleUserSetting = e3.Result.FirstOrDefault(p => p.ScheduleKey == requestedKey[0]);
                            // 중요도
                            bool isImportant = schedule.GetActualIsImportant(scheduleUserSetting);
                            // The bracket is written only when at least one flag is set. The
                            // else-if gives holiday precedence over anniversary. With important,
                            // holiday and anniversary all true the text is " [" + N_Importance +
                            // ", " + N_Holiday + "]". With only anniversary true it is " [" +
                            // N_Anniversary + "]".
                            if (isImportant == true || schedule.IsAnniversary == true || schedule.IsHoliday == true)
                            {
                                context.ToolTipBuffer.Append(" [");
                                if (isImportant == true)
                                    context.ToolTipBuffer.Append(Weldefen.Coolendar2.Properties.Resources.N_Importance);
                                if (schedule.IsHoliday == true)
                                {
                                    if (isImportant == true)
                                        context.ToolTipBuffer.Append(", ");
                                    context.ToolTipBuffer.Append(Weldefen.Coolendar2.Properties.Resources.N_Holiday);
                                }
                                else if (schedule.IsAnniversary == true)
                                {
                                    if (isImportant == true)
                                        context.ToolTipBuffer.Append(", ");
                                    context.ToolTipBuffer.Append(Weldefen.Coolendar2.Properties.Resources.N_Anniversary);
                                }
                                context.ToolTipBuffer.Append("]");
                            }
                            // This line break ends the title line whether or not a bracket was
                            // added. The following AppendLine leaves a blank line before the
                            // period.
                            context.ToolTipBuffer.AppendLine();
                            // 시간
                            context.ToolTipBuffer.AppendLine();
                            // The period uses the element's attached dates together with the
                            // schedule's IsAllDay flag.
                            context.ToolTipBuffer.Append(GetDisplayedPeriodText(schedule.IsAllDay, GetActualStartDate(context.Target), GetActualEndDate(context.Target)));
                            // 설명
                            if (String.IsNullOrWhiteSpace(schedule.Description) == false)
                            {
                                // The description is set off by a blank line and skipped when it
                                // is null, empty or whitespace.
                                context.ToolTipBuffer.AppendLine();
                                context.ToolTipBuffer.AppendLine();
                                context.ToolTipBuffer.Append(schedule.Description);
                            }
                            // Applies the flags, period and description before the owner request
                            // goes out.
                            context.ApplyToolTipBuffer();

                            #region 소유자 & 캘린더 & 공유 & 반복
                            // 소유자 정보
                            App.Engine.GetUserByKeyAsync(new[] { schedule.OwnerKey }, (e4) =>
                            {
                                context.BeginInvoke(() =>
                                {
                                    if (!context.CheckKeyConsistency(requestedKey[0], GetKey(context.Target)))
                                        return;
                                    if (!context.CheckAsyncEndedArgs(e4))
                                        return;
                                    var owner = e4.Result.FirstOrDefault(p => p.Key == schedule.OwnerKey);
                                    // When the owner is not found, both id and name fall back to
                                    // the owner key's string, so key 42 shows as 42(42). A found
                                    // owner with a blank name shows only (id).
                                    string ownerId = (owner == null) ? schedule.OwnerKey.ToString() : owner.Id;
                                    string ownerName = (owner != null) ? owner.Name : schedule.OwnerKey.ToString();
                                    // The owner section is written only when the name or the id is
                                    // non-blank; the apply below runs either way.
                                    if (String.IsNullOrWhiteSpace(ownerName) == false || String.IsNullOrWhiteSpace(ownerId) == false)
                                    {
                                        context.ToolTipBuffer.AppendLine();
                                        context.ToolTipBuffer.AppendLine();
                                        context.ToolTipBuffer.Append("[");
                                        context.ToolTipBuffer.Append(Weldefen.Coolendar2.Properties.Resources.N_Owner);
                                        context.ToolTipBuffer.AppendLine("]");
                                        if (String.IsNullOrWhiteSpace(ownerName) == false)
                                            context.ToolTipBuffer.Append(ownerName);
                                        if (String.IsNullOrWhiteSpace(ownerId) == false)
                                        {
                                            context.ToolTipBuffer.Append("(");
                                            context.ToolTipBuffer.Append(ownerId);
                                            context.ToolTipBuffer.Append(")");
                                        }
                                    }
                                    // Applies the buffer whether or not an owner section was
                                    // written, then requests every key in the schedule's
                                    // CalendarKeys.
                                    context.ApplyToolTipBuffer();

                                    // 캘린더 정보
                                    App.Engine.GetCalendarByKeyAsync(schedule.CalendarKeys, (e5) =>
                                    {
                                        context.BeginInvoke(() =>
                                        {
                                            if (!context.CheckKeyConsistency(requestedKey[0], GetKey(context.Target)))
                                                return;
                                            if (!context.CheckAsyncEndedArgs(e5))
                                                return;
                                            // The calendar heading, the names sorted by Name and
                                            // this stage's apply are all skipped when no calendars
                                            // come back.
                                            if (e5.Result.Any())
                                            {
                                                context.ToolTipBuffer.AppendLine();
                                                context.ToolTipBuffer.AppendLine();
                                                context.ToolTipBuffer.Append("[");
                                                context.ToolTipBuffer.Append(Weldefen.Coolendar2.Properties.Resources.N_Calendar);
                                                context.ToolTipBuffer.AppendLine("]");
                                                ToolTipServiceHelper.AppendValuesWithSeparator(context.ToolTipBuffer, e5.Result.OrderBy(p => p.Name), (item) =>
                                                {
                                                    context.ToolTipBuffer.Append(item.Name);
                                                });
                                                context.ApplyToolTipBuffer();
                                            }

                                            // Final stage shared by both sharing branches. It
                                            // appends the repeat section when ToRepeatString is
                                            // non-blank, applies the buffer and calls Succeed.
                                            // This is the only call to Succeed, so any path that
                                            // returns early ends without it.
                                            Action addRepeatStringToToolTipNApplyNCallSuccessAction = () =>
                                            {
                                                string repeatString = schedule.ToRepeatString();
                                                if (String.IsNullOrWhiteSpace(repeatString) == false)
                                                {
                                                    context.ToolTipBuffer.AppendLine();
                                                    context.ToolTipBuffer.AppendLine();
                                                    context.ToolTipBuffer.Append("[");
                                                    context.ToolTipBuffer.Append(Weldefen.Coolendar2.Properties.Resources.N_Repeat);
                                                    context.ToolTipBuffer.AppendLine("]");
                                                    context.ToolTipBuffer.Append(repeatString);
                                                }
                                                context.ApplyToolTipBuffer();
                                                context.Succeed();
                                            };

                                            // 공유대상 정보
                                            if (schedule.SharedGroupKeys.Any() == false && schedule.SharedUserKeys.Any() == false)
                                            {
                                                // With no shared group or user keys, both sharing
                                                // requests are skipped and the chain goes straight
                                                // to the final stage.
                                                addRepeatStringToToolTipNApplyNCallSuccessAction();
                                            }
                                            else
                                            {
                                                // Groups are requested first and held in
                                                // sharedGroups so the user callback can combine both
                                                // lists. Users are requested even when
                                                // SharedGroupKeys is empty, as long as either key
                                                // list has entries.
                                                App.Engine.GetGroupByKeyAsync(schedule.SharedGroupKeys, (e6) =>
                                                {
                                                    context.BeginInvoke(() =>
                                                    {
                                                        if (!context.CheckKeyConsistency(requestedKey[0], GetKey(context.Target)))
                                                            return;
                                                        if (!context.CheckAsyncEndedArgs(e6))
                                                            return;
                                                        var sharedGroups = e6.Result;

                                                        App.Engine.GetUserByKeyAsync(schedule.SharedUserKeys, (e7) =>
                                                        {
                                                            context.BeginInvoke(() =>
                                                            {
                                                                if (!context.CheckKeyConsistency(requestedKey[0], GetKey(context.Target)))
                                                                    return;
                                                                if (!context.CheckAsyncEndedArgs(e7))
                                                                    return;
                                                                var sharedUsers = e7.Result;
                                                                // Keys were present but neither lookup returned
                                                                // anything, so the chain ends through Abort with the
                                                                // share-load failure message and never reaches
                                                                // Succeed.
                                                                if (!sharedGroups.Any() && !sharedUsers.Any())
                                                                {
                                                                    context.Abort(Weldefen.Coolendar2.Properties.Resources.ToolTipService_S_FailedToLoadScheduleShareInfo, false);
                                                                    return;
                                                                }
                                                                // Groups sort by Name, and users by Name then Id so
                                                                // users with the same name keep a fixed order.
                                                                // Groups are listed before users because of the
                                                                // Concat order.
                                                                sharedGroups = sharedGroups.OrderBy(p => p.Name).ToArray();
                                                                sharedUsers = sharedUsers.OrderBy(p => p.Name).ThenBy(p => p.Id).ToArray();
                                                                context.ToolTipBuffer.AppendLine();
                                                                context.ToolTipBuffer.AppendLine();
                                                                context.ToolTipBuffer.Append("[");
                                                                context.ToolTipBuffer.Append(Weldefen.Coolendar2.Properties.Resources.N_Share);
                                                                context.ToolTipBuffer.AppendLine("]");
                                                                ToolTipServiceHelper.AppendValuesWithSeparator(context.ToolTipBuffer, sharedGroups.Concat<CommunityItem>(sharedUsers), (item) =>
                                                                {
                                                                    // Items are told apart by runtime type. A Group
                                                                    // shows only its name; anything else is cast to User
                                                                    // and shown as Name(Id), so an item of another
                                                                    // CommunityItem type would throw here.
                                                                    if (item is Group)
                                                                    {
                                                                        var sharedGroup = (Group)item;
                                                                        context.ToolTipBuffer.Append(sharedGroup.Name);
                                                                    }
                                                                    else
                                                                    {
                                                                        var sharedUser = (User)item;
                                                                        context.ToolTipBuffer.Append(sharedUser.Name);
                                                                        context.ToolTipBuffer.Append("(");
                                                                        context.ToolTipBuffer.Append(sharedUser.Id);
                                                                        context.ToolTipBuffer.Append(")");
                                                                    }
                                                                });
                                                                addRepeatStringToToolTipNApplyNCallSuccessAction();
                                                            });
                                                        }, false);

                                                    });
                                                }, false);

                                            }

                                        });
                                    }, false);
                                });
                            }, false);
                            #endregion

                        });
                    }, false);
                    #endregion

                });
            }, false);

        }

        /// <summary>
        /// Change-notification handler given to every helper. Tags other than the four checked
        /// types return at once. The rest of the work is posted to the target's dispatcher, so Key
        /// is read on the element's thread.
        /// </summary>
        static void Update(UpdatableToolTipServiceHelper sender, StateType stateType, TagType tagType, object tag)
        {
            // 관련 태그가 아님
            if (tagType != TagType.ScheduleChanged &&
                tagType != TagType.ScheduleUserSettingChanged &&
                tagType != TagType.UserChanged &&
                tagType != TagType.GroupChanged)
                return;

            sender.Target.Dispatcher.BeginInvoke(() =>
            {
                int key = GetKey(sender.Target);
                // The tag is cast according to tagType, so the tag object must match that type. A
                // schedule change invalidates only when its Key equals the element's Key.
                if (tagType == TagType.ScheduleChanged)
                {
                    var targetTag = (ScheduleChangedTag)tag;
                    if (targetTag.Target.Key == key)
                        sender.InvalidateToolTip();
                }
                // User-setting changes are matched on ScheduleKey rather than Key.
                if (tagType == TagType.ScheduleUserSettingChanged)
                {
                    var targetTag = (ScheduleUserSettingChangedTag)tag;
                    if (targetTag.Target.ScheduleKey == key)
                        sender.InvalidateToolTip();
                }
                // Any user or group change invalidates this helper regardless of which user or
                // group changed.
                if (tagType == TagType.UserChanged || tagType == TagType.GroupChanged)
                {
                    // 사용자,그룹 변경사항을 일일히 찾기귀찮으므로 일단 설명글을 무조껀 갱신
                    sender.InvalidateToolTip();
                }
            });
        }
    }
}
