using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Users and groups: the group tree, whose selected group lists its users; or, while searching,
    /// the groups and the users that match the search words.
    /// </summary>
    public class CommunityViewModel : DispatcherViewModel
    {
        private GroupTreeViewModel groupTreeViewModel;
        private GroupListViewModel groupListViewModel;
        private UserListViewModel userListViewModel;
        private string searchWords;
        private bool isGroupSearch;
        private DelegateCommand searchCommand;
        private DelegateCommand cancelSearchCommand;

        public CommunityViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        public GroupTreeViewModel GroupTreeViewModel
        {
            get
            {
                if (this.groupTreeViewModel == null)
                {
                    this.groupTreeViewModel = new GroupTreeViewModel(this.Dispatcher);
                    this.groupTreeViewModel.PropertyChanged += this.GroupTreeViewModel_PropertyChanged;
                }
                return this.groupTreeViewModel;
            }
        }

        public GroupListViewModel GroupListViewModel
        {
            get { return this.groupListViewModel ?? (this.groupListViewModel = new GroupListViewModel(this.Dispatcher)); }
        }

        public UserListViewModel UserListViewModel
        {
            get { return this.userListViewModel ?? (this.userListViewModel = new UserListViewModel(this.Dispatcher)); }
        }

        public string SearchWords
        {
            get { return this.searchWords; }
            set { this.SetProperty(ref this.searchWords, value, "SearchWords"); }
        }

        /// <summary>
        /// <c>true</c> while the search results are shown in place of the group tree.
        /// </summary>
        public bool IsGroupSearch
        {
            get { return this.isGroupSearch; }
            private set { this.SetProperty(ref this.isGroupSearch, value, "IsGroupSearch"); }
        }

        public ICommand SearchCommand
        {
            get { return this.searchCommand ?? (this.searchCommand = new DelegateCommand(() => this.Search(), this.CanSearch)); }
        }

        public ICommand CancelSearchCommand
        {
            get { return this.cancelSearchCommand ?? (this.cancelSearchCommand = new DelegateCommand(this.CancelSearch, () => this.IsGroupSearch)); }
        }

        public bool CanSearch()
        {
            return this.UserListViewModel.CanLoadAsync();
        }

        /// <summary>
        /// Searches the groups and the users by the words; blank words go back to the group tree.
        /// </summary>
        public void Search(bool forceRefresh = false)
        {
            var words = Filter.NormalizeSearchWords(this.searchWords);
            if (words == null)
            {
                this.CancelSearch();
                return;
            }

            if (!this.CanSearch())
                return;

            this.IsGroupSearch = true;
            this.GroupListViewModel.LoadAsync(words, forceRefresh);
            this.UserListViewModel.LoadAsync(null, words, forceRefresh);
        }

        /// <summary>
        /// Leaves the search: the tree is shown again with the users of its selected group.
        /// </summary>
        public void CancelSearch()
        {
            this.SearchWords = null;
            this.IsGroupSearch = false;
            this.LoadUsersOfSelectedGroup(false);
        }

        private void LoadUsersOfSelectedGroup(bool forceRefresh)
        {
            var group = this.GroupTreeViewModel.SelectedItem;
            if (group == null || group.IsDummy)
                return;

            this.UserListViewModel.LoadAsync(group.Key, null, forceRefresh);
        }

        private void GroupTreeViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem" && !this.IsGroupSearch)
                this.LoadUsersOfSelectedGroup(false);
        }

        /// <summary>
        /// Loads the group tree (which then selects the all-users group and so lists its users),
        /// or repeats the search while searching.
        /// </summary>
        public void LoadAsync(bool forceRefresh = false)
        {
            if (this.IsGroupSearch)
            {
                this.Search(forceRefresh);
                return;
            }

            this.GroupTreeViewModel.LoadAsync(forceRefresh: forceRefresh);
        }
    }
}
