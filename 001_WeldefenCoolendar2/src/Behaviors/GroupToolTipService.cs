/*
 * Gives WPF elements that show a group a tooltip which is loaded only when it is needed. The first
 * time Key or IsAllGroup changes on an element, a ToolTipServiceHelper is created for it and kept
 * in a private attached property, and the tooltip is marked stale. When the tooltip next opens,
 * the helper calls LoadToolTipAsync. That method either shows a fixed all-groups text, or fetches
 * the group's path and then the group itself from App.Engine in two chained requests. Each
 * response is handed to the target's dispatcher, checked against the element's current Key and the
 * request's success, and written into the context's shared buffer. The loader finishes through the
 * context with Succeed or an abort, which tells the helper whether to reload on the next opening.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Weldefen.Coolendar2Api.Client;

namespace Weldefen.Coolendar2.Behaviors
{
    /// <summary>
    /// 그룹의 툴팁에 관한 1차 첨부된 프로퍼티들과 그것들의 static 메서드들을 포함하고 있다.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    public static class GroupToolTipService
    {
        /// <summary>
        /// Holds the element's own helper, so each element gets one helper, created lazily by the
        /// change callback; because it is private, markup cannot set it.
        /// </summary>
        private static readonly DependencyProperty HelperProperty = DependencyProperty.RegisterAttached("Helper", typeof(ToolTipServiceHelper), typeof(GroupToolTipService));
        /// <summary>
        /// 1차 첨부된 프로퍼티 Key를 나타낸다. 읽고 쓰기가 가능하며 이 필드는 <c>DependencyProperty</c> 개체이다.
        /// </summary>
        public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached("Key", typeof(int), typeof(GroupToolTipService), new FrameworkPropertyMetadata(-1, ToolTipRelatedProperty_Changed));
        /// <summary>
        /// 1차 첨부된 프로퍼티 IsAllGroup을 나타낸다. 읽고 쓰기가 가능하며 이 필드는 <c>DependencyProperty</c> 개체이다.
        /// </summary>
        public static readonly DependencyProperty IsAllGroupProperty = DependencyProperty.RegisterAttached("IsAllGroup", typeof(bool), typeof(GroupToolTipService), new FrameworkPropertyMetadata(false, ToolTipRelatedProperty_Changed));

        /// <summary>
        /// Returns null until ToolTipRelatedProperty_Changed has run once for this element.
        /// </summary>
        private static ToolTipServiceHelper GetHelper(FrameworkElement target)
        {
            return (ToolTipServiceHelper)target.GetValue(HelperProperty);
        }

        private static void SetHelper(FrameworkElement target, ToolTipServiceHelper value)
        {
            target.SetValue(HelperProperty, value);
        }

        /// <summary>
        /// 그룹의 툴팁에 관한 1차 첨부된 프로퍼티 Key의 값을 가져온다.
        /// </summary>
        /// <param name="target">값을 들고 있을 개체.</param>
        /// <returns>그룹의 툴팁에 관한 1차 첨부된 프로퍼티 Key의 값.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "It will be validated by DependencyProperty GetValue method.")]
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        public static int GetKey(FrameworkElement target)
        {
            // An element whose Key was never set returns the registered default, -1.
            return (int)target.GetValue(KeyProperty);
        }

        /// <summary>
        /// 그룹의 툴팁에 관한 1차 첨부된 프로퍼티 Key의 값을 설정한다.
        /// </summary>
        /// <param name="target">값을 가지도록 설정할 개체.</param>
        /// <param name="value">그룹의 툴팁에 관한 1차 첨부된 프로퍼티 Key의 값.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "It will be validated by DependencyProperty SetValue method.")]
        public static void SetKey(FrameworkElement target, int value)
        {
            target.SetValue(KeyProperty, value);
        }

        /// <summary>
        /// 그룹의 툴팁에 관한 1차 첨부된 프로퍼티 IsAllGroup의 값을 가져온다.
        /// </summary>
        /// <param name="target">값을 들고 있을 개체.</param>
        /// <returns>그룹의 툴팁에 관한 1차 첨부된 프로퍼티 IsAllGroup의 값.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "It will be validated by DependencyProperty GetValue method.")]
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        public static bool GetIsAllGroup(FrameworkElement target)
        {
            return (bool)target.GetValue(IsAllGroupProperty);
        }

        /// <summary>
        /// 그룹의 툴팁에 관한 1차 첨부된 프로퍼티 IsAllGroup의 값을 설정한다.
        /// </summary>
        /// <param name="target">값을 가지도록 설정할 개체.</param>
        /// <param name="value">그룹의 툴팁에 관한 1차 첨부된 프로퍼티 IsAllGroup의 값.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "It will be validated by DependencyProperty SetValue method.")]
        public static void SetIsAllGroup(FrameworkElement target, bool value)
        {
            target.SetValue(IsAllGroupProperty, value);
        }

        /// <summary>
        /// Shared change callback for both Key and IsAllGroup; e is unused because only the fact
        /// that a value changed matters.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "This event is DependencyPropertyChanged event.")]
        private static void ToolTipRelatedProperty_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var target = (FrameworkElement)o;
            // The helper's constructor subscribes to ToolTipOpening and sets the loading text, so
            // reusing the stored instance avoids adding another handler on every change.
            var helper = GetHelper(target);
            if (helper == null)
            {
                helper = new ToolTipServiceHelper(target, LoadToolTipAsync);
                SetHelper(target, helper);
            }
            // This only marks the tooltip stale; nothing is fetched until the tooltip opens, so
            // several quick changes cost no requests.
            helper.InvalidateToolTip();
        }

        private static void LoadToolTipAsync(ToolTipServiceHelper sender, LoadToolTipAsyncContext context)
        {
            // The all-groups case needs no server call: it ignores Key, shows the resource text
            // and succeeds at once.
            if (GetIsAllGroup(context.Target))
            {
                context.SetToolTip(Properties.Resources.N_AllGroup);
                context.Succeed();
                return;
            }

            // The key is captured when the request starts, so it can later be compared with the
            // element's Key once the response arrives.
            var requestedKey = new int[] { GetKey(context.Target) };
            // The response work is posted to the target's dispatcher through context.BeginInvoke
            // before it touches the element or the buffer.
            App.Engine.GetGroupPathAsync(requestedKey, delegate(AsyncEndedEventArgs<IList<Coolendar2Api.DataContracts.GroupPath>> e2)
            {
                context.BeginInvoke(delegate
                {
                    // If Key changed while waiting, for example requested 5 but now 7, the context
                    // aborts with keepInvalidated true, so the stale result is dropped and the
                    // next opening loads 7.
                    if (!context.CheckKeyConsistency(requestedKey[0], GetKey(context.Target)))
                    {
                        return;
                    }
                    // A failed request aborts without keepInvalidated, so the error stays in the
                    // tooltip until Key or IsAllGroup changes again.
                    if (!context.CheckAsyncEndedArgs(e2))
                    {
                        return;
                    }

                    // FirstOrDefault keeps a missing path from throwing; with no match nothing is
                    // appended, and the chain still goes on to the group lookup.
                    var gp = e2.Result.FirstOrDefault(p => p.GroupKey == requestedKey[0]);

                    if (gp != null && gp.Groups.Count > 0)
                    {
                        // A single group shows only its name; several are joined in list order, so
                        // groups A, B, C give "A > B > C".
                        if (gp.Groups.Count == 1)
                        {
                            context.ToolTipBuffer.Append(gp.Groups[0].Name);
                        }
                        else
                        {
                            foreach (var item in gp.Groups)
                            {
                                // The buffer is empty when the loop starts on this fresh context,
                                // so the first name gets no leading separator.
                                if (context.ToolTipBuffer.Length != 0)
                                {
                                    context.ToolTipBuffer.Append(" > ");
                                }
                                context.ToolTipBuffer.Append(item.Name);
                            }
                        }
                    }

                    // Shows the path at once in place of the loading text; from then on, an abort
                    // appends its error below this text instead of replacing it.
                    context.ApplyToolTipBuffer();
                    // The second request starts only after the path is applied and fetches the
                    // group for its description, guarded by the same key and success checks.
                    App.Engine.GetGroupByKeyAsync(requestedKey, delegate(AsyncEndedEventArgs<IList<Coolendar2Api.DataContracts.Group>> e3)
                    {
                        context.BeginInvoke(delegate {
                            if (!context.CheckKeyConsistency(requestedKey[0], GetKey(context.Target)))
                            {
                                return;
                            }
                            if (!context.CheckAsyncEndedArgs(e3))
                            {
                                return;
                            }

                            var g = e3.Result.FirstOrDefault(p => p.Key == requestedKey[0]);

                            // An absent group aborts with an invalid-key message and no
                            // keepInvalidated; the message appears below any path already shown.
                            if (g == null)
                            {
                                context.AbortByInvalidKey("GroupKey", requestedKey[0]);
                                return;
                            }

                            // The description is added after a blank line only when it contains
                            // visible text; otherwise the applied path stays as the whole tooltip.
                            if (!string.IsNullOrWhiteSpace(g.Description))
                            {
                                context.ToolTipBuffer.AppendLine();
                                context.ToolTipBuffer.AppendLine();
                                context.ToolTipBuffer.Append(g.Description);
                                context.ApplyToolTipBuffer();
                            }

                            // Succeed reports keepInvalidated false, so the tooltip stays cached
                            // until a property change marks it stale.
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
