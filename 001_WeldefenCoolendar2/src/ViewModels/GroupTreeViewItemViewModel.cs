/*
 * Backs one node of a lazily loaded group tree. Each node keeps its child nodes in an observable
 * collection, shows them through a sorted view, and loads them from the engine the first time it
 * is expanded. The static LoadAsync fetches a group's children and then each child's own children,
 * so the instance LoadAsync can tell which new nodes need an expander. Until a load finishes, a
 * node holds a single dummy child that shows loading text, and the instance method replaces it on
 * the dispatcher once results or an error arrive. IsChildrenLoaded records whether that swap has
 * happened, and IsExpanded checks it so a node is not reloaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    public class GroupTreeViewItemViewModel : GroupViewModel
    {
        /// <summary>
        /// Builds the dummy node that LoadAsync puts under a group so the tree shows an expander
        /// and loading text before the real children arrive; IsDummy sets it apart from nodes built
        /// from a Group.
        /// </summary>
        public GroupTreeViewItemViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
            Name = Properties.Resources.N_Loading + "...";
            IsDummy = true;
        }

        public GroupTreeViewItemViewModel(Dispatcher dispatcher, Group group)
            : base(dispatcher, group)
        {
        }

        private bool isExpanded;

        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                // Loading starts only when SetProperty reports a change to expanded and the
                // children are not loaded yet; collapsing, or expanding an already loaded node,
                // starts nothing.
                if (SetProperty(ref isExpanded, value, () => IsExpanded))
                {
                    if (IsExpanded && !IsChildrenLoaded)
                    {
                        LoadAsync();
                    }
                }
            }
        }

        private bool isSelected;

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                SetProperty(ref isSelected, value, () => IsSelected);
            }
        }

        /// <summary>
        /// Set false at the start of each load and true once the real children are in place, or
        /// right away for a node known to have no children.
        /// </summary>
        private bool isChildrenLoaded;

        public bool IsChildrenLoaded
        {
            get
            {
                return isChildrenLoaded;
            }
            set
            {
                SetProperty(ref isChildrenLoaded, value, () => IsChildrenLoaded);
            }
        }

        private bool isDummy;

        public bool IsDummy
        {
            get
            {
                return isDummy;
            }
            set
            {
                SetProperty(ref isDummy, value, () => IsDummy);
            }
        }

        /// <summary>
        /// Created on first access, so a node's child collection exists even before any load has
        /// run.
        /// </summary>
        private ObservableCollection<GroupTreeViewItemViewModel> groupViewModels;

        public ObservableCollection<GroupTreeViewItemViewModel> GroupViewModels
        {
            get
            {
                if (groupViewModels == null)
                {
                    groupViewModels = new ObservableCollection<GroupTreeViewItemViewModel>();
                }
                return groupViewModels;
            }
        }

        private ListCollectionView groupCollectionView;

        /// <summary>
        /// Built once over GroupViewModels, so it follows later adds and clears; sorts by Priority
        /// highest first, then Name ascending, with Key descending breaking any remaining ties.
        /// </summary>
        public ListCollectionView GroupCollectionView
        {
            get
            {
                if (groupCollectionView == null)
                {
                    groupCollectionView = new ListCollectionView(GroupViewModels);
                    groupCollectionView.SortDescriptions.Add(new SortDescription("Priority", ListSortDirection.Descending));
                    groupCollectionView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    groupCollectionView.SortDescriptions.Add(new SortDescription("Key", ListSortDirection.Descending));
                }
                return groupCollectionView;
            }
        }

        #region Loading

        /// <summary>
        /// Returns true on success; on failure hands the error to the callback, if there is one,
        /// and returns false so the caller stops.
        /// </summary>
        private static bool CheckAsyncEndedEventArgs(AsyncEndedEventArgs e, Action<AsyncEndedEventArgs<LoadResult>> callback)
        {
            if (e.IsSuccess)
            {
                return true;
            }
            if (callback != null)
            {
                callback(new AsyncEndedEventArgs<LoadResult>(e.Error));
            }
            return false;
        }

        /// <summary>
        /// groupKey 가 -1일 경우 서버에 따라 int.MaxValue로 대체된다.
        /// </summary>
        public static void LoadAsync(int groupKey, Action<AsyncEndedEventArgs<LoadResult>> callback = null, bool forceRefresh = false)
        {
            // For the all-groups key, a server whose cached metadata version is 2.0.18 or lower
            // gets int.MaxValue instead; without cached metadata the key is sent unchanged.
            if (groupKey == Authorizer.AllGroupKey)
            {
                var cachedMetadata = App.Engine.GetCachedMetadata();
                if (cachedMetadata != null && new Version(cachedMetadata.Version) <= new Version(2, 0, 18))
                {
                    groupKey = int.MaxValue;
                }
            }

            App.Engine.GetGroupAsync(new GroupFilter(true) { ParentKey = groupKey }, null, null, (e) =>
            {
                if (!CheckAsyncEndedEventArgs(e, callback)) return;

                IList<Group> children = e.Result;
                // With no children the loop below would start no calls and the completion count
                // would never be reached, so success is reported here with an empty Groups list.
                if (children.Count == 0)
                {
                    if (callback != null)
                    {
                        callback.Invoke(new AsyncEndedEventArgs<LoadResult>(null, new LoadResult()
                        {
                            Groups = new List<LoadResultGroup>()
                        }));
                    }
                    return;
                }

                // Each child's own children are fetched in parallel: childrenOfChildren gathers
                // results in the order they complete, callCount counts finished replies, and
                // exception keeps the first failure.
                List<LoadResultGroup> childrenOfChildren = new List<LoadResultGroup>();
                int callCount = 0;
                Exception exception = null;
                for (int i = 0; i < children.Count; i++)
                {
                    Group group = children[i];
                    App.Engine.GetGroupAsync(new GroupFilter(true) { ParentKey = group.Key }, null, null, (e2) =>
                    {
                        // After the first failure, later results are no longer added, but every
                        // reply still counts toward completion.
                        if (exception == null && e2.IsSuccess)
                        {
                            lock (childrenOfChildren)
                            {
                                childrenOfChildren.Add(new LoadResultGroup
                                {
                                    Group = group,
                                    Children = e2.Result
                                });
                            }
                        }
                        else if (exception == null)
                        {
                            exception = e2.Error;
                        }

                        lock (childrenOfChildren)
                        {
                            callCount++;
                            // The callback fires once, from whichever reply arrives last; with 3
                            // children and the second failing, that last reply reports the error
                            // instead of a partial list.
                            if (callCount == children.Count && callback != null)
                            {
                                if (exception == null)
                                {
                                    callback.Invoke(new AsyncEndedEventArgs<LoadResult>(null, new LoadResult()
                                    {
                                        Groups = childrenOfChildren
                                    }));
                                }
                                else
                                {
                                    callback.Invoke(new AsyncEndedEventArgs<LoadResult>(exception));
                                }
                            }
                        }
                    }, forceRefresh);
                }
            }, forceRefresh);
        }

        /// <summary>
        /// Loading needs a signed-in identity, a live connection and no operation already in
        /// progress on this node.
        /// </summary>
        public bool CanLoadAsync(bool forceRefresh = false)
        {
            return App.Engine.GetIdentity() != null
                && App.Engine.ConnectionInfo.IsConnected
                && !IsInProgress;
        }

        public void LoadAsync(Action<AsyncEndedEventArgs<LoadResult>> callback = null, bool forceRefresh = false)
        {
            // When loading cannot start, the callback still receives a failure, so a caller
            // waiting on it is not left without an answer.
            if (!CanLoadAsync(forceRefresh))
            {
                if (callback != null)
                {
                    callback(new AsyncEndedEventArgs<LoadResult>(LoadAsyncNotAvailableException.Empty));
                }
                return;
            }

            // The node enters the progress state at once, while swapping its children for a single
            // dummy node is queued on the dispatcher at Loaded priority.
            IsChildrenLoaded = false;
            ContentViewState = ViewModels.ContentViewState.Progress;
            BeginInvoke(() =>
            {
                GroupViewModels.Clear();
                GroupViewModels.Add(new GroupTreeViewItemViewModel(Dispatcher));
            }
                , DispatcherPriority.Loaded
                );
            GroupTreeViewItemViewModel.LoadAsync(Key, (e) =>
            {
                if (!e.IsSuccess)
                {
                    // Queued at the same priority as the dummy insert above, so it runs after that
                    // insert and GroupViewModels[0] is the dummy node, which then shows the error
                    // text.
                    BeginInvoke(() =>
                    {
                        ContentViewState = ViewModels.ContentViewState.Error;
                        ErrorMessage = e.Error.Message;
                        GroupViewModels[0].Name = e.Error.Message;
                        if (callback != null)
                        {
                            callback(e);
                        }
                    }
                    , DispatcherPriority.Loaded
                    );
                    return;
                }

                // New nodes are built before switching to the dispatcher. A child with its own
                // children gets a dummy node so the tree offers an expander. A childless child is
                // marked loaded so expanding it never starts a request.
                List<GroupTreeViewItemViewModel> itemViewModels = new List<GroupTreeViewItemViewModel>();
                foreach (LoadResultGroup loadResultGroup in e.Result.Groups)
                {
                    GroupTreeViewItemViewModel itemViewModel = new GroupTreeViewItemViewModel(Dispatcher, loadResultGroup.Group);
                    if (loadResultGroup.Children.Count > 0)
                    {
                        itemViewModel.GroupViewModels.Add(new GroupTreeViewItemViewModel(Dispatcher));
                    }
                    else
                    {
                        itemViewModel.IsChildrenLoaded = true;
                    }
                    itemViewModels.Add(itemViewModel);
                }

                // Swaps the dummy node for the real children, and only then marks this node loaded
                // and normal before calling back.
                BeginInvoke(() =>
                {
                    GroupViewModels.Clear();
                    foreach (GroupTreeViewItemViewModel viewModel in itemViewModels)
                    {
                        GroupViewModels.Add(viewModel);
                    }
                    IsChildrenLoaded = true;
                    ContentViewState = ViewModels.ContentViewState.Normal;
                    if (callback != null)
                    {
                        callback(e);
                    }
                }
                , DispatcherPriority.Loaded
                );
            }, forceRefresh);
        }

        /// <summary>
        /// Pairs one child group with the list of its own children; the instance LoadAsync uses the
        /// count to decide whether that child's node gets a dummy node.
        /// </summary>
        public class LoadResultGroup
        {
            public Group Group { get; set; }
            public IList<Group> Children { get; set; }
        }

        /// <summary>
        /// Result of the static LoadAsync; on success Groups is set to a list, which is empty when
        /// the group has no children.
        /// </summary>
        public class LoadResult
        {
            public IList<LoadResultGroup> Groups { get; set; }
        }
        #endregion
    }
}
