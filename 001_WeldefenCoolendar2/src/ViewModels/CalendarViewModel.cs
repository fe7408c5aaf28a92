/*
 * Holds a calendar and the current user's setting for it as bindable properties. Apply(Calendar)
 * copies the calendar's fields, works out ownership from the engine identity and then re-applies
 * the stored user setting. The setting supplies importance, the chosen color and the in-use flag.
 * ActualColor combines the chosen color with the calendar's default, and attached file links live
 * in a lazily created observable collection that is also exposed through IFileLinkContainer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Threading;
using Weldefen.Coolendar2Api;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// This class manages calendar.
    /// </summary>
    public class CalendarViewModel : DispatcherViewModel, IFileLinkContainer
    {
        private int key;
        private bool isOwner;
        private int ownerKey;
        private string name;
        private string description;
        private DateTime createDate;
        private bool isImportant;
        private Color defaultColor;
        private Color? color;
        private bool isInUse;

        /// <summary>
        /// Created on first access by AttachedFileLinks, which also hooks its change event.
        /// </summary>
        private ObservableCollection<FileLink> attachedFileLinks;

        public Calendar Calendar { get; private set; }

        public CalendarUserSetting CalendarUserSetting { get; private set; }

        /// <summary>
        /// Initializes new instance.
        /// </summary>
        public CalendarViewModel(Dispatcher dispatcher, Calendar calendar, CalendarUserSetting calendarUserSetting = null)
            : base(dispatcher)
        {
            if (calendar == null)
            {
                throw new ArgumentNullException(nameof(calendar));
            }

            Calendar = calendar;
            CalendarUserSetting = calendarUserSetting;

            // Calendar and CalendarUserSetting are assigned first because
            // Apply(CalendarUserSetting) reads Calendar; Apply(Calendar) also re-applies the
            // stored setting itself.
            Apply(Calendar);
            Apply(CalendarUserSetting);
        }

        /// <summary>
        /// Applies specified calendar.
        /// </summary>
        /// <param name="calendar"></param>
        public virtual void Apply(Calendar calendar)
        {
            // A null calendar throws before any property changes, so the previous state is kept.
            if (calendar == null)
            {
                throw new ArgumentNullException(nameof(calendar));
            }

            Calendar = calendar;

            Key = Calendar.Key;

            // With no identity IsOwner is false; otherwise, for example, identity key 7 with
            // OwnerKey 7 gives true, and OwnerKey 9 gives false.
            var myIdentity = App.Engine.GetIdentity();
            if (myIdentity == null)
            {
                IsOwner = false;
            }
            else
            {
                IsOwner = myIdentity.Key == Calendar.OwnerKey;
            }

            OwnerKey = Calendar.OwnerKey;

            Name = Calendar.Name;
            Description = Calendar.Description;
            CreateDate = Calendar.LocalCreateDate;

            DefaultColor = Calendar.DefaultColor;

            // Re-applied last because IsImportant is derived from the calendar together with the
            // setting, so a new calendar can change it even when the setting is unchanged.
            Apply(CalendarUserSetting);
        }

        /// <summary>
        /// Accepts null: Color then becomes null, so ActualColor falls back to DefaultColor.
        /// Calendar must already be set because GetActualIsImportant is called on it.
        /// </summary>
        public void Apply(CalendarUserSetting calendarUserSetting)
        {
            CalendarUserSetting = calendarUserSetting;

            IsImportant = Calendar.GetActualIsImportant(CalendarUserSetting);

            Color = CalendarUserSetting?.Color;

            // Example: no setting gives true; a setting whose IsInUse is false gives false.
            IsInUse = (calendarUserSetting == null || calendarUserSetting.IsInUse);
        }

        #region key

        /// <summary>
        /// primary key
        /// </summary>
        public int Key
        {
            get { return key; }
            set { SetProperty(ref key, value, nameof(Key)); }
        }

        #endregion

        #region is owner

        /// <summary>
        /// The value determines if I am the owner.
        /// </summary>
        public bool IsOwner
        {
            get { return isOwner; }
            set { SetProperty(ref isOwner, value, nameof(IsOwner)); }
        }

        #endregion

        #region owner key

        /// <summary>
        /// Gets owner key.
        /// </summary>
        public int OwnerKey
        {
            get { return ownerKey; }
            set { SetProperty(ref ownerKey, value, nameof(OwnerKey)); }
        }

        #endregion

        #region name

        /// <summary>
        /// Gets or sets name.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value, nameof(Name)); }
        }

        #endregion

        #region description

        /// <summary>
        /// Gets or sets description.
        /// </summary>
        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value, nameof(Description)); }
        }

        #endregion

        #region createdate

        /// <summary>
        /// Gets or sets created date.
        /// </summary>
        public DateTime CreateDate
        {
            get { return createDate; }
            set { SetProperty(ref createDate, value, nameof(CreateDate)); }
        }

        #endregion

        #region is important

        /// <summary>
        /// Gets or sets IsImportant value.
        /// </summary>
        public bool IsImportant
        {
            get { return isImportant; }
            set { SetProperty(ref isImportant, value, nameof(IsImportant)); }
        }

        #endregion

        #region default color

        public Color DefaultColor
        {
            get { return defaultColor; }
            set
            {
                // ActualColor is named as well because its value is derived from this field.
                SetProperty(ref defaultColor, value,
                    nameof(DefaultColor), nameof(ActualColor));
            }
        }

        #endregion

        #region color

        /// <summary>
        /// Gets or sets the color chosen in the user setting.
        /// </summary>
        public Color? Color
        {
            get { return color; }
            set
            {
                SetProperty(ref color, value,
                    nameof(Color), nameof(ActualColor));
            }
        }

        /// <summary>
        /// Gets the color that is used in calendar view.
        /// </summary>
        public Color ActualColor
        {
            // Example: with Color null the result is DefaultColor; any chosen color takes
            // precedence over the default.
            get { return Color ?? DefaultColor; }
        }

        #endregion

        #region is in use

        public bool IsInUse
        {
            get { return isInUse; }
            set { SetProperty(ref isInUse, value, nameof(IsInUse)); }
        }

        #endregion

        #region file links

        /// <summary>
        /// Returns the same collection as AttachedFileLinks, so reading it through the interface
        /// also creates the collection on first access.
        /// </summary>
        IList<FileLink> IFileLinkContainer.FileLinks => AttachedFileLinks;

        /// <summary>
        /// Gets list of attached file links of the calendar.
        /// </summary>
        public ObservableCollection<FileLink> AttachedFileLinks
        {
            get
            {
                if (attachedFileLinks == null)
                {
                    attachedFileLinks = new ObservableCollection<FileLink>();
                    // Any change to the collection's contents is reported through
                    // OnPropertyChanged as a change of AttachedFileLinks itself.
                    attachedFileLinks.CollectionChanged += delegate
                    {
                        OnPropertyChanged(nameof(AttachedFileLinks));
                    };
                }
                return attachedFileLinks;
            }
        }

        #endregion
    }

}
