/*
 * Builds a calendar tooltip for any element that has the attached Key property set. Key_Changed
 * gives each element one helper, stored in a private attached property, and asks it to invalidate
 * the tooltip. LoadToolTipAsync then chains engine requests: calendar, user setting, owner, shared
 * groups, then shared users. Each callback hops back to the dispatcher at Loaded priority,
 * rechecks that the element's key still matches the one requested, and adds text to the shared
 * ToolTipBuffer. Update listens for calendar and user-setting change notifications and invalidates
 * the tooltip when they concern the element's current key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.Behaviors {
    public static class CalendarToolTipService {
        /// <summary>
        /// Private attached slot that holds the helper for one element, so every later key change
        /// reuses the helper created on the first change instead of building another.
        /// </summary>
        static readonly DependencyProperty HelperProperty = DependencyProperty.RegisterAttached("Helper", typeof(UpdatableToolTipServiceHelper), typeof(CalendarToolTipService));
        /// <summary>
        /// Defaults to -1, and WPF calls the callback only when the value actually changes. Setting
        /// -1 on an element that never had a key therefore creates no helper and loads nothing.
        /// </summary>
        public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached("Key", typeof(Int32), typeof(CalendarToolTipService), new FrameworkPropertyMetadata(-1, new PropertyChangedCallback(Key_Changed)));

        static UpdatableToolTipServiceHelper GetHelper(FrameworkElement target) {
            return (UpdatableToolTipServiceHelper)target.GetValue(CalendarToolTipService.HelperProperty);
        }

        static void SetHelper(FrameworkElement target, UpdatableToolTipServiceHelper value) {
            target.SetValue(CalendarToolTipService.HelperProperty, value);
        }

        public static Int32 GetKey(FrameworkElement target) {
            return (Int32)target.GetValue(CalendarToolTipService.KeyProperty);
        }

        public static void SetKey(FrameworkElement target, Int32 value) {
            target.SetValue(CalendarToolTipService.KeyProperty, value);
        }

        /// <summary>
        /// Creates the helper lazily on the first key change and registers the load and update
        /// callbacks with it. Every change, including the first, then invalidates the tooltip so
        /// its text is rebuilt for the new key.
        /// </summary>
        static void Key_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            var target = (FrameworkElement)o;
            var helper = CalendarToolTipService.GetHelper(target);
            if (helper == null) {
                helper = new UpdatableToolTipServiceHelper(target, CalendarToolTipService.LoadToolTipAsync, CalendarToolTipService.Update);
                CalendarToolTipService.SetHelper(target, helper);
            }
            helper.InvalidateToolTip();
        }

        /// <summary>
        /// The key is read once into requestedKey when loading starts. Each nested stage compares
        /// that value with the element's current key, so a result that arrives after the key
        /// changed is dropped without touching the buffer. The requests run strictly one after
        /// another, because each stage needs data from the one before it: the owner key and share
        /// lists come from the calendar response.
        /// </summary>
        static void LoadToolTipAsync(ToolTipServiceHelper sender, LoadToolTipAsyncContext context) {
            var requestedKey = new [] { CalendarToolTipService.GetKey(context.Target) };
            App.Engine.GetCalendarByKeyAsync(requestedKey, e2 => {
                context.BeginInvoke(() => {
                    // This guard, followed by the async-result check, opens every stage. Returning
                    // here ends the whole chain, because the later requests are only started from
                    // inside these callbacks.
                    if (!context.CheckKeyConsistency(requestedKey[0], CalendarToolTipService.GetKey(context.Target))) { return; }
                    if (!context.CheckAsyncEndedArgs(e2)) { return; }
                    // The lookup is by key rather than by position. An empty or non-matching
                    // response is reported as an invalid CalendarKey and stops the load before any
                    // text is written.
                    var calendar = e2.Result.FirstOrDefault(p => p.Key == requestedKey[0]);
                    if (calendar == null) {
                        context.AbortByInvalidKey("CalendarKey", requestedKey[0]);
                        return;
                    }
                    // The name is applied straight away, so the tooltip shows at least the
                    // calendar name while the remaining requests are still pending.
                    context.ToolTipBuffer.Append(calendar.Name);
                    context.ApplyToolTipBuffer();

                    App.Engine.GetCalendarUserSettingAsync(requestedKey, e3 => {
                        context.BeginInvoke(() => {
                            if (!context.CheckKeyConsistency(requestedKey[0], CalendarToolTipService.GetKey(context.Target))) { return; }
                            if (!context.CheckAsyncEndedArgs(e3)) { return; }
                            var userSetting = e3.Result.FirstOrDefault(p => p.CalendarKey == requestedKey[0]);
                            // A missing setting counts as in use. The disuse marker is added only
                            // when a setting exists and IsInUse is false; for example, the name
                            // then becomes "Name [" + N_Disuse + "]".
                            if (!(userSetting == null || userSetting.IsInUse)) {
                                context.ToolTipBuffer.Append(" [");
                                context.ToolTipBuffer.Append(Properties.Resources.N_Disuse);
                                context.ToolTipBuffer.Append("]");
                            }
                            // Two line breaks put a blank line between the name line and the
                            // description. A description made only of whitespace is skipped
                            // entirely.
                            if (!String.IsNullOrWhiteSpace(calendar.Description)) {
                                context.ToolTipBuffer.AppendLine();
                                context.ToolTipBuffer.AppendLine();
                                context.ToolTipBuffer.Append(calendar.Description);
                            }
                            context.ApplyToolTipBuffer();
                            // The owner is looked up by the OwnerKey captured from the first
                            // response. The earlier partial text is applied before this request,
                            // so it stays visible while the owner loads.
                            App.Engine.GetUserByKeyAsync(new [] { calendar.OwnerKey }, e4 => {
                                context.BeginInvoke(() => {
                                    if (!context.CheckKeyConsistency(requestedKey[0], CalendarToolTipService.GetKey(context.Target))) { return; }
                                    if (!context.CheckAsyncEndedArgs(e4)) { return; }
                                    var owner = e4.Result.FirstOrDefault(p => p.Key == calendar.OwnerKey);
                                    // When the owner is not found, both name and id fall back to
                                    // the key's string form. An OwnerKey of 42 then renders as
                                    // "42(42)" under the owner header.
                                    String ownerName = (owner == null) ? calendar.OwnerKey.ToString() : owner.Name;
                                    String ownerId = (owner == null) ? calendar.OwnerKey.ToString() : owner.Id;
                                    // The owner header is written when at least one of the two
                                    // values is non-blank. Each value is then appended only if it
                                    // is non-blank itself, so a blank id drops the parentheses.
                                    if (!String.IsNullOrWhiteSpace(ownerName) || !String.IsNullOrWhiteSpace(ownerId)) {
                                        context.ToolTipBuffer.AppendLine();
                                        context.ToolTipBuffer.AppendLine();
                                        context.ToolTipBuffer.Append("[");
                                        context.ToolTipBuffer.Append(Properties.Resources.N_Owner);
                                        context.ToolTipBuffer.AppendLine("]");
                                        if (!String.IsNullOrWhiteSpace(ownerName)) {
                                            context.ToolTipBuffer.Append(ownerName);
                                        }
                                        if (!String.IsNullOrWhiteSpace(ownerId)) {
                                            context.ToolTipBuffer.Append("(");
                                            context.ToolTipBuffer.Append(ownerId);
                                            context.ToolTipBuffer.Append(")");
                                        }
                                    }
                                    context.ApplyToolTipBuffer();
                                    // A calendar with no shared groups and no shared users
                                    // finishes here, skipping both share requests.
                                    if (!calendar.SharedGroups.Any() && !calendar.SharedUsers.Any()) {
                                        context.Succeed();
                                        return;
                                    }
                                    // The group request is made whenever anything is shared. If
                                    // only users are shared, it is sent with an empty key array.
                                    App.Engine.GetGroupByKeyAsync(calendar.SharedGroups.Select(p => p.GroupKey).ToArray(), e5 => {
                                        context.BeginInvoke(() => {
                                            if (!context.CheckKeyConsistency(requestedKey[0], CalendarToolTipService.GetKey(context.Target))) { return; }
                                            if (!context.CheckAsyncEndedArgs(e5)) { return; }
                                            var sharedGroups = e5.Result;
                                            App.Engine.GetUserByKeyAsync(calendar.SharedUsers.Select(p => p.UserKey).ToArray(), e6 => {
                                                context.BeginInvoke(() => {
                                                    if (!context.CheckKeyConsistency(requestedKey[0], CalendarToolTipService.GetKey(context.Target))) { return; }
                                                    if (!context.CheckAsyncEndedArgs(e6)) { return; }
                                                    var sharedUsers = e6.Result;

                                                    // Something is shared, yet neither lookup returned
                                                    // anything. This is reported as a share-info load
                                                    // failure instead of silently omitting the sections.
                                                    if (!sharedGroups.Any() && !sharedUsers.Any()) {
                                                        context.Abort(Properties.Resources.ToolTipService_S_FailedToLoadCalendarShareInfo, false);
                                                        return;
                                                    }

                                                    // Shares are split on the Create flag. Any share
                                                    // whose authority includes Create is listed as
                                                    // read-write, and all others as read-only. Shares
                                                    // whose key is missing from the lookup results are
                                                    // skipped without error.
                                                    IList<Group> readWriteAuthorityGroups = new List<Group>();
                                                    IList<Group> readAuthorityGroups = new List<Group>();
                                                    foreach (var calendarSharedGroup in calendar.SharedGroups) {
                                                        var group = sharedGroups.FirstOrDefault(p => p.Key == calendarSharedGroup.GroupKey);
                                                        if (group != null) {
                                                            // This is a bitwise test, so an authority that
                                                            // combines Create with other flags still counts as
                                                            // read-write.
                                                            if ((calendarSharedGroup.Authority & Authority.Create) == Authority.Create) {
                                                                readWriteAuthorityGroups.Add(group);
                                                            } else {
                                                                readAuthorityGroups.Add(group);
                                                            }
                                                        }
                                                    }
                                                    IList<User> readWriteAuthorityUsers = new List<User>();
                                                    IList<User> readAuthorityUsers = new List<User>();
                                                    // Users are partitioned with the same Create test as
                                                    // groups, matching each share to the fetched users
                                                    // by UserKey.
                                                    foreach (var calendarSharedUser in calendar.SharedUsers) {
                                                        var user = sharedUsers.FirstOrDefault(p => p.Key == calendarSharedUser.UserKey);
                                                        if (user != null) {
                                                            if ((calendarSharedUser.Authority & Authority.Create) == Authority.Create) {
                                                                readWriteAuthorityUsers.Add(user);
                                                            } else {
                                                                readAuthorityUsers.Add(user);
                                                            }
                                                        }
                                                    }

                                                    // Groups are sorted by name. Users are sorted by
                                                    // name and then by id, so users with the same name
                                                    // keep a stable order. The lists are replaced with
                                                    // sorted arrays, which are only read from here on.
                                                    readWriteAuthorityGroups = readWriteAuthorityGroups.OrderBy(p => p.Name).ToArray();
                                                    readAuthorityGroups = readAuthorityGroups.OrderBy(p => p.Name).ToArray();
                                                    readWriteAuthorityUsers = readWriteAuthorityUsers.OrderBy(p => p.Name).ThenBy(p => p.Id).ToArray();
                                                    readAuthorityUsers = readAuthorityUsers.OrderBy(p => p.Name).ThenBy(p => p.Id).ToArray();

                                                    if (readWriteAuthorityGroups.Any() || readWriteAuthorityUsers.Any()) {
                                                        // The blank-line separator is added only when text
                                                        // already exists, so a section never begins with
                                                        // empty lines.
                                                        if (context.ToolTipBuffer.Length > 0) {
                                                            context.ToolTipBuffer.AppendLine();
                                                            context.ToolTipBuffer.AppendLine();
                                                        }
                                                        context.ToolTipBuffer.Append("[");
                                                        context.ToolTipBuffer.Append(Properties.Resources.N_ReadWriteAuthority);
                                                        context.ToolTipBuffer.AppendLine("]");
                                                        // Groups come first, then users. The callback writes
                                                        // one item into the buffer: a group as its name, and
                                                        // a user as "Name(Id)". Any item that is not a Group
                                                        // is cast to User.
                                                        ToolTipServiceHelper.AppendValuesWithSeparator(context.ToolTipBuffer, readWriteAuthorityGroups.Concat<CommunityItem>(readWriteAuthorityUsers), item => {
                                                            var @group = item as Group;
                                                            if (@group != null) {
                                                                context.ToolTipBuffer.Append(@group.Name);
                                                            } else {
                                                                var user = (User)item;
                                                                context.ToolTipBuffer.Append(user.Name);
                                                                context.ToolTipBuffer.Append("(");
                                                                context.ToolTipBuffer.Append(user.Id);
                                                                context.ToolTipBuffer.Append(")");
                                                            }
                                                        });
                                                    }
                                                    // The read-only section follows the same layout as
                                                    // the read-write one and appears only when it has at
                                                    // least one entry.
                                                    if (readAuthorityGroups.Any() || readAuthorityUsers.Any()) {
                                                        if (context.ToolTipBuffer.Length > 0) {
                                                            context.ToolTipBuffer.AppendLine();
                                                            context.ToolTipBuffer.AppendLine();
                                                        }
                                                        context.ToolTipBuffer.Append("[");
                                                        context.ToolTipBuffer.Append(Properties.Resources.N_ReadAuthority);
                                                        context.ToolTipBuffer.AppendLine("] ");
                                                        ToolTipServiceHelper.AppendValuesWithSeparator(context.ToolTipBuffer, readAuthorityGroups.Concat<CommunityItem>(readAuthorityUsers), item => {
                                                            var @group = item as Group;
                                                            if (@group != null) {
                                                                context.ToolTipBuffer.Append(@group.Name);
                                                            } else {
                                                                var user = (User)item;
                                                                context.ToolTipBuffer.Append(user.Name);
                                                                context.ToolTipBuffer.Append("(");
                                                                context.ToolTipBuffer.Append(user.Id);
                                                                context.ToolTipBuffer.Append(")");
                                                            }
                                                        });
                                                    }
                                                    // The final apply publishes both share sections.
                                                    // Succeed is reached only on this path or through
                                                    // the early exit when nothing is shared.
                                                    context.ApplyToolTipBuffer();
                                                    context.Succeed();
                                                }, System.Windows.Threading.DispatcherPriority.Loaded);
                                            });
                                        }, System.Windows.Threading.DispatcherPriority.Loaded);
                                    });
                                }, System.Windows.Threading.DispatcherPriority.Loaded);
                            });
                        }, System.Windows.Threading.DispatcherPriority.Loaded);
                    });
                }, System.Windows.Threading.DispatcherPriority.Loaded);
            });
        }

        /// <summary>
        /// Runs for every change notification the helper receives but reacts only to the two
        /// calendar-related tag types. The check moves to the target's dispatcher so the element's
        /// key is read on its own thread at the moment of handling.
        /// </summary>
        static void Update(UpdatableToolTipServiceHelper sender, StateType stateType, TagType tagType, Object tag) {
            if (tagType == TagType.CalendarChanged || tagType == TagType.CalendarUserSettingChanged) {
                sender.Target.Dispatcher.BeginInvoke(new Action(() => {
                    var key = CalendarToolTipService.GetKey(sender.Target);
                    // A calendar change matches on the calendar's Key, and a user-setting change
                    // matches on its CalendarKey. A notification about another calendar leaves the
                    // tooltip untouched.
                    if (tagType == TagType.CalendarChanged) {
                        var @t = (CalendarChangedTag)tag;
                        if (@t.Target.Key == key) {
                            sender.InvalidateToolTip();
                        }
                    }
                    if (tagType == TagType.CalendarUserSettingChanged) {
                        var @t = (CalendarUserSettingChangedTag)tag;
                        if (@t.Target.CalendarKey == key) {
                            sender.InvalidateToolTip();
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }
    }
}
