/*
 * Edits one task in a form. LoadAsync either fetches the task by key from the engine or starts
 * blank, and Apply copies the result into the bound properties. Save first turns those properties
 * back into a Task with ToTask, which normalizes and validates it, and only then begins the save,
 * so an invalid form shows an error without starting one. A new task goes to AddTaskAsync and an
 * existing one to EditTaskAsync; on success the attachments are saved against the task's key, and
 * on failure EndSave gets the message.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Adds or edits one task: content, due day, importance, done, color and attachments, saved
    /// through the engine's AddTaskAsync or EditTaskAsync and then the attachments.
    /// </summary>
    public class TaskEditorWindowViewModel : FileAttachableEditorWindowViewModel
    {
        /// <summary>
        /// The task as loaded; null while adding. ToTask builds the saved task from it when it is
        /// set, and from new Task(true) otherwise.
        /// </summary>
        private Task task;
        private string content;
        private DateTime? userFriendlyDueDate;
        private bool isImportant;
        private bool isCompleted;
        private Color? color;
        /// <summary>
        /// Starts as the predefined task color and is replaced in Apply by the color derived from
        /// the engine's cached default color settings. It is set with SetProperty, not
        /// SetEditedProperty, and its setter is private, so only loading changes it.
        /// </summary>
        private Color defaultColor = PredefinedColors.DefaultTaskColor;

        public TaskEditorWindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        protected override FileLinkTargetType TargetType
        {
            get { return FileLinkTargetType.Task; }
        }

        public override string WindowTitle
        {
            get { return this.IsNew ? Properties.Resources.TaskEditorWindow_Title_AddTask : Properties.Resources.TaskEditorWindow_Title_EditTask; }
        }

        public override bool IsAttachmentSupported
        {
            get
            {
                // Reads only the metadata the engine already holds; with none cached, attachments
                // count as unsupported.
                var coreMetadata = App.Engine.GetCachedMetadata();
                return coreMetadata != null && coreMetadata.IsTaskAttachedFileSupported;
            }
        }

        public string Content
        {
            get { return this.content; }
            set { this.SetEditedProperty(ref this.content, value, "Content"); }
        }

        /// <summary>
        /// The due day as the user reads it; null for a task without one.
        /// </summary>
        public DateTime? UserFriendlyDueDate
        {
            get { return this.userFriendlyDueDate; }
            set { this.SetEditedProperty(ref this.userFriendlyDueDate, value, "UserFriendlyDueDate"); }
        }

        public bool IsImportant
        {
            get { return this.isImportant; }
            set { this.SetEditedProperty(ref this.isImportant, value, "IsImportant"); }
        }

        public bool IsCompleted
        {
            get { return this.isCompleted; }
            set { this.SetEditedProperty(ref this.isCompleted, value, "IsCompleted"); }
        }

        public Color? Color
        {
            get { return this.color; }
            set { this.SetEditedProperty(ref this.color, value, "Color"); }
        }

        public Color DefaultColor
        {
            get { return this.defaultColor; }
            private set { this.SetProperty(ref this.defaultColor, value, "DefaultColor"); }
        }

        /// <summary>
        /// Loads the task with that key, or prepares a new one when the key is null.
        /// </summary>
        public void LoadAsync(int? taskKey = null, Action<AsyncEndedEventArgs> callback = null, bool refreshIfSameKey = true)
        {
            if (!this.CanStartLoad(taskKey, refreshIfSameKey, callback))
                return;

            // A null key fetches nothing: Apply(null) clears every field, so the form starts as a
            // new task.
            if (taskKey == null)
            {
                this.EndLoad(null, () => this.Apply(null), callback);
                return;
            }

            App.Engine.GetTaskByKeyAsync(new[] { taskKey.Value }, e =>
            {
                // A successful fetch that finds no task for the key ends the load with an
                // invalid-task error and applies nothing. Any other case, a failed fetch included,
                // passes e.Error to EndLoad together with the step that applies the first result.
                if (e.IsSuccess && !e.Result.Any())
                    this.EndLoad(new InvalidOperationException(Properties.Resources.S_InvalidTask), null, callback);
                else
                    this.EndLoad(e.Error, () => this.Apply(e.Result[0]), callback);
            }, true);
        }

        private void Apply(Task loadedTask)
        {
            this.task = loadedTask;
            this.Key = loadedTask != null ? loadedTask.Key : (int?)null;
            this.Content = loadedTask != null ? loadedTask.Content : null;
            this.UserFriendlyDueDate = loadedTask != null ? RawTask.GetLocalUserFriendlyDueDate(loadedTask.LocalDueDate) : null;
            this.IsImportant = loadedTask != null && loadedTask.IsImportant;
            this.IsCompleted = loadedTask != null && loadedTask.IsCompleted;
            this.Color = loadedTask != null ? loadedTask.Color : null;
            this.DefaultColor = PredefinedColors.GetActualDefaultTaskColor(App.Engine.GetCachedDefaultColorConfig());

            // Each load, blank or fetched, leaves the window in editing rather than view mode.
            this.IsViewMode = false;
        }

        /// <summary>
        /// The due day is stored as the midnight after it, in this machine's offset.
        /// </summary>
        public Task ToTask(out string error)
        {
            error = null;
            var result = this.task != null ? new Task(this.task) : new Task(true);
            result.Content = this.content;
            // Only the day part counts: .Date drops any time of day before the day goes to
            // Period.GetEndDate. A task with no due day stores null.
            result.DueDate = this.userFriendlyDueDate.HasValue
                ? new DateTimeOffset(Period.GetEndDate(true, this.userFriendlyDueDate.Value.Date).Value) : (DateTimeOffset?)null;
            result.IsImportant = this.isImportant;
            result.IsCompleted = this.isCompleted;
            result.Color = this.color;

            // Normalize runs before Validate. An exception from either becomes a null result plus
            // an error made of the invalid-task text and the exception message, which Save then
            // shows.
            try
            {
                result.Normalize();
                result.Validate();
            }
            catch (Exception ex)
            {
                error = Properties.Resources.S_InvalidTask + System.Environment.NewLine + ex.Message;
                return null;
            }
            return result;
        }

        public override void Save()
        {
            string error;
            var newTask = this.ToTask(out error);
            if (newTask == null)
            {
                UIHelper.ShowError(error);
                return;
            }
            // Validation comes before BeginSave, so an invalid form only shows the error; when
            // BeginSave refuses, nothing is sent to the engine.
            if (!this.BeginSave())
                return;

            if (this.IsNew)
            {
                App.Engine.AddTaskAsync(new[] { newTask }, e =>
                {
                    // Attachments are saved only after the task itself, under the result the add
                    // returns. A failure ends the save with the error text and saves no
                    // attachments.
                    if (!e.IsSuccess)
                        this.EndSave(Properties.Resources.S_FailedToSaveTask + System.Environment.NewLine + e.Error.Message);
                    else
                        this.SaveAttachmentsNEndSave(e.Result[0]);
                });
            }
            else
            {
                App.Engine.EditTaskAsync(new[] { newTask }, e =>
                {
                    if (!e.IsSuccess)
                        this.EndSave(Properties.Resources.S_FailedToSaveTask + System.Environment.NewLine + e.Error.Message);
                    else
                        this.SaveAttachmentsNEndSave(newTask.Key);
                });
            }
        }
    }
}
