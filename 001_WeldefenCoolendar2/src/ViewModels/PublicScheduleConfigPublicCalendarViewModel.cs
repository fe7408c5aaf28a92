/*
 * Adapts a public calendar row for the public schedule configuration screen by adding a culture
 * filter, a selection flag and a color editing command. ApplyFilter sets IsFilterSatisfied, which
 * masks IsSelected without discarding the stored choice. Color edits go to static helpers on
 * PublicScheduleConfigViewModel, with this item passed as a one-element array.
 */
#region USING DIRECTIVES

using Weldefen.Coolendar2Api.DataContracts;

using System.Windows.Input;
using System.Windows.Threading;

using Weldefen.Coolendar2.SourceLibrary;
using System.Windows.Media;

#endregion

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Public schedule configuration public calendar view model.
    /// </summary>
    public class PublicScheduleConfigPublicCalendarViewModel : PublicCalendarViewModel, ISelectableViewModel
    {
        #region CONSTRUCTOR

        /// <summary>
        /// Constructor.
        /// </summary>
        public PublicScheduleConfigPublicCalendarViewModel (Dispatcher dispatcher, Weldefen.CoolendarPublicApi.DataContracts.PublicCalendar publicCalendar, 
            PublicCalendarUserSetting publicCalendarUserSetting = null)
            : base (dispatcher, publicCalendar, publicCalendarUserSetting)
        {
        }

        #endregion

        #region PROPERTIES

        private bool isFilterSatisfied;
        /// <summary>
        /// Gets or sets whether this holiday calendar filter satisfied.
        /// </summary>
        public bool IsFilterSatisfied
        {
            get { return isFilterSatisfied; }
            set
            {
                // IsSelected is notified as well because its value depends on this flag.
                SetProperty (ref isFilterSatisfied, value, "IsFilterSatisfied", "IsSelected");
            }
        }

        private bool isSelected;
        /// <summary>
        /// Gets or sets whether this holiday calendar is selected.
        /// </summary>
        public bool IsSelected
        {
            // While the item is filtered out it reads as unselected, but isSelected keeps the
            // user's choice, so the selection shows again once the filter passes.
            get { return IsFilterSatisfied && isSelected; }
            set { SetProperty (ref isSelected, value, "IsSelected"); }
        }
        
        private DelegateCommand<System.Windows.Media.Color> editColorCommand;
        /// <summary>
        /// Gets the edit color command.
        /// </summary>
        public ICommand EditColorCommand
		{
			get
			{
				if (editColorCommand == null)
				{
                    editColorCommand = new DelegateCommand<System.Windows.Media.Color> (EditColor, CanEditColor);
				}
				return editColorCommand;
			}
		}

        #endregion

        #region METHODS

		/// <summary>
		/// Determines whether the filter is suffice.
		/// </summary>
        public void ApplyFilter (string cultureCode)
        {
            // A null code, as AllCultureCode in the culture selector holds, matches every
            // calendar. Otherwise the comparison ignores case, so a filter of en-us satisfies a
            // calendar whose CultureCode is en-US.
            IsFilterSatisfied = cultureCode == null ? true : string.Compare (CultureCode, cultureCode, ignoreCase: true) == 0;
        }

        public bool CanEditColor (System.Windows.Media.Color color)
        {
            // Wrapping this item in an array lets it use the same helper that takes a collection
            // of calendars, with the chosen color as the command parameter.
            return PublicScheduleConfigViewModel.CanEditPublicCalendarColor (Dispatcher, new [] { this }, color);
        }

        public void EditColor (System.Windows.Media.Color color)
        {
            // The edit is made through the same helper and array as the check above, so the check
            // and the edit see the same set of calendars.
            PublicScheduleConfigViewModel.EditPublicCalendarColor (Dispatcher, new[] { this }, color);
        }

        #endregion
    }
}
