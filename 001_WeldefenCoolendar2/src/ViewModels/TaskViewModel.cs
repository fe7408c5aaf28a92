/*
 * Turns a Task data contract into a bindable schedulable item. The constructor stores the
 * container sync state checker, copies the task through Apply(Task), then applies the cached
 * default color config. Color has two layers: an optional per-task Color and a fallback
 * DefaultColor, both normalized through PredefinedColors.ToPredefinedColor, with ActualColor and
 * DisplayedColor resolving to Color ?? DefaultColor. Displayed dates come from UserFriendlyDueDate
 * and fall back to DateTime.Now when the task has no due date. Tasks always report all-day, never
 * anniversary, holiday or current item. A lazily created file-link collection backs both
 * AttachedFileLinks and the IFileLinkContainer interface.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.DataContracts;
using System.Windows.Media;

namespace Weldefen.Coolendar2.ViewModels
{
    public class TaskViewModel : SchedulableItemViewModel, IFileLinkContainer
    {
        /// <summary>
        /// The order matters: the task is applied first, and that step throws on null, so the
        /// default color is applied only to a populated item. Both Apply methods are virtual, so a
        /// subclass override runs here before that subclass's own constructor body.
        /// </summary>
        public TaskViewModel(Dispatcher dispatcher, ISyncStateChecker containerSyncStateChecker, Task task) : base(dispatcher)
        {
            ContainerSyncStateChecker = containerSyncStateChecker;

            Apply(task);

            // Apply the default color config
            Apply(App.Engine.GetCachedDefaultColorConfig());
        }

        public TaskViewModel(Dispatcher dispatcher, Task task)
            : this(dispatcher, null, task)
        {
        }

        #region Methods

        /// <summary>
        /// Throws ArgumentNullException for a null task. Otherwise it stores the contract and
        /// copies its fields through the property setters, so each change goes through SetProperty
        /// and color normalization.
        /// </summary>
        public virtual void Apply(Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            Task = task;

            Key = task.Key;
            Content = task.Content;
            IsCompleted = task.IsCompleted;
            IsImportant = task.IsImportant;

            Color = Task.Color;
            // The local due date is converted by RawTask.GetLocalUserFriendlyDueDate before
            // storage, and every displayed date below derives from this value.
            UserFriendlyDueDate = RawTask.GetLocalUserFriendlyDueDate(task.LocalDueDate);

            CreateDate = task.LocalCreateDate;
        }

        /// <summary>
        /// Replaces only the fallback color; an explicit Color still takes precedence in
        /// ActualColor.
        /// </summary>
        public virtual void Apply(DefaultColorConfig defaultColorConfig)
        {
            DefaultColor = PredefinedColors.GetActualDefaultTaskColor(defaultColorConfig);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The contract last passed to Apply; only Apply can set it.
        /// </summary>
        public Task Task { get; private set; }

        #region ISchedulableItemViewModel Members

        public override SchedulableItemType SchedulableItemType
        {
            get { return SchedulableItemType.Task; }
        }

        #endregion

        /// <summary>
        ///  Specifies synchronization state checker for container which has current item
        /// </summary>
        public ISyncStateChecker ContainerSyncStateChecker
        {
            get { return containerSyncStateChecker; }
            private set { SetProperty(ref containerSyncStateChecker, value, "ContainerSyncStateChecker"); }
        }
        /// <summary>
        /// Set only by the constructor; it is null when the two-argument constructor is used.
        /// </summary>
        private ISyncStateChecker containerSyncStateChecker;

        public override bool DisplayedIsAllDay
        {
            // A task has a due day but no time range, so it is always displayed as all-day.
            get { return true; }
        }

        public override bool DisplayedIsAnniversary
        {
            get { return false; }
        }

        public override bool DisplayedIsHoliday
        {
            get { return false; }
        }

        public override bool IsCurrentItem
        {
            // Always false for tasks. The setter still forwards to the base, but this getter
            // ignores whatever the base stores.
            get { return false; }
            protected set { base.IsCurrentItem = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TaskViewModel"/> is key.
        /// </summary>
        public int Key
        {
            get { return key; }
            set { SetProperty(ref key, value, "Key"); }
        }
        private int key;

        /// <summary>
        /// Gets the content.
        /// </summary>
        public string Content
        {
            get { return content; }
            set { SetProperty(ref content, value, "Content"); }
        }
        private string content;

        /// <summary>
        /// Gets a value indicating whether this instance is completed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is completed; otherwise, <c>false</c>.
        /// </value>
        public bool IsCompleted
        {
            get { return isCompleted; }
            set { SetProperty(ref isCompleted, value, "IsCompleted"); }
        }
        private bool isCompleted;

        /// <summary>
        /// Gets a value indicating whether this instance is important.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is important; otherwise, <c>false</c>.
        /// </value>
        public bool IsImportant
        {
            get { return isImportant; }
            set { SetProperty(ref isImportant, value, "IsImportant"); }
        }
        private bool isImportant;

        /// <summary>
        /// Gets the default color of the task.
        /// </summary>
        /// <value>The default color of the task.</value>
        public Color DefaultColor
        {
            get { return defaultColor; }
            set
            {
                // The incoming value is normalized before it is compared and stored. ActualColor
                // and DisplayedColor are passed as extra names because both getters read this
                // field.
                SetProperty(
                    ref defaultColor,
                    PredefinedColors.ToPredefinedColor(value),
                    "DefaultColor",
                    "ActualColor",
                    "DisplayedColor"
                );
            }
        }
        /// <summary>
        /// The fallback used until Apply(DefaultColorConfig) runs in the constructor.
        /// </summary>
        private Color defaultColor = PredefinedColors.DefaultTaskColor;

        /// <summary>
        /// Gets the color of the task.
        /// </summary>
        /// <value>The color of the task.</value>
        public Color? Color
        {
            get { return color; }
            set
            {
                // Null stays null, meaning "no per-task color, use DefaultColor"; a non-null value
                // is normalized to a predefined color.
                SetProperty(
                    ref color,
                    value != null ? (Color?)PredefinedColors.ToPredefinedColor(value.Value) : null,
                    "Color",
                    "ActualColor",
                    "DisplayedColor"
                );
            }
        }
        private Color? color;

        public Color ActualColor
        {
            // With Color null the result is DefaultColor; once a Color is set, that color wins
            // regardless of DefaultColor.
            get { return Color ?? DefaultColor; }
        }

        public override Color DisplayedColor
        {
            get { return ActualColor; }
        }

        /// <summary>
        /// User friendly due date.
        /// </summary>
        public DateTime? UserFriendlyDueDate
        {
            get { return userFriendlyDueDate; }
            set
            {
                // The three displayed date names are passed along because their getters below
                // derive from this field.
                SetProperty(
                    ref userFriendlyDueDate, value,
                    "UserFriendlyDueDate",
                    "DisplayedStartDate",
                    "DisplayedEndDate",
                    "DisplayedUserFriendlyEndDate"
                );
            }
        }
        private DateTime? userFriendlyDueDate;

        public override DateTime DisplayedStartDate
        {
            // With no due date this returns the current time at the moment of reading, so the
            // value is not stable between reads.
            get { return UserFriendlyDueDate ?? DateTime.Now; }
        }

        public override DateTime DisplayedEndDate
        {
            // The end is the day after the due date: a due date at midnight of day D gives an end
            // at midnight of D+1, whereas DisplayedUserFriendlyEndDate reports D itself.
            get { return UserFriendlyDueDate == null ? DateTime.Now : UserFriendlyDueDate.Value.AddDays(1); }
        }

        public override DateTime DisplayedUserFriendlyEndDate
        {
            get { return UserFriendlyDueDate ?? DateTime.Now; }
        }

        public DateTime CreateDate
        {
            get { return createDate; }
            // DisplayedCreateDate is passed as an extra name because it returns this field.
            set { SetProperty(ref createDate, value, "CreateDate", "DisplayedCreateDate"); }
        }
        private DateTime createDate;

        public override DateTime? DisplayedCreateDate
        {
            get { return CreateDate; }
        }

        public ObservableCollection<FileLink> AttachedFileLinks
        {
            get
            {
                // Created on the first read. The handler raises AttachedFileLinks on any add,
                // remove, replace or reset, so bindings to the property see content changes.
                if (attachedFileLinks == null)
                {
                    attachedFileLinks = new ObservableCollection<FileLink>();
                    attachedFileLinks.CollectionChanged += (_, e) => OnPropertyChanged("AttachedFileLinks");
                }
                return attachedFileLinks;
            }
        }
        private ObservableCollection<FileLink> attachedFileLinks;

        #region IFileLinkContainer Members


        /// <summary>
        /// An explicit interface implementation that exposes the same collection instance as an
        /// IList.
        /// </summary>
        System.Collections.Generic.IList<FileLink> IFileLinkContainer.FileLinks
        {
            get { return AttachedFileLinks; }
        }

        #endregion

        #endregion


        /// <summary>
        /// CreateDate and DisplayedCreateDate are matched case-insensitively and reported as not
        /// affecting the update date; every other name is decided by the base.
        /// </summary>
        protected override bool IsPropertyAffectingUpdateDate(string propertyName)
        {
            var ignoredPropertyNames = new[]
                                           {
                                               "CreateDate",
                                               "DisplayedCreateDate",
                                           };

            foreach (var ignoredPropertyName in ignoredPropertyNames)
            {
                if (String.Compare(ignoredPropertyName, propertyName, true) == 0)
                {
                    return false;
                }
            }

            return base.IsPropertyAffectingUpdateDate(propertyName);
        }
    }
}
