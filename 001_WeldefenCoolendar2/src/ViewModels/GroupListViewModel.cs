/*
 * Keeps a searchable, sorted list of groups for the view. LoadAsync clears the list and calls
 * LoadDataAsync. LoadDataAsync uses CollectGroupsAsync to fetch the group tree one level at a
 * time, starting at the all-groups key, then filters the whole result with IsMatch. Results arrive
 * on a worker thread, so the item view models are built there and added to the bound collection
 * through BeginInvoke. GroupCollectionView and the selection helper both wrap the same
 * GroupViewModels instance. Sorting, current-item tracking and multi-selection therefore always
 * see the same items.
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
using Filter = Weldefen.CoolendarCommonApi.DataContracts.Filter;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// The groups whose name or description holds every search word, found by walking the group
    /// tree from the top, level by level.
    /// </summary>
    public class GroupListViewModel : ContentViewModel
    {
        private ObservableCollection<GroupListItemViewModel> groupViewModels;
        private ListCollectionView groupCollectionView;
        private SelectableViewModelHelper<GroupListItemViewModel> selectableViewModelHelper;
        private bool isMultiSelectionAllowed = true;

        public GroupListViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        /// <summary>
        /// Created lazily and never replaced. The collection view and the selection helper keep a
        /// reference to this one instance, so it must only be cleared and refilled, not reassigned.
        /// </summary>
        private ObservableCollection<GroupListItemViewModel> GroupViewModels
        {
            get { return this.groupViewModels ?? (this.groupViewModels = new ObservableCollection<GroupListItemViewModel>()); }
        }

        /// <summary>
        /// Sorted as the group tree sorts its children: priority, name, then key.
        /// </summary>
        public ListCollectionView GroupCollectionView
        {
            get
            {
                if (this.groupCollectionView == null)
                {
                    this.groupCollectionView = new ListCollectionView(this.GroupViewModels);
                    // Priority runs from highest to lowest, and names run A to Z. For example,
                    // priority 2 "Zeta" comes before priority 1 "Alpha", and two groups with the
                    // same priority and name are ordered by the higher key first.
                    this.groupCollectionView.SortDescriptions.Add(new SortDescription("Priority", ListSortDirection.Descending));
                    this.groupCollectionView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    this.groupCollectionView.SortDescriptions.Add(new SortDescription("Key", ListSortDirection.Descending));
                    // Moving the current item, whether by a click or through the SelectedItem
                    // setter, raises a change notice for SelectedItem so its bindings read it
                    // again.
                    this.groupCollectionView.CurrentChanged += (_, e) => this.OnPropertyChanged("SelectedItem");
                }
                return this.groupCollectionView;
            }
        }

        /// <summary>
        /// The current item of the list (the one last clicked).
        /// </summary>
        public GroupListItemViewModel SelectedItem
        {
            // Returns null when the view has no current item, for example right after a load has
            // cleared the list.
            get { return (GroupListItemViewModel)this.GroupCollectionView.CurrentItem; }
            set { this.GroupCollectionView.MoveCurrentTo(value); }
        }

        public bool IsMultiSelectionAllowed
        {
            get { return this.isMultiSelectionAllowed; }
            set { this.SetProperty(ref this.isMultiSelectionAllowed, value, "IsMultiSelectionAllowed"); }
        }

        private SelectableViewModelHelper<GroupListItemViewModel> SelectableViewModelHelper
        {
            get { return this.selectableViewModelHelper ?? (this.selectableViewModelHelper = new SelectableViewModelHelper<GroupListItemViewModel>(this.GroupViewModels)); }
        }

        public ICommand SelectAllCommand
        {
            get { return this.SelectableViewModelHelper.SelectAllCommand; }
        }

        public IList<GroupListItemViewModel> GetSelectedItems()
        {
            // Copied to an array, so the caller's list does not change when a later load clears or
            // refills the collection.
            return this.GroupViewModels.GetSelectedItems().ToArray();
        }

        /// <summary>
        /// <c>true</c> when every word of the normalized search words is in one of the texts,
        /// ignoring case.
        /// </summary>
        public static bool IsMatch(string searchWords, params string[] texts)
        {
            // A null result means there are no search words, so every group matches.
            searchWords = Filter.NormalizeSearchWords(searchWords);
            if (searchWords == null)
                return true;

            // Each word may be found in a different text. For example, the words "sales tokyo"
            // match the name "Tokyo office" with the description "Sales team", because "tokyo" is
            // in the name and "sales" is in the description.
            return searchWords.Split(' ').All(word =>
                texts.Any(text => text != null && text.IndexOf(word, StringComparison.CurrentCultureIgnoreCase) >= 0));
        }

        /// <summary>
        /// Collects every group under the given parents, asking for all parents of a level at once;
        /// calls done once, with the first error or null.
        /// </summary>
        private static void CollectGroupsAsync(IList<int> parentKeys, List<Group> groups, Action<Exception> done, bool forceRefresh)
        {
            // Ends the recursion: a level with no parents to ask about means the whole tree has
            // been collected.
            if (parentKeys.Count == 0)
            {
                done(null);
                return;
            }

            var children = new List<Group>();
            // Counts the replies still outstanding for this level. Only the reply that brings it
            // to zero continues the walk.
            var remaining = parentKeys.Count;
            Exception error = null;

            foreach (var parentKey in parentKeys)
            {
                App.Engine.GetGroupAsync(new GroupFilter(true) { ParentKey = parentKey }, null, null, e =>
                {
                    // Replies may arrive on different threads, so this lock guards children,
                    // remaining and error together.
                    lock (children)
                    {
                        // Keeps only the first error of the level. Results that succeed are still
                        // gathered but are dropped if any reply failed.
                        if (e.IsSuccess)
                            children.AddRange(e.Result);
                        else if (error == null)
                            error = e.Error;

                        // Every reply except the last one returns here, so done is called, or the
                        // next level started, exactly once per level.
                        if (--remaining > 0)
                            return;
                    }

                    if (error != null)
                    {
                        done(error);
                        return;
                    }

                    // The level's children are added only after every reply has arrived. Their
                    // keys then become the parents of the next level, so a level without children
                    // ends the walk.
                    groups.AddRange(children);
                    CollectGroupsAsync(children.Select(p => p.Key).ToArray(), groups, done, forceRefresh);
                }, forceRefresh);
            }
        }

        /// <summary>
        /// The callback gets the matching groups, or the first error, on a worker thread.
        /// </summary>
        public static void LoadDataAsync(string searchWords, Action<AsyncEndedEventArgs<IList<Group>>> callback, bool forceRefresh = false)
        {
            var groups = new List<Group>();

            // The walk starts below the all-groups key. Only the children of each key are added,
            // so the root group itself is never in the result.
            CollectGroupsAsync(new[] { Authorizer.AllGroupKey }, groups, error =>
            {
                if (error != null)
                {
                    callback(new AsyncEndedEventArgs<IList<Group>>(error));
                    return;
                }

                // The search words are applied only after the whole tree has been fetched, so a
                // matching group is found even when its parent does not match.
                callback(new AsyncEndedEventArgs<IList<Group>>(null, groups.Where(p => IsMatch(searchWords, p.Name, p.Description)).ToArray()));
            }, forceRefresh);
        }

        public bool CanLoadAsync()
        {
            return App.Engine.GetIdentity() != null
                && App.Engine.ConnectionInfo.IsConnected
                && !this.IsInProgress;
        }

        public void LoadAsync(string searchWords, bool forceRefresh = false)
        {
            // Skips the load when there is no identity, no connection, or a load already running.
            if (!this.CanLoadAsync())
                return;

            this.ContentViewState = ContentViewState.Progress;
            // Cleared before the request goes out, so old results are not shown while the new ones
            // load.
            this.GroupViewModels.Clear();

            LoadDataAsync(searchWords, e =>
            {
                if (!e.IsSuccess)
                {
                    this.BeginInvoke(() =>
                    {
                        this.ContentViewState = ContentViewState.Error;
                        this.ErrorMessage = e.Error.Message;
                    });
                    return;
                }

                // The view models are built on the worker thread. Only adding them to the bound
                // collection is sent to the dispatcher.
                var itemViewModels = e.Result.Select(p => new GroupListItemViewModel(this.Dispatcher, p)).ToArray();

                this.BeginInvoke(() =>
                {
                    foreach (var itemViewModel in itemViewModels)
                        this.GroupViewModels.Add(itemViewModel);

                    // Empty is shown when no group matched the search words, which is a different
                    // state from an error.
                    this.ContentViewState = this.GroupViewModels.Count > 0 ? ContentViewState.Normal : ContentViewState.Empty;
                });
            }, forceRefresh);
        }
    }
}
