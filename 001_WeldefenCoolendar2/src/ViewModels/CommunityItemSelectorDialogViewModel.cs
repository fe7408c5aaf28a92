/*
 * View model for a dialog that picks groups or users from the community view, either to grant read
 * or read-write authority or to choose a single owner. Mode sets the title text and whether the
 * group and user lists allow multi-selection; changing Mode re-applies that rule, and the lazily
 * built CommunityViewModel applies it once when first created. Each add or set command reads the
 * current selection, converts the chosen items to data contracts and raises AddGroupRequested,
 * AddUserRequested or SetOwnerRequested for subscribers to act on, while CloseCommand raises
 * CloseRequested. LoadAsync starts the community load and puts the content into the Normal state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels {
    public class CommunityItemSelectorDialogViewModel : ContentViewModel {
        public CommunityItemSelectorDialogViewModel(Dispatcher dispatcher)
            : base(dispatcher) { }

        /// <summary>
        /// Maps each of the three known modes to a localized title; any other Mode value, such as
        /// an enum value cast from an out-of-range number, throws InvalidOperationException.
        /// </summary>
        public string Title {
            get {
                switch (Mode) {
                    case CommunityItemSelectorDialogMode.ReadGroupNUserSelection:
                        return Properties.Resources.CommunityItemSelectorDialogView_Title_AddReadAuthority;
                    case CommunityItemSelectorDialogMode.ReadWriteGroupNUserSelection:
                        return Properties.Resources.CommunityItemSelectorDialogView_Title_AddReadWriteAuthority;
                    case CommunityItemSelectorDialogMode.OwnerSelection:
                        return Properties.Resources.CommunityItemSelectorDialogView_Title_SetOwner;
                    default:
                        throw new InvalidOperationException(String.Format("The Mode '{0}' is unknown.", Mode));
                }
            }
        }

        CommunityItemSelectorDialogMode mode;

        public CommunityItemSelectorDialogMode Mode {
            get { return mode; }
            set {
                // Title and the three Is...Mode flags are all derived from Mode, so their change
                // notifications are raised here too; selection mode is re-adjusted only when
                // SetProperty reports a change.
                if (SetProperty(ref mode, value, "Mode", "Title", "IsOwnerSelectionMode", "IsReadGroupNUserSelectionMode", "IsReadWriteGroupNUserSelectionMode"))
                    AdjustGroupListNUserListSelectionMode();
            }
        }

        public bool IsOwnerSelectionMode {
            get { return Mode == CommunityItemSelectorDialogMode.OwnerSelection; }
            // Setting true switches Mode, while setting false just reassigns the current Mode, so
            // radio-button style bindings only take effect for the option being checked.
            set { Mode = value ? CommunityItemSelectorDialogMode.OwnerSelection : Mode; }
        }

        public bool IsReadGroupNUserSelectionMode {
            get { return Mode == CommunityItemSelectorDialogMode.ReadGroupNUserSelection; }
            set { Mode = value ? CommunityItemSelectorDialogMode.ReadGroupNUserSelection : Mode; }
        }

        public bool IsReadWriteGroupNUserSelectionMode {
            get { return Mode == CommunityItemSelectorDialogMode.ReadWriteGroupNUserSelection; }
            set { Mode = value ? CommunityItemSelectorDialogMode.ReadWriteGroupNUserSelection : Mode; }
        }

        CommunityViewModel communityViewModel;

        public CommunityViewModel CommunityViewModel {
            get {
                // The field is assigned before AdjustGroupListNUserListSelectionMode runs because
                // that method reads this property and would otherwise re-enter creation endlessly.
                if (communityViewModel == null) {
                    communityViewModel = new CommunityViewModel(Dispatcher);
                    AdjustGroupListNUserListSelectionMode();
                }
                return communityViewModel;
            }
        }

        DelegateCommand closeCommand;
        public ICommand CloseCommand {
            get {
                if (closeCommand == null) {
                    closeCommand = new DelegateCommand(OnCloseRequested);
                }
                return closeCommand;
            }
        }

        DelegateCommand addGroupCommand;
        public ICommand AddGroupCommand {
            get {
                if (addGroupCommand == null) {
                    addGroupCommand = new DelegateCommand(() => {
                        IList<Group> groups = null;
                        // In group search mode every list item flagged IsSelected is collected, so
                        // several groups can be sent; otherwise only the tree's single selected
                        // node is wrapped in a one-element array.
                        if (CommunityViewModel.IsGroupSearch) {
                            groups = CommunityViewModel.GroupListViewModel.GroupCollectionView.Cast<GroupListItemViewModel>().Where(p => p.IsSelected).Select(p => (Group)p.ToDataContract()).ToArray();
                        } else {
                            groups = new[] { (Group)CommunityViewModel.GroupTreeViewModel.SelectedItem.ToDataContract() };
                        }
                        OnAddGroupRequested(new AddGroupRequestedEventArgs(groups));
                    }, () => {
                        // CanExecute: the list needs a SelectedItem in search mode, while in tree
                        // mode the selected node must exist and must not be the all-groups node.
                        return CommunityViewModel.IsGroupSearch ?
                            (CommunityViewModel.GroupListViewModel.SelectedItem != null) :
                            (CommunityViewModel.GroupTreeViewModel.SelectedItem != null && !CommunityViewModel.GroupTreeViewModel.SelectedItem.IsAllGroup);
                    });
                }
                return addGroupCommand;
            }
        }

        DelegateCommand addUserCommand;
        public ICommand AddUserCommand {
            get {
                if (addUserCommand == null) {
                    addUserCommand = new DelegateCommand(() => {
                        // Collects every item flagged IsSelected, although the command is enabled
                        // by the list's SelectedItem alone, so the sent array may differ from the
                        // focused item.
                        var users = CommunityViewModel.UserListViewModel.UserCollectionView.Cast<UserListItemViewModel>().Where(p => p.IsSelected).Select(p => (User)p.ToDataContract()).ToArray();
                        OnAddUserRequested(new AddUserRequestedEventArgs(users));
                    }, () => {
                        return CommunityViewModel.UserListViewModel.SelectedItem != null;
                    });
                }
                return addUserCommand;
            }
        }

        DelegateCommand setOwnerCommand;
        public ICommand SetOwnerCommand {
            get {
                if (setOwnerCommand == null) {
                    setOwnerCommand = new DelegateCommand(() => {
                        // Only the list's single SelectedItem becomes the owner; owner mode turns
                        // multi-selection off, so only one user can be chosen.
                        OnSetOwnerRequested(new SetOwnerRequestedEventArgs((User)CommunityViewModel.UserListViewModel.SelectedItem.ToDataContract()));
                    }, () => {
                        return (CommunityViewModel.UserListViewModel.SelectedItem != null);
                    });
                }
                return setOwnerCommand;
            }
        }

        void AdjustGroupListNUserListSelectionMode() {
            // Both lists allow multi-selection in the two read modes and are limited to single
            // selection in owner mode.
            CommunityViewModel.GroupListViewModel.IsMultiSelectionAllowed = CommunityViewModel.UserListViewModel.IsMultiSelectionAllowed = !IsOwnerSelectionMode;
        }

        /// <summary>
        /// forceRefresh defaults to false and is passed through unchanged; the state is set to
        /// Normal as soon as CommunityViewModel.LoadAsync returns.
        /// </summary>
        public void LoadAsync(bool forceRefresh = false) {
            CommunityViewModel.LoadAsync(forceRefresh);
            ContentViewState = ContentViewState.Normal;
        }

        #region CloseRequested

        public event EventHandler CloseRequested;

        protected virtual void OnCloseRequested() {
            // The handler is copied to a local before the null check so that an unsubscribe
            // between the check and the call cannot cause a null reference; the other raisers
            // follow the same pattern.
            var handler = CloseRequested;
            if (handler != null) { handler(this, EventArgs.Empty); }
        }

        #endregion

        #region AddGroupRequested

        /// <summary>
        /// Rejects a null list but accepts an empty one, which the search-mode collection can
        /// produce when no item is flagged.
        /// </summary>
        public class AddGroupRequestedEventArgs : EventArgs {
            public AddGroupRequestedEventArgs(IList<Coolendar2Api.DataContracts.Group> groups) {
                if (groups == null) throw new ArgumentNullException("groups");
                Groups = groups;
            }

            public IList<Coolendar2Api.DataContracts.Group> Groups { get; private set; }
        }

        public event EventHandler<AddGroupRequestedEventArgs> AddGroupRequested;

        protected virtual void OnAddGroupRequested(AddGroupRequestedEventArgs e) {
            var handler = AddGroupRequested;
            if (handler != null) { handler(this, e); }
        }

        #endregion

        #region AddUserRequested

        /// <summary>
        /// Same contract as the group args: a null list throws ArgumentNullException, while an
        /// empty array is passed through.
        /// </summary>
        public class AddUserRequestedEventArgs : EventArgs {
            public AddUserRequestedEventArgs(IList<Coolendar2Api.DataContracts.User> users) {
                if (users == null) throw new ArgumentNullException("users");
                Users = users;
            }

            public IList<Coolendar2Api.DataContracts.User> Users { get; private set; }
        }

        public event EventHandler<AddUserRequestedEventArgs> AddUserRequested;

        protected virtual void OnAddUserRequested(AddUserRequestedEventArgs e) {
            var handler = AddUserRequested;
            if (handler != null) { handler(this, e); }
        }

        #endregion

        #region SetOwnerRequested

        public class SetOwnerRequestedEventArgs : EventArgs {
            /// <summary>
            /// The owner user must not be null; SetOwnerCommand supplies it from the list's
            /// SelectedItem.
            /// </summary>
            public SetOwnerRequestedEventArgs(Coolendar2Api.DataContracts.User user) {
                if (user == null) throw new ArgumentNullException("user");
                User = user;
            }

            public Coolendar2Api.DataContracts.User User { get; private set; }
        }

        public event EventHandler<SetOwnerRequestedEventArgs> SetOwnerRequested;

        protected virtual void OnSetOwnerRequested(SetOwnerRequestedEventArgs e) {
            var handler = SetOwnerRequested;
            if (handler != null) { handler(this, e); }
        }

        #endregion
    }
}
