#region USING DIRECTIVES

using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.CoolendarPublicApi.DataContracts;

using System;
using System.ComponentModel;
using System.Windows.Threading;
using System.Globalization;

#endregion

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Culture view model.
    /// </summary>
    public class CultureViewModel : DispatcherViewModel
    {
        #region CONSTRUCTOR

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="culture"></param>
        public CultureViewModel (Dispatcher dispatcher, Culture culture)
            : base (dispatcher)
        {
            // This call is virtual, so a derived override runs before the derived constructor
            // body. CultureSelectorItemViewModel relies on this to accept a null culture.
            Apply (culture);
        }

        #endregion

        #region PROPERTIES

        private string code;
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        public string Code
        {
            get { return code; }
            set { SetProperty (ref code, value, "Code"); }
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

        private string displayName;
        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set { SetProperty (ref displayName, value, "DisplayName"); }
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

        private bool isAvailable;
        /// <summary>
        /// Gets or sets whether the culture is available.
        /// </summary>
        public bool IsAvailable
        {
            get { return isAvailable; }
            set { SetProperty (ref isAvailable, value, "IsAvailable"); }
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
        /// This is called from the constructor. Overrides must not rely on fields that their own
        /// constructor sets.
        /// </summary>
        public virtual void Apply (Culture culture)
        {
            if (culture == null)
            {
                throw new System.ArgumentNullException("culture");
            }

            // This is built before any property is set, so a null or unknown code throws before
            // anything changes.
            CultureInfo cultureInfo = new CultureInfo(culture.Code);

            Code = culture.Code;
            Name = culture.Name;
            // DisplayName comes from .NET for the code, while Name comes from the data contract,
            // so the two can differ.
            DisplayName = cultureInfo.DisplayName;
            Description = culture.Description;
            IsAvailable = culture.IsAvailable;

            CreateDate = culture.LocalCreateDate;
        }

        #endregion
    }
}
