using System;
using System.Runtime.Serialization;
using Weldefen.Coolendar2Api.DataContracts.Properties;
using Weldefen.CoolendarCommonApi.DataContracts;
using DataConstraint = Weldefen.CoolendarCommonApi.DataContracts.Data.DataConstraint;

namespace Weldefen.Coolendar2Api.DataContracts
{
    #region RawTask
    /// <summary>
    /// A task of its owner. The due date is a day: like the end of an all-day schedule it is the
    /// midnight after that day, in its own offset, or null for none.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Task))]
    public class RawTask : DataContractBase, IEquatable<RawTask>
    {
        public RawTask() {}

        public RawTask(bool createDefault) : base(createDefault) {}

        public RawTask(RawTask objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            Key = -1;
            OwnerKey = -1;
            Content = null;
            DueDate = null;
            IsCompleted = false;
            IsImportant = false;
            CreateDate = DateTimeOffset.Now;
        }

        [DataMember]
        public int Key { get { return key; } set { SetProperty(ref key, value); } }
        private int key;

        [DataMember]
        public int OwnerKey { get { return ownerKey; } set { SetProperty(ref ownerKey, value); } }
        private int ownerKey;

        [DataMember]
        public string Content { get { return content; } set { SetProperty(ref content, value); } }
        private string content;

        [DataMember]
        public DateTimeOffset? DueDate { get { return dueDate; } set { SetProperty(ref dueDate, value); } }
        private DateTimeOffset? dueDate;

        /// <summary>
        /// The due date on this machine's calendar (the midnight after the due day).
        /// </summary>
        public DateTime? LocalDueDate
        {
            get { return PeriodOffset.GetLocalDateTime(true, DueDate); }
        }

        [DataMember]
        public bool IsCompleted { get { return isCompleted; } set { SetProperty(ref isCompleted, value); } }
        private bool isCompleted;

        [DataMember]
        public bool IsImportant { get { return isImportant; } set { SetProperty(ref isImportant, value); } }
        private bool isImportant;

        [DataMember]
        public DateTimeOffset CreateDate { get { return createDate; } set { SetProperty(ref createDate, value); } }
        private DateTimeOffset createDate;

        public DateTime LocalCreateDate
        {
            get { return CreateDate.LocalDateTime; }
        }

        /// <summary>
        /// The due day as a user reads it: the day before the stored midnight.
        /// </summary>
        public static DateTime? GetLocalUserFriendlyDueDate(DateTime? localDueDate)
        {
            return Period.GetUserFriendlyEndDate(true, localDueDate);
        }

        public override void Normalize()
        {
            base.Normalize();

            if (String.IsNullOrWhiteSpace(Content))
                Content = null;

            if (DueDate.HasValue)
                DueDate = new DateTimeOffset(DueDate.Value.Date, DueDate.Value.Offset);
        }

        public void Import(RawTask objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            Key = objectToImport.Key;
            OwnerKey = objectToImport.OwnerKey;
            Content = objectToImport.Content;
            DueDate = objectToImport.DueDate;
            IsCompleted = objectToImport.IsCompleted;
            IsImportant = objectToImport.IsImportant;
            CreateDate = objectToImport.CreateDate;
        }

        public override int GetHashCode()
        {
            return Key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RawTask);
        }

        public bool Equals(RawTask other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) &&
                Key == other.Key &&
                OwnerKey == other.OwnerKey &&
                Content == other.Content &&
                DueDate == other.DueDate &&
                IsCompleted == other.IsCompleted &&
                IsImportant == other.IsImportant &&
                CreateDate == other.CreateDate;
        }

        private static readonly DataConstraint ContentConstraint = new DataConstraint { Nullable = false, MaximumLength = 1000 };

        public static void ValidateContent(string content)
        {
            ContentConstraint.Validate(Resources.N_TaskContent, content);
        }

        public void ValidateContent()
        {
            ValidateContent(Content);
        }

        /// <summary>
        /// A due date is a day: midnight in its own offset.
        /// </summary>
        public static void ValidateDueDate(DateTimeOffset? dueDate)
        {
            if (dueDate.HasValue && dueDate.Value != new DateTimeOffset(dueDate.Value.Date, dueDate.Value.Offset))
                throw new ArgumentException(String.Format(Resources.S_TheNameCanNotHaveTimeValue, Resources.N_TaskDueDate));
        }

        public void ValidateDueDate()
        {
            ValidateDueDate(DueDate);
        }

        public override void Validate()
        {
            base.Validate();

            ValidateContent();
            ValidateDueDate();
        }
    }
    #endregion

    #region Task
    /// <summary>
    /// A task with the color its owner gave it.
    /// </summary>
    [DataContract]
    public class Task : RawTask, IEquatable<Task>
    {
        public Task() {}

        public Task(bool createDefault) : base(createDefault) {}

        public Task(Task objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            ColorValue = null;
        }

        /// <summary>
        /// The task's color as ARGB (0xAARRGGBB); null keeps the default task color.
        /// </summary>
        [DataMember]
        public uint? ColorValue { get { return colorValue; } set { SetProperty(ref colorValue, value); } }
        private uint? colorValue;

#if !NO_WPF
        public System.Windows.Media.Color? Color
        {
            get { return DataContracts.ColorValue.ToColor(ColorValue); }
            set { ColorValue = DataContracts.ColorValue.FromColor(value); }
        }
#endif

        public void Import(Task objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            ColorValue = objectToImport.ColorValue;
        }

        public override int GetHashCode()
        {
            return Key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Task);
        }

        public bool Equals(Task other)
        {
            if (other == null)
                return false;

            return base.Equals((RawTask)other) && ColorValue == other.ColorValue;
        }
    }
    #endregion

    #region TaskSortTarget
    public enum TaskSortTarget
    {
        Key = 0,
        CreateDate = 1,
        DueDate = 2,
        IsImportant = 3
    }
    #endregion

    #region TaskFilter
    /// <summary>
    /// Search for the signed-in user's tasks: by due date within [StartDate, EndDate),
    /// importance, completion and words in the content; null does not restrict.
    /// </summary>
    [DataContract]
    public class TaskFilter : Filter, IEquatable<TaskFilter>
    {
        public TaskFilter() {}

        public TaskFilter(bool createDefault) : base(createDefault) {}

        public TaskFilter(TaskFilter objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            StartDate = null;
            EndDate = null;
            IsImportant = null;
            IsCompleted = null;
            SearchWords = null;
        }

        [DataMember]
        public DateTimeOffset? StartDate { get { return startDate; } set { SetProperty(ref startDate, value); } }
        private DateTimeOffset? startDate;

        [DataMember]
        public DateTimeOffset? EndDate { get { return endDate; } set { SetProperty(ref endDate, value); } }
        private DateTimeOffset? endDate;

        [DataMember]
        public bool? IsImportant { get { return isImportant; } set { SetProperty(ref isImportant, value); } }
        private bool? isImportant;

        [DataMember]
        public bool? IsCompleted { get { return isCompleted; } set { SetProperty(ref isCompleted, value); } }
        private bool? isCompleted;

        [DataMember]
        public string SearchWords { get { return searchWords; } set { SetProperty(ref searchWords, value); } }
        private string searchWords;

        public override void Normalize()
        {
            base.Normalize();

            SearchWords = NormalizeSearchWords(SearchWords);
        }

        public void Import(TaskFilter objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            StartDate = objectToImport.StartDate;
            EndDate = objectToImport.EndDate;
            IsImportant = objectToImport.IsImportant;
            IsCompleted = objectToImport.IsCompleted;
            SearchWords = objectToImport.SearchWords;
        }

        public override int GetHashCode()
        {
            return SearchWords == null ? -1 : SearchWords.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TaskFilter);
        }

        public bool Equals(TaskFilter other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) &&
                StartDate == other.StartDate &&
                EndDate == other.EndDate &&
                IsImportant == other.IsImportant &&
                IsCompleted == other.IsCompleted &&
                SearchWords == other.SearchWords;
        }

        public void ValidatePeriod()
        {
            PeriodOffset.ValidatePeriod(StartDate, EndDate);
        }

        public void ValidateSearchWords()
        {
            ValidateSearchWords(SearchWords);
        }

        public override void Validate()
        {
            base.Validate();

            ValidatePeriod();
            ValidateSearchWords();
        }
    }
    #endregion
}
