#region USING DIRECTIVES

using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.DataContracts;

using System;
using System.ComponentModel;
using System.Windows.Media;

using Resources = Weldefen.Coolendar2.Properties.Resources;
using PublicCalendar = Weldefen.CoolendarPublicApi.DataContracts.PublicCalendar;
using System.Security.Principal;
using System.Windows.Threading;
using System.Globalization;

#endregion

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Public calendar view model.
    /// </summary>
    public class PublicCalendarViewModel : DispatcherViewModel
	{
        #region CONSTRUCTOR

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dispatcher"></param>
        /// <param name="publicCalendar"></param>
        public PublicCalendarViewModel (Dispatcher dispatcher, PublicCalendar publicCalendar,
            PublicCalendarUserSetting publicCalendarUserSetting = null)
            : base (dispatcher)
        {
            // This must run first: Apply (PublicCalendarUserSetting) passes PublicCalendar to
            // GetActualIsInUse, which reads it whenever the setting or its IsInUse is null.
            Apply (publicCalendar);
            // This recomputes IsInUse from the user setting and sets Color, since the call above
            // ran while PublicCalendarUserSetting was still null.
            Apply (publicCalendarUserSetting);
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Gets the public calendar.
        /// </summary>
        public PublicCalendar PublicCalendar { get; private set; }

        /// <summary>
        /// Gets the user setting of the public calendar.
        /// </summary>
        public PublicCalendarUserSetting PublicCalendarUserSetting { get; private set; }

        private string cultureCode;
        /// <summary>
        /// Gets or sets the culture code.
        /// </summary>
        public string CultureCode
        {
            get { return cultureCode; }
            set { SetProperty (ref cultureCode, value, "CultureCode"); }
        }

        private string cultureDisplayName;
        /// <summary>
        /// Gets or sets the culture display name.
        /// </summary>
        public string CultureDisplayName
        {
            get { return cultureDisplayName; }
            set { SetProperty (ref cultureDisplayName, value, "CultureDisplayName"); }
        }

        private int key;
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        public int Key
        {
            get { return key; }
            set { SetProperty (ref key, value, "Key"); }
        }

        private string name;
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { SetProperty (ref name, value, "Name"); }
        }

        private string description;
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            get { return description; }
            set { SetProperty (ref description, value, "Description"); }
        }

        private bool isInUse;
        /// <summary>
        /// Gets or sets whether the calendar is in use.
        /// </summary>
        public bool IsInUse
        {
            get { return isInUse; }
            set { SetProperty (ref isInUse, value, "IsInUse"); }
        }

        private bool isRecommended;
        /// <summary>
        /// Gets or sets whether the calendar is recommended.
        /// </summary>
        public bool IsRecommended
        {
            get { return isRecommended; }
            set { SetProperty (ref isRecommended, value, "IsRecommended"); }
        }

        /// <summary>
        /// Gets the default color.
        /// </summary>
        public System.Windows.Media.Color DefaultColor
        {
            get { return PredefinedColors.DefaultPublicCalendarColor; }
        }

        private System.Windows.Media.Color? color;
        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        public System.Windows.Media.Color? Color
        {
            get { return color; }
            // ActualColor is derived from Color, so it is raised too.
            set { SetProperty (ref color, value, "Color", "ActualColor"); }
        }

        /// <summary>
        /// Gets the actual color.
        /// </summary>
        public System.Windows.Media.Color ActualColor
        {
            // A null Color means the user picked no colour, so the shared default is shown.
            get { return Color ?? DefaultColor; }
        }

        private DateTime createDate;
        /// <summary>
        /// Gets or sets the create date.
        /// </summary>
        public DateTime CreateDate
        {
            get { return createDate; }
            set { SetProperty (ref createDate, value, "CreateDate"); }
        }

        #endregion

		#region METHODS

		/// <summary>
        /// Gets the actual IsInUse.
		/// </summary>
        public static bool GetActualIsInUse (PublicCalendar publicCalendar, PublicCalendarUserSetting publicCalendarUserSetting = null)
		{
            // An explicit user choice always wins. A null IsInUse means no choice was made.
            if (publicCalendarUserSetting != null && publicCalendarUserSetting.IsInUse != null)
			{
                return publicCalendarUserSetting.IsInUse.Value;
			}
			// With no choice, the calendar is on only if it is recommended and its culture code
			// equals the UI culture name exactly (case-sensitive). For example, "de-DE" matches
			// "de-DE" but not "de-de".
			return
                System.Threading.Thread.CurrentThread.CurrentUICulture.Name == publicCalendar.CultureCode &&
                publicCalendar.IsRecommended;
		}

        public virtual void Apply (PublicCalendar publicCalendar)
		{
            if (publicCalendar == null)
			{
                throw new ArgumentNullException ("publicCalendar");
			}

            PublicCalendar = publicCalendar;

            CultureCode = publicCalendar.CultureCode;
            // The CultureInfo constructor throws for a null or unknown code. It runs after
            // PublicCalendar and CultureCode are already set.
            CultureDisplayName = new CultureInfo (publicCalendar.CultureCode).DisplayName;

            Key = publicCalendar.Key;
            Name = publicCalendar.Name;
            Description = publicCalendar.Description;

            // This uses the stored setting, so re-applying a calendar keeps the user's on/off
            // choice.
            IsInUse = GetActualIsInUse (PublicCalendar, PublicCalendarUserSetting);
            IsRecommended = publicCalendar.IsRecommended;

            CreateDate = publicCalendar.LocalCreateDate;
		}

        public void Apply (PublicCalendarUserSetting publicCalendarUserSetting)
        {
            // A null setting is allowed. It drops the user's choice and colour.
            PublicCalendarUserSetting = publicCalendarUserSetting;
            IsInUse = GetActualIsInUse (PublicCalendar, PublicCalendarUserSetting);
            
            // A null setting clears Color, so ActualColor falls back to DefaultColor.
            Color = publicCalendarUserSetting == null ? (System.Windows.Media.Color?) null : publicCalendarUserSetting.Color;
        }

		#endregion
    }
}
