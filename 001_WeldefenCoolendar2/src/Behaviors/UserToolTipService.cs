/*
 * Shows a tooltip for a user identified by an integer key attached to a WPF element, built in two
 * stages. Setting the key creates and stores one helper per element on first use and invalidates
 * it. On load, the first request fetches the user and applies a header with flags, name and Id.
 * The second request fetches the user's standings, then the groups, ranks and description are
 * appended and success is reported. Each stage's reply is checked against the element's current
 * key, so a reply for a key that has since changed is dropped.
 */
using System.Linq;
using System.Windows;
using Weldefen.Coolendar2;
using Weldefen.Coolendar2.Controls;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.Behaviors
{
    public static class UserToolTipService
    {
        /// <summary>
        /// Private per-element slot for the helper, so later key changes reuse the same helper.
        /// </summary>
        private static readonly DependencyProperty HelperProperty
            = DependencyProperty.RegisterAttached("Helper", typeof(ToolTipServiceHelper), typeof(UserToolTipService));

        private static ToolTipServiceHelper GetHelper(FrameworkElement target)
        {
            return (ToolTipServiceHelper)target.GetValue(HelperProperty);
        }

        private static void SetHelper(FrameworkElement target, ToolTipServiceHelper value)
        {
            target.SetValue(HelperProperty, value);
        }

        /// <summary>
        /// With the default of -1, only setting a different key triggers a load.
        /// </summary>
        public static readonly DependencyProperty KeyProperty
            = DependencyProperty.RegisterAttached("Key", typeof(int), typeof(UserToolTipService), new FrameworkPropertyMetadata(-1, Key_Changed));

        public static int GetKey(FrameworkElement target)
        {
            return (int)target.GetValue(KeyProperty);
        }

        public static void SetKey(FrameworkElement target, int value)
        {
            target.SetValue(KeyProperty, value);
        }

        private static void Key_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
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
            // One-element array used as the argument for both requests and as the key that both
            // replies are checked against.
            var requestedKey = new[] { GetKey(context.Target) };
            App.Engine.GetUserByKeyAsync(requestedKey, e2 => context.BeginInvoke(() =>
            {
                if (context.CheckKeyConsistency(requestedKey[0], GetKey(context.Target)) == false) return;
                if (context.CheckAsyncEndedArgs(e2) == false) return;

                // The user is searched by key in the result; if none matches, loading aborts with
                // the requested key reported as invalid.
                var user = e2.Result.FirstOrDefault(p => p.Key == requestedKey[0]);
                if (user == null)
                {
                    context.AbortByInvalidKey("UserKey", requestedKey[0]);
                    return;
                }

                // Flags share one bracket followed by a space. Admin and unavailable gives
                // "[Admin, Unavailable] " with the resource texts, and an available non-admin user
                // gets no bracket.
                if (user.IsAdmin || user.IsAvailable == false)
                {
                    context.ToolTipBuffer.Append("[");
                    if (user.IsAdmin && user.IsAvailable == false)
                    {
                        context.ToolTipBuffer.Append(Properties.Resources.N_Admin);
                        context.ToolTipBuffer.Append(", ");
                        context.ToolTipBuffer.Append(Properties.Resources.N_UnavailableUser);
                    }
                    else if (user.IsAdmin)
                        context.ToolTipBuffer.Append(Properties.Resources.N_Admin);
                    else
                        context.ToolTipBuffer.Append(Properties.Resources.N_UnavailableUser);
                    context.ToolTipBuffer.Append("] ");
                }

                // A blank name falls back to the key, so key 42 with a blank name shows "42".
                if (string.IsNullOrWhiteSpace(user.Name) == false)
                    context.ToolTipBuffer.Append(user.Name);
                else
                    context.ToolTipBuffer.Append(requestedKey[0].ToString());

                if (string.IsNullOrWhiteSpace(user.Id) == false)
                {
                    context.ToolTipBuffer.Append("(");
                    context.ToolTipBuffer.Append(user.Id);
                    context.ToolTipBuffer.Append(")");
                }

                // The header is applied as soon as the user is known; the standings stage then
                // appends to the same buffer.
                context.ApplyToolTipBuffer();

                App.Engine.GetUserExpandedStandingAsync(requestedKey, e3 => context.BeginInvoke(() =>
                {
                    // The key is checked again because it may change between the two replies.
                    if (context.CheckKeyConsistency(requestedKey[0], GetKey(context.Target)) == false) return;
                    if (context.CheckAsyncEndedArgs(e3) == false) return;

                    var userExpandedStanding = e3.Result.FirstOrDefault(p => p.UserKey == requestedKey[0]);
                    if (userExpandedStanding != null && userExpandedStanding.Standings.Count > 0)
                    {
                        // Standings sort by Priority, highest first, then by the name of the last
                        // group in the path, then by the last rank name. A standing with no
                        // RankPath sorts by null, which comes before any name.
                        var orderedUserStandings = userExpandedStanding.Standings
                            .OrderByDescending(p => p.Priority)
                            .ThenBy(p => p.GroupPath.Last().Name)
                            .ThenBy(p => p.RankPath == null ? null : p.RankPath.Last().Name);

                        context.ToolTipBuffer.AppendLine();
                        context.ToolTipBuffer.AppendLine(); // 이거 두개 해야..

                        // Each standing becomes one line: the group names joined with " > ", then
                        // the last rank in parentheses when present, then a line break.
                        foreach (var standing in orderedUserStandings)
                        {
                            foreach (var group in standing.GroupPath)
                            {
                                if (group != standing.GroupPath[0])
                                    context.ToolTipBuffer.Append(" > ");
                                context.ToolTipBuffer.Append(group.Name);
                            }

                            if (standing.RankPath != null)
                            {
                                context.ToolTipBuffer.Append("(");
                                context.ToolTipBuffer.Append(standing.RankPath.Last().Name);
                                context.ToolTipBuffer.Append(")");
                            }

                            context.ToolTipBuffer.AppendLine();
                        }
                        // RTrim runs after the loop, whose last line also ends with a line break.
                        context.ToolTipBuffer.RTrim();
                    }

                    // The description gets its own paragraph even when no standings were found.
                    if (string.IsNullOrWhiteSpace(user.Description) == false)
                    {
                        context.ToolTipBuffer.AppendLine();
                        context.ToolTipBuffer.AppendLine();
                        context.ToolTipBuffer.Append(user.Description);
                    }

                    context.ApplyToolTipBuffer();
                    // Succeed is called only here, after both requests have returned.
                    context.Succeed();
                }), false);
            }), false);
        }
    }
}
