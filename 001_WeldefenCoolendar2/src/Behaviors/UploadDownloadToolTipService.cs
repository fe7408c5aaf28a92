using Weldefen.Coolendar2.Behaviors;
using Weldefen.Coolendar2.Controls;
using Weldefen.Coolendar2Api;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2.Properties;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.IO;

namespace Weldefen.Coolendar2.Behaviors
{
    /// <summary>
    /// Provides the file path related attached properties to set the information to let the element
    /// to have the file upload/download information in its tool tip.
    /// </summary>
    public static class UploadDownloadToolTipService
    {
        /// <summary>
        /// Caches one helper per element. A plain ToolTipServiceHelper is used here, so unlike
        /// FileInfoToolTipService this tool tip is not refreshed on change notifications.
        /// </summary>
        static readonly DependencyProperty HelperProperty = DependencyProperty.RegisterAttached("Helper", typeof(ToolTipServiceHelper), typeof(UploadDownloadToolTipService));

        /// <summary>
        /// Gets or sets the file info key of the element that will have the file upload/download information in its tool tip.
        /// </summary>
        public static readonly DependencyProperty FileInfoKeyProperty = DependencyProperty.RegisterAttached("FileInfoKey", typeof(int), typeof(UploadDownloadToolTipService), new FrameworkPropertyMetadata(-1, ToolTipRelatedProperty_Changed));

        /// <summary>
        /// Gets or sets a value indicating whether the element to have information with upload or download.
        /// </summary>
        public static readonly DependencyProperty IsUploadProperty = DependencyProperty.RegisterAttached("IsUpload", typeof(bool), typeof(UploadDownloadToolTipService), new FrameworkPropertyMetadata(true, ToolTipRelatedProperty_Changed));

        /// <summary>
        /// Gets or sets file path of the element that will have the file upload/download information in its tool tip.
        /// </summary>
        public static readonly DependencyProperty FilePathProperty = DependencyProperty.RegisterAttached("FilePath", typeof(string), typeof(UploadDownloadToolTipService), new FrameworkPropertyMetadata(null, ToolTipRelatedProperty_Changed));

        static ToolTipServiceHelper GetHelper(FrameworkElement target)
        {
            return (ToolTipServiceHelper)target.GetValue(HelperProperty);
        }

        static void SetHelper(FrameworkElement target, ToolTipServiceHelper value)
        {
            target.SetValue(HelperProperty, value);
        }
        
        /// <summary>
        /// Gets the file info key of the element that will have the file upload/download information in its tool tip.
        /// </summary>
        /// <param name="target">The target.</param>
        public static int GetFileInfoKey(FrameworkElement target)
        {
            return (int)target.GetValue(FileInfoKeyProperty);
        }

        /// <summary>
        /// Sets the file info key of the element that will have the file upload/download information in its tool tip.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="value">The value.</param>
        public static void SetFileInfoKey(FrameworkElement target, int value)
        {
            target.SetValue(FileInfoKeyProperty, value);
        }

        /// <summary>
        /// Gets a value indicating whether the element to have information with upload or download.
        /// </summary>
        public static bool GetIsUpload(FrameworkElement target)
        {
            return (bool)target.GetValue(IsUploadProperty);
        }

        /// <summary>
        /// Sets a value indicating whether the element to have information with upload or download.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="value">The value.</param>
        public static void SetIsUpload(FrameworkElement target, bool value)
        {
            target.SetValue(IsUploadProperty, value);
        }

        /// <summary>
        /// Gets file path of the element that will have the file upload/download information in its tool tip.
        /// </summary>
        public static string GetFilePath(FrameworkElement target)
        {
            return (string)target.GetValue(FilePathProperty);
        }

        /// <summary>
        /// Sets file path of the element that will have the file upload/download information in its tool tip.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="value">The value.</param>
        public static void SetFilePath(FrameworkElement target, string value)
        {
            target.SetValue(FilePathProperty, value);
        }

        /// <summary>
        /// Shared by FileInfoKey, IsUpload and FilePath. A change to any of the three invalidates
        /// the tool tip, and the first change also creates the helper.
        /// </summary>
        static void ToolTipRelatedProperty_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement target = (FrameworkElement)o;

            ToolTipServiceHelper helper = GetHelper(target);
            if (helper == null)
            {
                helper = new ToolTipServiceHelper(
                    target,
                    LoadToolTipAsync);

                SetHelper(target, helper);
            }
            helper.InvalidateToolTip();
        }

        /// <summary>
        /// Builds its first section from the local path alone, before any server call. If the file
        /// info lookup later fails, the name and folder are still shown.
        /// </summary>
        static void LoadToolTipAsync(ToolTipServiceHelper sender, LoadToolTipAsyncContext context)
        {
            var filePath = GetFilePath(context.Target);
            // A null, empty or all-whitespace path aborts before anything is appended or queried.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                context.Abort("No file path.");
                return;
            }

            // For example, a path of C:\a\b.txt shows "b.txt" on the first line and "C:\a" under
            // the folder heading.
            var directoryPath = Path.GetDirectoryName(filePath);
            var fileName = Path.GetFileName(filePath);

            context.ToolTipBuffer.Append(fileName);

            var isUpload = GetIsUpload(context.Target);

            context.ToolTipBuffer.AppendLine();
            context.ToolTipBuffer.AppendLine();
            context.ToolTipBuffer.Append("[");
            // IsUpload only picks the heading label; the path shown below it is the same directory
            // either way.
            context.ToolTipBuffer.Append(isUpload ? Resources.N_UploadedFileFolderPath : Resources.N_DownloadPath);
            context.ToolTipBuffer.AppendLine("]");
            context.ToolTipBuffer.Append(directoryPath);
            context.ApplyToolTipBuffer();

            // The key is read after the path section has been applied, and the key check in the
            // callback compares against this value.
            var fileInfoKey = GetFileInfoKey(context.Target);
            App.Engine.GetFileInfoByKeyAsync(
                new int[] { fileInfoKey },
                (e) =>
                {
                    context.BeginInvoke(() =>
                    {
                        if (!context.CheckKeyConsistency(fileInfoKey, GetFileInfoKey(context.Target)))
                            return;
                        if (!context.CheckAsyncEndedArgs(e))
                            return;

                        // A missing file info aborts after the path section has already been
                        // applied.
                        if (!e.Result.Any())
                        {
                            context.Abort(string.Format(Resources.S_FailedToLoadFileInfoOfTheFileInfoKey, fileInfoKey));
                            return;
                        }

                        var fileInfo = e.Result[0];

                        context.ToolTipBuffer.AppendLine();
                        context.ToolTipBuffer.AppendLine();
                        context.ToolTipBuffer.Append("[");
                        context.ToolTipBuffer.Append(Resources.N_FileSize);
                        context.ToolTipBuffer.AppendLine("]");
                        context.ToolTipBuffer.Append(fileInfo.Size.ToReadableFileSize("#.#"));
                        // No not-uploaded mark is added here, unlike the file info tool tip.
                        context.ApplyToolTipBuffer();

                        App.Engine.GetUserByKeyAsync(
                            new int[] { fileInfo.OwnerKey },
                            (e2) =>
                            {
                                context.BeginInvoke(() =>
                                {
                                    // Only the async result is checked here; the key is not
                                    // checked again at this step.
                                    if (!context.CheckAsyncEndedArgs(e2))
                                        return;

                                    // An absent user shows the raw OwnerKey instead of a name and
                                    // id.
                                    var owner = e2.Result.Any() ? e2.Result[0] : null;

                                    context.ToolTipBuffer.AppendLine();
                                    context.ToolTipBuffer.AppendLine();
                                    context.ToolTipBuffer.Append("[");
                                    context.ToolTipBuffer.Append(Resources.N_FileOwner);
                                    context.ToolTipBuffer.AppendLine("]");
                                    if (owner != null)
                                    {
                                        context.ToolTipBuffer.Append(owner.Name);
                                        context.ToolTipBuffer.Append("(");
                                        context.ToolTipBuffer.Append(owner.Id);
                                        context.ToolTipBuffer.Append(")");
                                    }
                                    else
                                    {
                                        context.ToolTipBuffer.Append(fileInfo.OwnerKey);
                                    }
                                    context.ApplyToolTipBuffer();
                                    context.Succeed();
                                }, DispatcherPriority.Loaded);
                            },
                            false);
                    }, DispatcherPriority.Loaded);
                },
                false);
        }
    }
}
