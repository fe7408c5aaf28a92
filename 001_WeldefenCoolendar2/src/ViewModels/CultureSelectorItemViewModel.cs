/*
 * Extends the culture view model so that one list entry can stand for every culture. A null
 * culture, which the base Apply rejects, instead fills the item with the localized all-cultures
 * label and a null code. IsAllCulture reads that null code, and its change notification is chained
 * onto Code's.
 */
#region USING DIRECTIVES

using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.CoolendarPublicApi.DataContracts;

using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

using Resources = Weldefen.Coolendar2.Properties.Resources;

#endregion

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Culture selector item view model.
    /// </summary>
    public class CultureSelectorItemViewModel : CultureViewModel
    {
        #region CONSTRUCTOR

        /// <summary>
        /// Constructor.
        /// </summary>
        public CultureSelectorItemViewModel (Dispatcher dispatcher, Culture culture)
            : base (dispatcher, culture)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CultureSelectorItemViewModel (Dispatcher dispatcher)
            : this (dispatcher, null)
        {
        }

        #endregion
        
        #region FIELDS

        /// <summary>
        /// Null marks the all-cultures entry, while real cultures go through the base Apply, which
        /// builds a CultureInfo from their code.
        /// </summary>
        public const string AllCultureCode = null;

        #endregion
        
        #region PROPERTIES

        public bool IsAllCulture
		{
			get { return Code == AllCultureCode; }
		}

		#endregion

        #region METHODS

        /// <summary>
        /// The base constructor also calls this, so the one-argument constructor, which passes
        /// null, ends up in the else branch and never reaches the base null check.
        /// </summary>
        public override void Apply (Culture culture)
        {
            if (culture != null)
            {
                base.Apply (culture);
            }
            else
            {
                Code = AllCultureCode;
                Name = Resources.CultureSelector_N_AllCulture;
                DisplayName = Resources.CultureSelector_N_AllCulture;
                Description = null;
                IsAvailable = true;
                CreateDate = DateTime.Now;
            }
        }

		protected override void OnPropertyChanged (params string[] propertyNames)
		{
            base.OnPropertyChanged (propertyNames);

			// IsAllCulture has no field of its own, so bindings to it only refresh when a Code
			// notification is forwarded here.
			if (propertyNames.Any (p => p == "Code"))
			{
				OnPropertyChanged ("IsAllCulture");
			}
		}

        #endregion
	}
}
