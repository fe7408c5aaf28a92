/*
 * Shows a hover tooltip for an attachment list item, built from four attached properties: the file
 * name, size, upload flag and owner key. A change to any of them gives the element one helper,
 * kept in a private attached property, and invalidates its tooltip. The helper calls back
 * LoadToolTipAsync, which writes and applies the name and size section right away. It then asks
 * the engine for the owner user and, back on the dispatcher, appends an owner section, applies it
 * again and reports success.
 */
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.Client;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Behaviors
{
    public static class AttachmentListItemToolTipService
    {
        private static ToolTipServiceHelper GetHelper(FrameworkElement target) { return (ToolTipServiceHelper)target.GetValue(HelperProperty); }
        private static void SetHelper(FrameworkElement target, ToolTipServiceHelper value) { target.SetValue(HelperProperty, value); }

        /// <summary>
        /// Private slot for the per-element helper; it stays unset until one of the four public
        /// properties changes, so elements that never set them carry no helper.
        /// </summary>
        private static readonly DependencyProperty HelperProperty = DependencyProperty.RegisterAttached("Helper", typeof(ToolTipServiceHelper), typeof(AttachmentListItemToolTipService));


        public static string GetName(FrameworkElement target) { return (string)target.GetValue(NameProperty); }
        public static void SetName(FrameworkElement target, string value) { target.SetValue(NameProperty, value); }

        /// <summary>
        /// All four properties share ToolTipRelatedProperty_Changed, so setting any one of them
        /// rebuilds the tooltip; the callback only runs on a real change from the defaults null,
        /// 0L, false and 0.
        /// </summary>
        public static readonly DependencyProperty NameProperty = DependencyProperty.RegisterAttached("Name", typeof(string), typeof(AttachmentListItemToolTipService), new FrameworkPropertyMetadata(null, ToolTipRelatedProperty_Changed));

        public static long GetSize(FrameworkElement target) { return (long)target.GetValue(SizeProperty); }
        public static void SetSize(FrameworkElement target, long value) { target.SetValue(SizeProperty, value); }

        /// <summary>
        /// The default is written as 0L because the registered type is long, and WPF rejects a
        /// default whose type does not match the property type.
        /// </summary>
        public static readonly DependencyProperty SizeProperty = DependencyProperty.RegisterAttached("Size", typeof(long), typeof(AttachmentListItemToolTipService), new FrameworkPropertyMetadata(0L, ToolTipRelatedProperty_Changed));

        public static bool GetIsUploaded(FrameworkElement target) { return (bool)target.GetValue(IsUploadedProperty); }
        public static void SetIsUploaded(FrameworkElement target, bool value) { target.SetValue(IsUploadedProperty, value); }

        public static readonly DependencyProperty IsUploadedProperty = DependencyProperty.RegisterAttached("IsUploaded", typeof(bool), typeof(AttachmentListItemToolTipService), new FrameworkPropertyMetadata(false, ToolTipRelatedProperty_Changed));

        public static int GetOwnerKey(FrameworkElement target) { return (int)target.GetValue(OwnerKeyProperty); }
        public static void SetOwnerKey(FrameworkElement target, int value) { target.SetValue(OwnerKeyProperty, value); }

        public static readonly DependencyProperty OwnerKeyProperty = DependencyProperty.RegisterAttached("OwnerKey", typeof(int), typeof(AttachmentListItemToolTipService), new FrameworkPropertyMetadata(0, ToolTipRelatedProperty_Changed));

        private static void ToolTipRelatedProperty_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement target = (FrameworkElement)o;

            ToolTipServiceHelper helper = GetHelper(target);
            // The first change creates the helper and hands it LoadToolTipAsync as its loader;
            // later changes reuse the stored helper.
            if (helper == null)
            {
                helper = new ToolTipServiceHelper(target, LoadToolTipAsync);
                SetHelper(target, helper);
            }

            // Invalidated on every change so the next tooltip is rebuilt from the current property
            // values.
            helper.InvalidateToolTip();
        }

        private static void LoadToolTipAsync(ToolTipServiceHelper sender, LoadToolTipAsyncContext context)
        {
            string name = GetName(context.Target);
            // A null, empty or whitespace-only name aborts the load before anything is written to
            // the buffer.
            if (string.IsNullOrWhiteSpace(name))
            {
                // Name is neccessary property.
                context.Abort("No file name.", false);
                return;
            }

            // Buffer layout: the name, a blank line, the bracketed file-size label, then the size
            // formatted with "#.#", plus the bracketed not-uploaded label in parentheses when
            // IsUploaded is false.
            context.ToolTipBuffer.Append(name);
            long size = GetSize(context.Target);
            context.ToolTipBuffer.AppendLine();
            context.ToolTipBuffer.AppendLine();
            context.ToolTipBuffer.Append("[");
            context.ToolTipBuffer.Append(Resources.N_FileSize);
            context.ToolTipBuffer.AppendLine("]");
            context.ToolTipBuffer.Append(size.ToReadableFileSize("#.#"));
            if (GetIsUploaded(context.Target) == false)
            {
                context.ToolTipBuffer.Append(" (");
                context.ToolTipBuffer.Append(Resources.N_NotUploaded);
                context.ToolTipBuffer.Append(")");
            }
            // Applied before the user lookup, so the file part shows without waiting for the
            // server reply.
            context.ApplyToolTipBuffer();

            // OwnerKey => User.Id, User.Name
            int ownerKey = GetOwnerKey(context.Target);
            // The owner key is captured in a local so the reply can be matched against the
            // element's key at the time the reply arrives.
            App.Engine.GetUserByKeyAsync(new int[] { /* Key */ ownerKey }, e =>
            {
                // The reply is handled through context.BeginInvoke at Loaded priority, which is
                // where the target's OwnerKey is read again and the buffer is extended.
                context.BeginInvoke(new Action(() =>
                {
                    // Drops a stale reply: if the request was made for key 5 and the element now
                    // holds 7, nothing more is appended and Succeed is not called.
                    if (context.CheckKeyConsistency(ownerKey, GetOwnerKey(context.Target)) == false)
                        return;

                    // When the async result fails this check, the owner section is skipped and
                    // Succeed is not reached.
                    if (context.CheckAsyncEndedArgs(e) == false)
                        return;

                    // An empty result gives a null user, which falls back to printing the raw key.
                    Weldefen.Coolendar2Api.DataContracts.User user = e.Result.Any() ? e.Result[0] : null;
                    context.ToolTipBuffer.AppendLine();
                    context.ToolTipBuffer.AppendLine();
                    context.ToolTipBuffer.Append("[");
                    context.ToolTipBuffer.Append(Resources.N_LinkOwner);
                    context.ToolTipBuffer.AppendLine("]");
                    if(user != null)
                    {
                        // OwnerKey => User.Id, User.Name
                        context.ToolTipBuffer.Append(user.Name);
                        // Written as "Name(Id)" with no space between the name and the
                        // parenthesis.
                        context.ToolTipBuffer.Append("(");
                        context.ToolTipBuffer.Append(user.Id);
                        context.ToolTipBuffer.Append(")");
                    }
                    else
                        context.ToolTipBuffer.Append(ownerKey);
                    context.ApplyToolTipBuffer();

                    // Succeed is reached only after both the file section and the owner section
                    // have been applied.
                    context.Succeed();

                }),
                DispatcherPriority.Loaded);
            }, false);
        }
    }
}
