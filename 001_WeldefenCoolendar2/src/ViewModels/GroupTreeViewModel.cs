/*
 * Drives a group tree. It loads groups through GroupTreeViewItemViewModel and the engine, then
 * rebuilds the tree under a hidden root with an All node at the top. It then expands and selects
 * either the single top-level group or each group along the path to a requested group. The static
 * LoadDataAsync fetches the data and reports once through a callback. The instance LoadAsync takes
 * that result and uses BeginInvoke to change tree nodes and ContentViewState, which moves from
 * Progress to Normal or, through CheckAsyncEndedIsSuccess, to Error. IsEnabled follows the
 * connection state and is refreshed from the Update overrides.
 */
using System;
using System.Linq;
using System.Threading;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.ViewModels;
using System.Windows.Threading;

using System.Windows.Input;
using Weldefen.Coolendar2Api.Client;

namespace Weldefen.Coolendar2.ViewModels
{
    public class GroupTreeViewModel : UpdatableViewModel
    {
        /// <summary>
        /// Set only by UpdateIsEnabled, so it is true while the engine reports a connection; unlike
        /// CanLoadAsync it ignores identity and whether a load is in progress.
        /// </summary>
        bool isEnabled;
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                SetProperty(ref isEnabled, value, "IsEnabled");
            }
        }

        GroupTreeViewItemViewModel selectedItem;
        public GroupTreeViewItemViewModel SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                SetProperty(ref selectedItem, value, "SelectedItem");
            }
        }

        GroupTreeViewItemViewModel hiddenRoot;

        /// <summary>
        /// Created lazily on first access with this view model's Dispatcher, named "hidden" and
        /// flagged as a dummy whose children count as loaded. LoadAsync clears its children and
        /// then adds the All node, so the code below reads GroupViewModels[0] as that node.
        /// </summary>
        public GroupTreeViewItemViewModel HiddenRoot
        {
            get
            {
                if (hiddenRoot == null)
                {
                    hiddenRoot = new GroupTreeViewItemViewModel(Dispatcher)
                    {
                        Name = "hidden",
                        IsDummy = true,
                        IsChildrenLoaded = true,
                    };
                }

                return hiddenRoot;
            }
        }

        public GroupTreeViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        /// <summary>
        /// Result of LoadDataAsync. GroupPath is null when the All group was requested; otherwise
        /// it lists the groups from the top down to the requested one, and LoadAsync walks them
        /// node by node.
        /// </summary>
        public class LoadDataResult
        {
            public LoadDataResult()
            {

            }

            public Coolendar2Api.DataContracts.GroupPath GroupPath{get;set;}
        }

        /// <summary>
        /// Returns true on success. On failure it hands the error to the callback directly on the
        /// current thread, not through the thread pool, and returns false so the caller stops.
        /// </summary>
        static bool CheckAsyncEndedEventArgs(AsyncEndedEventArgs e, Action<AsyncEndedEventArgs<LoadDataResult>> callback)
        {
            if (e.IsSuccess)
            {
                return true;
            }

            if (callback != null)
            {
                callback(new AsyncEndedEventArgs<LoadDataResult>(e.Error));
            }

            return false;
        }

        /// <summary>
        /// Loads the requested group first, then loads either the single top-level group under All
        /// or every group on the path to the key, and invokes callback once with the outcome;
        /// forceRefresh is passed to every load.
        /// </summary>
        public static void LoadDataAsync(int groupKey, Action<AsyncEndedEventArgs<GroupTreeViewModel.LoadDataResult>> callback = null, bool forceRefresh = false)
        {
            GroupTreeViewItemViewModel.LoadAsync(groupKey, e =>
            {
                if (!CheckAsyncEndedEventArgs(e, callback))
                {
                    return;
                }

                // For the All key, a lone top-level group is also loaded so LoadAsync can expand
                // it; with zero or several groups the result is reported at once, and GroupPath is
                // null in both cases.
                if (groupKey == Coolendar2Api.DataContracts.Authorizer.AllGroupKey)
                {
                    if (e.Result.Groups.Count == 1)
                    {
                        int topLevelGroupKey = e.Result.Groups[0].Group.Key;

                        GroupTreeViewItemViewModel.LoadAsync(topLevelGroupKey, e2 =>
                        {
                            if (!CheckAsyncEndedEventArgs(e2, callback))
                            {
                                return;
                            }

                            if (callback != null)
                            {
                                // Success results are delivered on a thread-pool thread, so the
                                // callback must not touch UI objects directly; LoadAsync marshals
                                // its work back with BeginInvoke.
                                ThreadPool.QueueUserWorkItem(s =>
                                {
                                    callback(new AsyncEndedEventArgs<LoadDataResult>(null, new LoadDataResult
                                    {
                                        GroupPath = null,
                                    }));
                                }
                                );
                            }

                        }, forceRefresh);
                    }
                    else if (callback != null)
                    {
                        ThreadPool.QueueUserWorkItem(s => callback(new AsyncEndedEventArgs<LoadDataResult>(null, new LoadDataResult
                        {
                            GroupPath = null,
                        })));
                    }
                }
                else
                {
                    // For any other key, the engine is asked for the group path, and the matching
                    // entry is picked by GroupKey from the returned list.
                    App.Engine.GetGroupPathAsync(new int[] { groupKey }, e2 =>
                    {
                        if (!CheckAsyncEndedEventArgs(e2, callback))
                        {
                            return;
                        }

                        var path = e2.Result.FirstOrDefault(p => p.GroupKey == groupKey);

                        // A missing or empty path means the key cannot be resolved, and it is
                        // reported as an error carrying the S_GroupKeyIsNotValid resource text.
                        if (path == null || path.Groups.Count == 0)
                        {
                            if (callback != null)
                            {
                                ThreadPool.QueueUserWorkItem(s => callback(new AsyncEndedEventArgs<LoadDataResult>(new Exception(Resources.S_GroupKeyIsNotValid))));
                            }
                        }
                        else
                        {
                            // All groups on the path load concurrently, and these locals are
                            // shared by their completion callbacks to count finished loads and
                            // remember a failure.
                            object syncLock = new object();
                            int callCount = 0;
                            Exception exception = null;

                            for (int i = 0; i < path.Groups.Count; i++)
                            {
                                var group = path.Groups[i];

                                var key = group.Key;
                                // Every completion, success or failure, increments callCount under
                                // syncLock, and only the completion that brings it to
                                // path.Groups.Count posts the callback. Example: a path of three
                                // groups yields three completions, and the third posts either the
                                // path or the recorded exception.
                                GroupTreeViewItemViewModel.LoadAsync(key, e3 =>
                                    {
                                        if (!e3.IsSuccess)
                                        {
                                            exception = e3.Error;
                                        }

                                        bool lockTaken = false;
                                        try
                                        {
                                            // Passing lockTaken lets the finally block call Exit
                                            // only if the lock was actually acquired.
                                            Monitor.Enter(syncLock, ref lockTaken);
                                            callCount++;

                                            if (callCount == path.Groups.Count && callback != null)
                                            {
                                                ThreadPool.QueueUserWorkItem(s =>
                                                    {
                                                        if (exception == null)
                                                        {
                                                            callback(new AsyncEndedEventArgs<LoadDataResult>(null, new LoadDataResult
                                                                   {
                                                                       GroupPath = path,
                                                                   }));
                                                        }
                                                        else
                                                        {
                                                            callback(new AsyncEndedEventArgs<LoadDataResult>(exception));
                                                        }
                                                    }
                                                );
                                            }
                                        }
                                        finally
                                        {
                                            if (lockTaken)
                                            {
                                                Monitor.Exit(syncLock);
                                            }
                                        }
                                    },
                                    forceRefresh
                                );
                            }

                        }

                    },
                    forceRefresh
                    );
                }

            },
            forceRefresh
            );
        }

        /// <summary>
        /// Loading requires an identity, a live connection and no load already in progress.
        /// </summary>
        public bool CanLoadAsync(bool forceRefresh = false)
        {
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected && !IsInProgress;
        }

        /// <summary>
        /// On failure it posts the Error state and message to the dispatcher and returns false, so
        /// the caller abandons the rest of its chain. The failed args are expected to carry a
        /// non-null Error.
        /// </summary>
        bool CheckAsyncEndedIsSuccess(AsyncEndedEventArgs e)
        {
            if (e.IsSuccess)
            {
                return true;
            }

            BeginInvoke(() =>
                {
                    ContentViewState = ContentViewState.Error;
                    ErrorMessage = e.Error.Message;
                }
            );

            return false;
        }

        /// <summary>
        /// Returns silently when CanLoadAsync is false. Otherwise it sets Progress, posts the
        /// clearing of the tree before LoadDataAsync starts, and rebuilds the tree on the
        /// dispatcher once the data arrives.
        /// </summary>
        public void LoadAsync(int groupKey = Coolendar2Api.DataContracts.Authorizer.AllGroupKey, bool forceRefresh = false)
        {
            if (!CanLoadAsync(forceRefresh))
            {
                return;
            }

            ContentViewState = ContentViewState.Progress;

            BeginInvoke(() =>
                {
                    HiddenRoot.GroupViewModels.Clear();
                }
            );

            LoadDataAsync(groupKey, e =>
                {
                    if (!CheckAsyncEndedIsSuccess(e))
                    {
                        return;
                    }

                    BeginInvoke(() =>
                        {
                            // Each successful load adds a fresh All node as the first child of the
                            // just-cleared hidden root.
                            HiddenRoot.GroupViewModels.Add(new GroupTreeViewItemViewModel(Dispatcher)
                                {
                                    Key = Coolendar2Api.DataContracts.Authorizer.AllGroupKey,
                                    IsDummy = false,
                                    Name = Resources.N_AllGroup,
                                    IsChildrenLoaded = true,
                                });

                            var path = e.Result.GroupPath;

                            // No path: it loads the All node, then expands and selects it. If the
                            // All node has exactly one child group, that child is loaded and
                            // expanded too before the state returns to Normal.
                            if (path == null)
                            {
                                HiddenRoot.GroupViewModels[0].LoadAsync(e2 =>
                                    {
                                        if (!CheckAsyncEndedIsSuccess(e2))
                                        {
                                            return;
                                        }

                                        BeginInvoke(() =>
                                            {
                                                HiddenRoot.GroupViewModels[0].IsExpanded = true;
                                                HiddenRoot.GroupViewModels[0].IsSelected = true;

                                                if (HiddenRoot.GroupViewModels[0].GroupViewModels.Count == 1)
                                                {
                                                    HiddenRoot.GroupViewModels[0].GroupViewModels[0].LoadAsync(e3 =>
                                                        {
                                                            if (!CheckAsyncEndedIsSuccess(e3))
                                                            {
                                                                return;
                                                            }

                                                            BeginInvoke(() =>
                                                                {
                                                                    HiddenRoot.GroupViewModels[0].GroupViewModels[0].IsExpanded = true;
                                                                    ContentViewState = ContentViewState.Normal;
                                                                }
                                                            );
                                                        },
                                                        forceRefresh
                                                    );
                                                }
                                                else
                                                {
                                                    ContentViewState = ContentViewState.Normal;
                                                }
                                            }
                                        );
                                    },
                                    forceRefresh
                                );
                            }
                            else
                            {
                                // With a path, the tree is walked down from the All node one level
                                // per load. currentItemViewModel and currentGroupIndex are
                                // captured by the callback and advanced by it.
                                GroupTreeViewItemViewModel currentItemViewModel = HiddenRoot.GroupViewModels[0];
                                int currentGroupIndex = 0;

                                // Declared as null first so the lambda can refer to itself and
                                // pass itself to the next node's LoadAsync.
                                Action<AsyncEndedEventArgs<GroupTreeViewItemViewModel.LoadResult>> callback = null;

                                callback = e2 =>
                                {
                                    if (!CheckAsyncEndedIsSuccess(e2))
                                    {
                                        return;
                                    }

                                    BeginInvoke(() =>
                                    {
                                        currentItemViewModel.IsExpanded = true;

                                        // Example: path [A, B]. After All loads, the index is 0,
                                        // so A is found among All's children, the index becomes 1
                                        // and A loads. Then B is found, the index becomes 2 and B
                                        // loads. Now the index equals Count, so B is selected and
                                        // the state returns to Normal.
                                        if (currentGroupIndex == path.Groups.Count)
                                        {
                                            currentItemViewModel.IsSelected = true;
                                            ContentViewState = ContentViewState.Normal;
                                        }
                                        else
                                        {
                                            // The lookup runs immediately with the current index,
                                            // before the increment below moves it to the next path
                                            // entry.
                                            currentItemViewModel = currentItemViewModel.GroupViewModels.FirstOrDefault(p => p.Key == path.Groups[currentGroupIndex].Key);

                                            // If a path group is not among the loaded children,
                                            // the selection falls back to the All node and the
                                            // walk stops without an error.
                                            if (currentItemViewModel == null)
                                            {
                                                HiddenRoot.GroupViewModels[0].IsSelected = true;
                                                ContentViewState = ContentViewState.Normal;
                                                return;
                                            }

                                            currentGroupIndex++;
                                            currentItemViewModel.LoadAsync(callback, forceRefresh);
                                        }
                                    }
                                );
                                };

                                currentItemViewModel.LoadAsync(callback, forceRefresh);
                            }
                        }
                    );
                },forceRefresh
            );

        }

        void UpdateIsEnabled()
        {
            IsEnabled = App.Engine.ConnectionInfo.IsConnected;
        }

        /// <summary>
        /// Connection or identity changes refresh IsEnabled on the dispatcher; other state types
        /// reach only the base implementation.
        /// </summary>
        protected override void Update(Coolendar2Api.Client.StateType stateType, Coolendar2Api.Client.TagType tagType, object tag)
        {
            base.Update(stateType, tagType, tag);

            switch (stateType)
            {
                case Coolendar2Api.Client.StateType.Connection:
                case Coolendar2Api.Client.StateType.Identity:

                    BeginInvoke(() =>
                        {
                            UpdateIsEnabled();
                        }
                    );

                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// The parameterless update always refreshes IsEnabled on the dispatcher after the base
        /// update.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            BeginInvoke(() =>
                {
                    UpdateIsEnabled();
                }
            );
        }
    }
}
