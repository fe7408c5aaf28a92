/*
 * Loads users from App.Engine into a sorted, selectable list for the view. The static
 * LoadDataAsync does the fetching: a search by name and login name, then, for a specific group, a
 * second request for the users' expanded standings filtered with IsInGroup. LoadAsync clears the
 * list and shows progress. Inside BeginInvoke it then fills the list or shows the error, using
 * lastLoadNo to drop results from a superseded call. Selection goes through the collection view's
 * current item and a selection helper over the same collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// The users of a group (its subgroups included) or the users whose name or ID holds the
    /// search words.
    /// </summary>
    public class UserListViewModel : ContentViewModel
    {
        private ObservableCollection<UserListItemViewModel> userViewModels;
        private ListCollectionView userCollectionView;
        private SelectableViewModelHelper<UserListItemViewModel> selectableViewModelHelper;
        /// <summary>
        /// On by default; it is only stored and announced here.
        /// </summary>
        private bool isMultiSelectionAllowed = true;

        public UserListViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        private ObservableCollection<UserListItemViewModel> UserViewModels
        {
            get { return this.userViewModels ?? (this.userViewModels = new ObservableCollection<UserListItemViewModel>()); }
        }

        /// <summary>
        /// Sorted by name, then key.
        /// </summary>
        public ListCollectionView UserCollectionView
        {
            get
            {
                if (this.userCollectionView == null)
                {
                    this.userCollectionView = CommunityItemViewModel.CreateSortedView(this.UserViewModels);
                    // Moving the current item, from the view or from the SelectedItem setter,
                    // announces SelectedItem.
                    this.userCollectionView.CurrentChanged += (_, e) => this.OnPropertyChanged("SelectedItem");
                }
                return this.userCollectionView;
            }
        }

        /// <summary>
        /// The current item of the list (the one last clicked).
        /// </summary>
        public UserListItemViewModel SelectedItem
        {
            get { return (UserListItemViewModel)this.UserCollectionView.CurrentItem; }
            set { this.UserCollectionView.MoveCurrentTo(value); }
        }

        public bool IsMultiSelectionAllowed
        {
            get { return this.isMultiSelectionAllowed; }
            set { this.SetProperty(ref this.isMultiSelectionAllowed, value, "IsMultiSelectionAllowed"); }
        }

        private SelectableViewModelHelper<UserListItemViewModel> SelectableViewModelHelper
        {
            // Built over the same collection, so select-all works on the loaded users.
            get { return this.selectableViewModelHelper ?? (this.selectableViewModelHelper = new SelectableViewModelHelper<UserListItemViewModel>(this.UserViewModels)); }
        }

        public ICommand SelectAllCommand
        {
            get { return this.SelectableViewModelHelper.SelectAllCommand; }
        }

        public IList<UserListItemViewModel> GetSelectedItems()
        {
            // Returns a copy, so later reloads don't change the returned list.
            return this.UserViewModels.GetSelectedItems().ToArray();
        }

        /// <summary>
        /// <c>true</c> when one of the user's standings lies in the group or below it; every user
        /// is in the all-users group.
        /// </summary>
        public static bool IsInGroup(int groupKey, UserExpandedStanding standing)
        {
            // The all-users key matches everyone, even without standing data.
            if (groupKey == Authorizer.AllGroupKey)
                return true;

            // A match anywhere in a standing's group path counts. Example: a standing whose path
            // has keys 1, 5 and 9 is in group 5. A null standing or a null path is in no group.
            return standing != null && standing.Standings != null
                && standing.Standings.Any(p => p.GroupPath != null && p.GroupPath.Any(q => q.Key == groupKey));
        }

        /// <summary>
        /// Finds the users by the search words (name or ID; null finds all), then keeps those of
        /// the group when a group key is given. The callback gets them, or the first error, on a
        /// worker thread.
        /// </summary>
        public static void LoadDataAsync(int? groupKey, string searchWords, Action<AsyncEndedEventArgs<IList<User>>> callback, bool forceRefresh = false)
        {
            // Both name and login name are searched; Filter normalizes the words first.
            var filter = new UserFilter(true)
            {
                SearchTargets = UserSearchTargets.Name | UserSearchTargets.LoginName,
                SearchWords = Filter.NormalizeSearchWords(searchWords),
            };
            // Ascending by name; the group filter below keeps this order.
            var sort = new Sort<UserSortTarget>(true) { Target = UserSortTarget.Name, Direction = ListSortDirection.Ascending };

            App.Engine.GetUserAsync(filter, null, sort, e =>
            {
                if (!e.IsSuccess)
                {
                    callback(new AsyncEndedEventArgs<IList<User>>(e.Error));
                    return;
                }

                var users = e.Result;
                // The second request is skipped when no specific group narrows the result or there
                // is nobody to check.
                if (groupKey == null || groupKey == Authorizer.AllGroupKey || users.Count == 0)
                {
                    callback(new AsyncEndedEventArgs<IList<User>>(null, users));
                    return;
                }

                App.Engine.GetUserExpandedStandingAsync(users.Select(p => p.Key).ToArray(), e2 =>
                {
                    if (!e2.IsSuccess)
                    {
                        callback(new AsyncEndedEventArgs<IList<User>>(e2.Error));
                        return;
                    }

                    // A user without a matching standing gets null and is left out. Example: of
                    // users A, B and C, only those with a standing whose path holds groupKey
                    // remain, still in name order.
                    var members = users.Where(p => IsInGroup(groupKey.Value, e2.Result.FirstOrDefault(q => q.UserKey == p.Key))).ToArray();
                    callback(new AsyncEndedEventArgs<IList<User>>(null, members));
                }, forceRefresh);
            }, forceRefresh);
        }

        public bool CanLoadAsync()
        {
            // Needs a signed-in identity and a live connection.
            return App.Engine.GetIdentity() != null
                && App.Engine.ConnectionInfo.IsConnected;
        }

        /// <summary>
        /// A later load replaces an earlier one still running: only the newest result is shown.
        /// </summary>
        public void LoadAsync(int? groupKey, string searchWords, bool forceRefresh = false)
        {
            if (!this.CanLoadAsync())
                return;

            // Each call takes a new number, and the callbacks below compare it with the latest, so
            // a slower earlier load can't overwrite a newer one. Example: loads 3 and 4 start;
            // load 3 finishes last, and its result is dropped.
            var loadNo = ++this.lastLoadNo;
            this.ContentViewState = ContentViewState.Progress;
            // The list empties at once, so users from the last load are not shown during this one.
            this.UserViewModels.Clear();

            LoadDataAsync(groupKey, searchWords, e =>
            {
                if (!e.IsSuccess)
                {
                    this.BeginInvoke(() =>
                    {
                        if (loadNo != this.lastLoadNo)
                            return;

                        this.ContentViewState = ContentViewState.Error;
                        this.ErrorMessage = e.Error.Message;
                    });
                    return;
                }

                // Item view models are built before BeginInvoke, so only adding them to the list
                // happens in the invoked action.
                var itemViewModels = e.Result.Select(p => new UserListItemViewModel(this.Dispatcher, p)).ToArray();

                this.BeginInvoke(() =>
                {
                    if (loadNo != this.lastLoadNo)
                        return;

                    foreach (var itemViewModel in itemViewModels)
                        this.UserViewModels.Add(itemViewModel);

                    // Empty rather than Normal when the search or the group filter left no users.
                    this.ContentViewState = this.UserViewModels.Count > 0 ? ContentViewState.Normal : ContentViewState.Empty;
                });
            }, forceRefresh);
        }

        /// <summary>
        /// Incremented in LoadAsync and compared in its invoked callbacks.
        /// </summary>
        private int lastLoadNo;
    }
}
