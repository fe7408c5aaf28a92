/*
 * Shows a tooltip for a task identified by an integer key attached to a WPF element. Setting the
 * key creates one updatable helper per element on first use, stores it in a private attached
 * property and invalidates it. The helper then calls LoadToolTipAsync, which fetches the task and
 * writes its content, flags and due date. Update receives change notifications and invalidates the
 * tooltip again when the changed task has the element's current key.
 */
using System.Linq;
using System.Windows;
using Weldefen.Coolendar2;
using Weldefen.Coolendar2.Controls;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.Behaviors
{
    public static class TaskToolTipService
    {
        /// <summary>
        /// Private per-element slot for the helper, so each element gets at most one helper and
        /// later key changes reuse it.
        /// </summary>
        private static readonly DependencyProperty HelperProperty
            = DependencyProperty.RegisterAttached(
                "Helper",
                typeof(UpdatableToolTipServiceHelper),
                typeof(TaskToolTipService));

        private static UpdatableToolTipServiceHelper GetHelper(FrameworkElement target)
        {
            return (UpdatableToolTipServiceHelper)target.GetValue(HelperProperty);
        }

        private static void SetHelper(FrameworkElement target, UpdatableToolTipServiceHelper value)
        {
            target.SetValue(HelperProperty, value);
        }

        public static readonly DependencyProperty KeyProperty
            = DependencyProperty.RegisterAttached("Key", typeof(int), typeof(TaskToolTipService), new FrameworkPropertyMetadata(-1, Key_Changed));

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
                helper = new UpdatableToolTipServiceHelper(target, LoadToolTipAsync, Update);
                SetHelper(target, helper);
            }

            helper.InvalidateToolTip();
        }

        private static void LoadToolTipAsync(ToolTipServiceHelper sender, LoadToolTipAsyncContext context)
        {
            // The key is read once into a one-element array. The array is both the request
            // argument and the value compared with the element's key when the reply arrives.
            var requestedKey = new[] { GetKey(context.Target) };
            App.Engine.GetTaskByKeyAsync(requestedKey, e2 => context.BeginInvoke(() =>
            {
                // The reply may arrive after the element's key has changed. The requested and
                // current keys go to CheckKeyConsistency, and on false the result is dropped
                // before the buffer is touched.
                if (context.CheckKeyConsistency(requestedKey[0], GetKey(context.Target)) == false) return;
                if (context.CheckAsyncEndedArgs(e2) == false) return;

                // The result is a collection, so the task is searched by key; if no task matches,
                // loading aborts with the requested key reported as invalid.
                var task = e2.Result.FirstOrDefault(p => p.Key == requestedKey[0]);
                if (task == null)
                {
                    context.AbortByInvalidKey("TaskKey", requestedKey[0]);
                    return;
                }

                context.ToolTipBuffer.Append(task.Content);

                // Both flags share one bracket. Important and completed gives " [Importance,
                // Completion]" with the resource texts, one flag appears alone, and neither adds
                // nothing.
                if (task.IsImportant || task.IsCompleted)
                {
                    context.ToolTipBuffer.Append(" [");
                    if (task.IsImportant)
                        context.ToolTipBuffer.Append(Properties.Resources.N_Importance);
                    if (task.IsCompleted)
                    {
                        if (task.IsImportant)
                            context.ToolTipBuffer.Append(", ");
                        context.ToolTipBuffer.Append(Properties.Resources.N_Completion);
                    }
                    context.ToolTipBuffer.Append("]");
                }
                
                // A due date, when there is one, goes after a blank line in the culture's long
                // date pattern "D".
                var localUserFriendlyDueDate = RawTask.GetLocalUserFriendlyDueDate(task.LocalDueDate);
                if (localUserFriendlyDueDate != null)
                {
                    context.ToolTipBuffer.AppendLine();
                    context.ToolTipBuffer.AppendLine();
                    context.ToolTipBuffer.Append(Properties.Resources.N_DueDate);
                    context.ToolTipBuffer.Append(": ");
                    context.ToolTipBuffer.Append(localUserFriendlyDueDate.Value.ToString("D"));
                }

                context.ApplyToolTipBuffer();
                context.Succeed();
            }), false);
        }

        private static void Update(UpdatableToolTipServiceHelper sender, StateType stateType, TagType tagType, object tag)
        {
            // Other tag types return at once, so no work is sent to the dispatcher for them.
            if (tagType != TagType.TaskChanged)
                return;

            // Runs on the element's dispatcher because the attached key is read from a
            // DependencyObject. Only a change to the task with the element's current key
            // invalidates the tooltip.
            sender.Target.Dispatcher.BeginInvoke(() =>
            {
                if (tagType == TagType.TaskChanged)
                {
                    var taskChangedTag = (TaskChangedTag)tag;
                    if (taskChangedTag.Target.Key == GetKey(sender.Target))
                    {
                        sender.InvalidateToolTip();
                    }
                }
            });
        }
    }
}
