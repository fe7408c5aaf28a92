/*
 * Wraps a calendar list view model with search fields and commands. SearchTarget and SearchWords
 * pass straight through to the list, which holds their values, so this class only raises their
 * change notifications. Searching, cancelling the search and the initial load all go through
 * Search, which loads the first page sorted by name ascending. Refresh instead reloads through the
 * list's own LoadAsync(true). Persisted state is entirely the list's.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// The administrator's window over every calendar: search words and whether they match the
    /// name, the description or the owner, over the existing AllCalendarListViewModel, which lists,
    /// pages, opens and deletes the calendars.
    /// </summary>
    public class AllCalendarManagementWindowViewModel : RefreshableWindowViewModel, IPersistableViewModel, ILoadInitializableViewModel
    {
        private AllCalendarListViewModel allCalendarListViewModel;
        private DelegateCommand searchCommand;
        private DelegateCommand cancelSearchCommand;

        public AllCalendarManagementWindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
            this.WindowTitle = Properties.Resources.AllCalendarManagementWindow_Title;
        }

        public AllCalendarListViewModel AllCalendarListViewModel
        {
            // Created on first access with this window's dispatcher and then kept; every other
            // member reaches the list through this property.
            get { return this.allCalendarListViewModel ?? (this.allCalendarListViewModel = new AllCalendarListViewModel(this.Dispatcher)); }
        }

        public AllCalendarSearchTarget SearchTarget
        {
            get { return this.AllCalendarListViewModel.SearchTarget; }
            set
            {
                this.AllCalendarListViewModel.SearchTarget = value;
                // The value is stored in the list, so the notification for this property is raised
                // by hand.
                this.OnPropertyChanged("SearchTarget");
            }
        }

        public string SearchWords
        {
            get { return this.AllCalendarListViewModel.SearchWords; }
            set
            {
                this.AllCalendarListViewModel.SearchWords = value;
                this.OnPropertyChanged("SearchWords");
            }
        }

        public ICommand SearchCommand
        {
            get { return this.searchCommand ?? (this.searchCommand = new DelegateCommand(this.Search, this.CanSearch)); }
        }

        public ICommand CancelSearchCommand
        {
            get
            {
                return this.cancelSearchCommand ?? (this.cancelSearchCommand = new DelegateCommand(() =>
                {
                    // Clearing the words and searching again runs the search with no words;
                    // CanSearch gates this command as well.
                    this.SearchWords = null;
                    this.Search();
                }, this.CanSearch));
            }
        }

        public bool CanSearch()
        {
            // Both commands are enabled only while the list reports that it can load.
            return this.AllCalendarListViewModel.CanLoadAsync();
        }

        /// <summary>
        /// Loads the first page, by name, for the search target and words as they are.
        /// </summary>
        public void Search()
        {
            if (!this.CanSearch())
                return;

            // Always starts at the first page: with a page size of 50, the range is Index 0, Count
            // 50, whatever page was shown before.
            var range = new Range { Index = 0, Count = this.AllCalendarListViewModel.PageRunnerViewModel.PageSize };
            var sort = new Sort<CalendarSortTarget>(true) { Target = CalendarSortTarget.Name, Direction = ListSortDirection.Ascending };
            this.AllCalendarListViewModel.LoadAsync(range, sort);
        }

        public void InitializeLoadAsync()
        {
            this.Search();
        }

        public override void Refresh()
        {
            if (!this.CanRefresh())
                return;

            // Unlike Search, this does not pass the first-page range or the name sort; it reloads
            // through the list's LoadAsync(true).
            this.AllCalendarListViewModel.LoadAsync(true);
        }

        public string Persist()
        {
            return this.AllCalendarListViewModel.Persist();
        }

        public void Recover(string persistedData)
        {
            this.AllCalendarListViewModel.Recover(persistedData);
            // Recover may change the list's search state under these properties, so bindings are
            // told to read both again.
            this.OnPropertyChanged("SearchTarget", "SearchWords");
        }
    }
}
