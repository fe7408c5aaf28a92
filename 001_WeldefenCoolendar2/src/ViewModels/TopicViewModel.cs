/*
 * Wraps a Topic data contract, seen through one concrete occurrence period, as a bindable
 * schedulable item. Apply validates the period, its two dates and the topic before changing
 * anything. It then copies the topic's flags and text, takes the displayed start and end from the
 * period, and picks a color from the topic type and the cached color config. Many values derive
 * from Type: the Is*Topic flags, the localized name, the icons, DefaultColor and IsCurrentItem.
 * Its setter therefore fans out notifications to all of them and clears the cached DisplayedName,
 * which the Name setter also clears. A lazily built, sorted view over the topic's user view models
 * is also provided.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    public class TopicViewModel : SchedulableItemViewModel
    {
        /// <summary>
        /// All state comes from Apply, so construction and later refreshes share the same
        /// validation and copying.
        /// </summary>
        public TopicViewModel(Dispatcher dispatcher, Period actualPeriod, Topic topic)
            : base(dispatcher)
        {
            Apply(actualPeriod, topic);
        }

        #region Methods

        /// <summary>
        /// Every ArgumentNullException check runs before any assignment, so a failing call leaves
        /// the current values untouched.
        /// </summary>
        public virtual void Apply(Period actualPeriod, Topic topic)
        {
            if (actualPeriod == null)
            {
                throw new ArgumentNullException("actualPeriod");
            }
            if (actualPeriod.StartDate == null)
            {
                throw new ArgumentNullException("actualPeriod.StartDate");
            }
            if (actualPeriod.EndDate == null)
            {
                throw new ArgumentNullException("actualPeriod.EndDate");
            }
            if (topic == null)
            {
                throw new ArgumentNullException("topic");
            }


            ActualPeriod = actualPeriod;
            Topic = topic;

            // KeyDate comes from the topic itself, while the three Actual dates come from
            // actualPeriod, so the two can differ.
            KeyDate = topic.LocalStartDate;
            ActualStartDate = actualPeriod.StartDate.Value;
            ActualEndDate = actualPeriod.EndDate.Value;
            // The user-friendly end depends on IsAllDay; the nullable result is unwrapped with
            // .Value, which throws InvalidOperationException if it is null.
            ActualUserFriendlyEndDate = Period.GetUserFriendlyEndDate(topic.IsAllDay, actualPeriod.EndDate).Value;

            // Type is assigned before the Color line, because that line reads the Type property to
            // choose the topic color.
            Type = topic.Type;
            Name = topic.Name;
            Description = topic.Description;
            IsAllDay = topic.IsAllDay;
            IsAnniversary = topic.IsAnniversary;
            IsHoliday = topic.IsHoliday;
            Color = PredefinedColors.GetTopicColor(Type, App.Engine.GetCachedDefaultColorConfig());
            IsImportant = topic.IsImportant;
            // IsRepeated is true exactly when the topic has a non-null Repeat.
            IsRepeated = topic.Repeat != null;

            RepeatString = topic.ToRepeatString();

            CreateDate = topic.LocalCreateDate;
        }

        /// <summary>
        /// Recomputes Color from the current Type and the given config, overwriting whatever Color
        /// held before.
        /// </summary>
        public virtual void Apply(DefaultColorConfig defaultColorConfig)
        {
            Color = PredefinedColors.GetTopicColor(Type, defaultColorConfig);
        }

        #endregion

        #region Properties

        public Period ActualPeriod { get; private set; }

        public Topic Topic { get; private set; }

        public override SchedulableItemType SchedulableItemType
        {
            get { return SchedulableItemType.Topic; }
        }

        /// <summary>
        /// The topic's own local start date, set by Apply independently of the occurrence period.
        /// </summary>
        public DateTime KeyDate
        {
            get { return keyDate; }
            set { SetProperty(ref keyDate, value, "KeyDate"); }
        }
        private DateTime keyDate;

        public DateTime ActualStartDate
        {
            get { return actualStartDate; }
            // DisplayedStartDate is passed as an extra name because it returns this field; the end
            // dates below follow the same pattern.
            set { SetProperty(ref actualStartDate, value, "ActualStartDate", "DisplayedStartDate"); }
        }
        private DateTime actualStartDate;

        public override DateTime DisplayedStartDate
        {
            get
            {
                return ActualStartDate;
            }
        }

        public DateTime ActualEndDate
        {
            get { return actualEndDate; }
            set { SetProperty(ref actualEndDate, value, "ActualEndDate", "DisplayedEndDate"); }
        }
        private DateTime actualEndDate;

        public override DateTime DisplayedEndDate
        {
            get { return ActualEndDate; }
        }

        public DateTime ActualUserFriendlyEndDate
        {
            get { return actualUserFriendlyEndDate; }
            set
            {
                SetProperty(ref actualUserFriendlyEndDate, value, "ActualUserFriendlyEndDate", "DisplayedUserFriendlyEndDate");
            }
        }
        private DateTime actualUserFriendlyEndDate;

        public override DateTime DisplayedUserFriendlyEndDate
        {
            get { return ActualUserFriendlyEndDate; }
        }

        public TopicType Type
        {
            get { return type; }
            set
            {
                // Every listed name is a getter that reads Type. When SetProperty reports a
                // change, the cached DisplayedName is also cleared, because an empty or whitespace
                // Name falls back to the type's localized name.
                if (SetProperty(ref type, value, "Type", "IsBirthdayTopic", "IsLongServiceTopic", "IsLeaveTopic", "IsBusinessTripTopic", "IsResourceTopic", "IsCustomTopic", "LocalizedTypeName", "Icon", "SmallIcon", "DefaultColor", "DisplayedColor", "IsCurrentItem"))
                {
                    displayedName = null;
                    OnPropertyChanged("DisplayedName");
                }
            }
        }
        private TopicType type;

        public bool IsBirthdayTopic
        {
            // These flags read the field directly, and each is refreshed through the Type setter's
            // notification list.
            get { return type == TopicType.Birthday; }
        }

        public bool IsLongServiceTopic
        {
            get { return type == TopicType.LongService; }
        }

        public bool IsLeaveTopic
        {
            get { return type == TopicType.Leave; }
        }

        public bool IsBusinessTripTopic
        {
            get { return type == TopicType.BusinessTrip; }
        }

        public bool IsResourceTopic
        {
            get { return type == TopicType.Resource; }
        }

        public bool IsCustomTopic
        {
            get { return type == TopicType.Custom; }
        }

        public string LocalizedTypeName
        {
            get { return type.ToLocalizedString(); }
        }

        /// <summary>
        /// Looks up a small or large image resource by a per-type key. Any TopicType value not
        /// listed falls through to the throw, so both Icon and SmallIcon throw for such a type.
        /// </summary>
        private ImageSource GetIcon(bool isSmall)
        {
            switch (Type)
            {
                case TopicType.Birthday:
                    return (ImageSource)Application.Current.Resources[isSmall ? "Icon_SmallBirthday" : "Icon_Birthday"];

                case TopicType.BusinessTrip:
                    return (ImageSource)Application.Current.Resources[isSmall ? "Icon_SmallBusinessTrip" : "Icon_BusinessTrip"];

                case TopicType.Leave:
                    return (ImageSource)Application.Current.Resources[isSmall ? "Icon_SmallLeave" : "Icon_Leave"];

                case TopicType.LongService:
                    return (ImageSource)Application.Current.Resources[isSmall ? "Icon_SmallLongService" : "Icon_LongService"];

                case TopicType.Resource:
                    return (ImageSource)Application.Current.Resources[isSmall ? "Icon_SmallResource" : "Icon_Resource"];

                case TopicType.Custom:
                    return (ImageSource)Application.Current.Resources[isSmall ? "Icon_SmallCustomTopic" : "Icon_CustomTopic"];
            }

            throw new ArgumentNullException(String.Format("The Type '{0}' is unknown.", Type));
        }

        public ImageSource Icon
        {
            get { return GetIcon(false); }
        }

        public ImageSource SmallIcon
        {
            get { return GetIcon(true); }
        }

        #region ISchedulableItemViewModel Members

        public override bool IsCurrentItem
        {
            get
            {
                // Birthday and long-service topics are never reported as the current item; every
                // other type defers to the base value.
                if (IsBirthdayTopic || IsLongServiceTopic)
                {
                    return false;
                }

                return base.IsCurrentItem;
            }
            protected set { base.IsCurrentItem = value; }
        }

        public Color DefaultColor
        {
            // Depends only on Type and not on any color config; it is used only when Color is
            // null.
            get { return PredefinedColors.GetDefaultTopicColor(Type); }
        }

        public Color? Color
        {
            get { return color; }
            // Raises DisplayedColor too, since that getter resolves to Color ?? DefaultColor.
            set { SetProperty(ref color, value, "Color", "DisplayedColor"); }
        }
        private Color? color;

        public override Color DisplayedColor
        {
            get { return Color ?? DefaultColor; }
        }

        #endregion

        #region ITypedItemViewModel Members

        public string Name
        {
            get { return name; }
            set
            {
                // A changed name invalidates the cached DisplayedName the same way a type change
                // does.
                if (SetProperty(ref name, value, "Name"))
                {
                    displayedName = null;
                    OnPropertyChanged("DisplayedName");
                }
            }
        }
        private string name;

        public virtual string DisplayedName
        {
            get
            {
                // Computed on the first read after an invalidation. For example, a Name of "  "
                // with Type Birthday gives the localized Birthday name, while a non-blank Name is
                // shown as is.
                if (displayedName == null)
                {
                    displayedName = !String.IsNullOrWhiteSpace(Name) ? Name : Type.ToLocalizedString();
                }

                return displayedName;
            }
        }
        private string displayedName;

        #endregion

        #region INamedItemViewModel Members

        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value, "Description"); }
        }
        private string description;

        #endregion

        #region IEnduringItemViewModel Members

        public bool IsAllDay
        {
            get { return isAllDay; }
            set { SetProperty(ref isAllDay, value, "IsAllDay", "DisplayedIsAllDay"); }
        }
        private bool isAllDay;

        public override bool DisplayedIsAllDay
        {
            get { return IsAllDay; }
        }

        #endregion

        public bool IsAnniversary
        {
            get { return isAnniversary; }
            set { SetProperty(ref isAnniversary, value, "IsAnniversary", "DisplayedIsAnniversary"); }
        }
        private bool isAnniversary;

        public override bool DisplayedIsAnniversary
        {
            get { return IsAnniversary; }
        }

        public bool IsHoliday
        {
            get { return isHoliday; }
            set { SetProperty(ref isHoliday, value, "IsHoliday", "DisplayedIsHoliday"); }
        }
        private bool isHoliday;

        public override bool DisplayedIsHoliday
        {
            get { return IsHoliday; }
        }

        public bool IsImportant
        {
            get { return isImportant; }
            set { SetProperty(ref isImportant, value, "IsImportant"); }
        }
        private bool isImportant;

        public bool IsRepeated
        {
            get { return isRepeated; }
            set { SetProperty(ref isRepeated, value, "IsRepeated"); }
        }
        private bool isRepeated;

        public string RepeatString
        {
            get { return repeatString; }
            set { SetProperty(ref repeatString, value, "RepeatString"); }
        }
        private string repeatString;

        #region IUserSetViewModel Members

        public ObservableCollection<UserViewModel> UserViewModels
        {
            get
            {
                // Created empty on the first read. Unlike the task's file links, no change handler
                // is attached here.
                if (userViewModels == null)
                {
                    userViewModels = new ObservableCollection<UserViewModel>();
                }

                return userViewModels;
            }
        }
        private ObservableCollection<UserViewModel> userViewModels;

        public ListCollectionView UserCollectionView
        {
            get
            {
                // Built once over UserViewModels and sorted by Name ascending, then Id ascending,
                // then Key descending. It wraps the same collection, so later additions to
                // UserViewModels appear in it.
                if (userCollectionView == null)
                {
                    userCollectionView = new ListCollectionView(UserViewModels);

                    userCollectionView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    userCollectionView.SortDescriptions.Add(new SortDescription("Id", ListSortDirection.Ascending));
                    userCollectionView.SortDescriptions.Add(new SortDescription("Key", ListSortDirection.Descending));
                }

                return userCollectionView;
            }
        }
        private ListCollectionView userCollectionView;

        #endregion

        #region IDatedItemViewModel Members

        /// <summary>
        /// Nullable here, unlike the task view model's CreateDate, and copied from the topic's
        /// LocalCreateDate in Apply.
        /// </summary>
        public DateTime? CreateDate
        {
            get { return createDate; }
            set { SetProperty(ref createDate, value, "CreateDate", "DisplayedCreateDate"); }
        }
        private DateTime? createDate;

        public override DateTime? DisplayedCreateDate
        {
            get { return CreateDate; }
        }

        #endregion

        #endregion
    }
}
