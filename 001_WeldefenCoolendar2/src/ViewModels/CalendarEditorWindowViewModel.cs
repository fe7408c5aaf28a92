/*
 * Holds the editable state of one calendar and turns it back into a Calendar contract for the
 * engine. LoadAsync fetches the calendar (unless the key is null), then the owner and shared
 * users, then the shared groups, and Apply copies them into the properties and into two authority
 * lists, one read-write and one read-only. The move and remove commands change those lists, and a
 * move takes the item out of the other list. Save builds a Calendar through ToCalendar, which
 * normalizes and validates it, then adds or edits it through the engine and finishes with the
 * attachments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Adds or edits one calendar: name, description, color, owner, the users and groups that may
    /// read it or read and add to it, and attachments. Saving goes through the engine's
    /// AddCalendarAsync or EditCalendarAsync, then the attachments.
    /// </summary>
    public class CalendarEditorWindowViewModel : FileAttachableEditorWindowViewModel
    {
        /// <summary>
        /// The calendar as loaded, or null for a new one; ToCalendar starts from it when it is set,
        /// rather than from a fresh Calendar(true).
        /// </summary>
        private Calendar calendar;
        private string name;
        private string description;
        private Color defaultColor;
        /// <summary>
        /// ToCalendar writes OwnerKey -1 while this is null.
        /// </summary>
        private UserViewModel ownerViewModel;
        /// <summary>
        /// Shared users and groups whose authority includes Create; read-only ones go to the other
        /// list.
        /// </summary>
        private ObservableCollection<CommunityItemViewModel> readWriteAuthorityCommunityItemViewModels;
        private ObservableCollection<CommunityItemViewModel> readAuthorityCommunityItemViewModels;
        /// <summary>
        /// Sorted views over the two lists, built on first read.
        /// </summary>
        private ListCollectionView readWriteAuthorityCommunityItemCollectionView;
        private ListCollectionView readAuthorityCommunityItemCollectionView;
        /// <summary>
        /// Each command takes the list box's SelectedItems as its parameter.
        /// </summary>
        private DelegateCommand<System.Collections.IList> moveToReadAuthorityCommand;
        private DelegateCommand<System.Collections.IList> moveToReadWriteAuthorityCommand;
        private DelegateCommand<System.Collections.IList> removeAuthorityCommunityItemCommand;

        public CalendarEditorWindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        protected override FileLinkTargetType TargetType
        {
            get { return FileLinkTargetType.Calendar; }
        }

        public override string WindowTitle
        {
            // IsNew picks between the add and the edit title.
            get { return this.IsNew ? Properties.Resources.CalendarEditorWindow_Title_AddCalendar : Properties.Resources.CalendarEditorWindow_Title_EditCalendar; }
        }

        public override bool IsAttachmentSupported
        {
            get
            {
                // When no metadata is cached, attachments count as unsupported.
                var coreMetadata = App.Engine.GetCachedMetadata();
                return coreMetadata != null && coreMetadata.IsCalendarAttachedFileSupported;
            }
        }

        #region Properties

        public string Name
        {
            get { return this.name; }
            set { this.SetEditedProperty(ref this.name, value, "Name"); }
        }

        public string Description
        {
            get { return this.description; }
            set { this.SetEditedProperty(ref this.description, value, "Description"); }
        }

        /// <summary>
        /// The color the calendar's schedules have for users who chose none.
        /// </summary>
        public Color DefaultColor
        {
            get { return this.defaultColor; }
            set { this.SetEditedProperty(ref this.defaultColor, value, "DefaultColor"); }
        }

        public UserViewModel OwnerViewModel
        {
            get { return this.ownerViewModel; }
            set { this.SetEditedProperty(ref this.ownerViewModel, value, "OwnerViewModel"); }
        }

        public ObservableCollection<CommunityItemViewModel> ReadWriteAuthorityCommunityItemViewModels
        {
            // Created on first read, so the CollectionChanged handler from
            // CreateAuthorityCollection is attached once per list.
            get { return this.readWriteAuthorityCommunityItemViewModels ?? (this.readWriteAuthorityCommunityItemViewModels = this.CreateAuthorityCollection()); }
        }

        public ObservableCollection<CommunityItemViewModel> ReadAuthorityCommunityItemViewModels
        {
            get { return this.readAuthorityCommunityItemViewModels ?? (this.readAuthorityCommunityItemViewModels = this.CreateAuthorityCollection()); }
        }

        public ListCollectionView ReadWriteAuthorityCommunityItemCollectionView
        {
            // Built over the lazily created collection and sorted by
            // CommunityItemViewModel.DefaultSortDescriptions: groups first, then name, then key.
            get { return this.readWriteAuthorityCommunityItemCollectionView ?? (this.readWriteAuthorityCommunityItemCollectionView = CommunityItemViewModel.CreateSortedView(this.ReadWriteAuthorityCommunityItemViewModels)); }
        }

        public ListCollectionView ReadAuthorityCommunityItemCollectionView
        {
            get { return this.readAuthorityCommunityItemCollectionView ?? (this.readAuthorityCommunityItemCollectionView = CommunityItemViewModel.CreateSortedView(this.ReadAuthorityCommunityItemViewModels)); }
        }

        private ObservableCollection<CommunityItemViewModel> CreateAuthorityCollection()
        {
            var collection = new ObservableCollection<CommunityItemViewModel>();
            // Every add, remove or clear on either list calls MarkDirty, including the Clear and
            // Add calls that Apply makes while loading.
            collection.CollectionChanged += (_, e) => this.MarkDirty();
            return collection;
        }

        /// <summary>
        /// The move and remove commands take the list box's SelectedItems.
        /// </summary>
        public ICommand MoveToReadAuthorityCommand
        {
            get
            {
                // The selection is converted to data contracts on each can-execute check; a null
                // parameter disables the command.
                return this.moveToReadAuthorityCommand ?? (this.moveToReadAuthorityCommand = new DelegateCommand<System.Collections.IList>(
                    p => this.MoveAuthorityCommunityItem(ToDataContracts(p), false),
                    p => p != null && this.CanMoveAuthorityCommunityItem(ToDataContracts(p), false)));
            }
        }

        public ICommand MoveToReadWriteAuthorityCommand
        {
            get
            {
                return this.moveToReadWriteAuthorityCommand ?? (this.moveToReadWriteAuthorityCommand = new DelegateCommand<System.Collections.IList>(
                    p => this.MoveAuthorityCommunityItem(ToDataContracts(p), true),
                    p => p != null && this.CanMoveAuthorityCommunityItem(ToDataContracts(p), true)));
            }
        }

        public ICommand RemoveAuthorityCommunityItemCommand
        {
            get
            {
                return this.removeAuthorityCommunityItemCommand ?? (this.removeAuthorityCommunityItemCommand = new DelegateCommand<System.Collections.IList>(
                    p =>
                    {
                        // The selection is copied to an array first, because removing items from
                        // the bound lists can change the list p refers to.
                        var items = p.Cast<CommunityItemViewModel>().ToArray();
                        // The prompt gets the number of groups and the number of users; any answer
                        // but OK leaves both lists unchanged.
                        if (UIHelper.AskDeleteCommunityItemsFromShareList(items.Count(q => q.IsGroup), items.Count(q => !q.IsGroup)) != System.Windows.MessageBoxResult.OK)
                            return;
                        foreach (var item in items)
                        {
                            // Each item is removed from both lists, because the command does not
                            // know which list it came from.
                            this.ReadWriteAuthorityCommunityItemViewModels.Remove(item);
                            this.ReadAuthorityCommunityItemViewModels.Remove(item);
                        }
                    },
                    p => p != null && p.Count > 0 && this.CanDropCommunityItem()));
            }
        }

        private static IList<CommunityItem> ToDataContracts(System.Collections.IList viewModels)
        {
            // A null selection gives an empty array, and CanMoveAuthorityCommunityItem then
            // returns false because Any finds nothing.
            return viewModels == null ? new CommunityItem[0] : viewModels.Cast<CommunityItemViewModel>().Select(p => p.ToDataContract()).ToArray();
        }

        #endregion

        #region Sharing

        public bool CanDropCommunityItem()
        {
            // Changes are allowed only outside view mode and while IsNormal holds.
            return !this.IsViewMode && this.IsNormal;
        }

        /// <summary>
        /// True when one of the items is not yet in the list it is moved to.
        /// </summary>
        public bool CanMoveAuthorityCommunityItem(IList<CommunityItem> communityItems, bool isWriteAuthority)
        {
            var target = isWriteAuthority ? this.ReadWriteAuthorityCommunityItemViewModels : this.ReadAuthorityCommunityItemViewModels;
            // Example: moving [A, B] to read-write while A is already there gives true, because B
            // is not.
            return this.CanDropCommunityItem() && communityItems != null && communityItems.Any(p => !target.Any(q => q.Represents(p)));
        }

        /// <summary>
        /// Puts the items in the chosen list, taking them out of the other one: a user or group has
        /// one authority.
        /// </summary>
        public void MoveAuthorityCommunityItem(IList<CommunityItem> communityItems, bool isWriteAuthority)
        {
            // The check is repeated because callers can reach this method without going through
            // the command's can-execute.
            if (!this.CanMoveAuthorityCommunityItem(communityItems, isWriteAuthority))
                return;

            var target = isWriteAuthority ? this.ReadWriteAuthorityCommunityItemViewModels : this.ReadAuthorityCommunityItemViewModels;
            var other = isWriteAuthority ? this.ReadAuthorityCommunityItemViewModels : this.ReadWriteAuthorityCommunityItemViewModels;
            // Items already in the target are skipped; the filter is run once, through ToArray,
            // before any add.
            foreach (var communityItem in communityItems.Where(p => !target.Any(q => q.Represents(p))).ToArray())
            {
                // The matches are copied with ToArray, because removing from an
                // ObservableCollection while enumerating it throws.
                foreach (var item in other.Where(p => p.Represents(communityItem)).ToArray())
                    other.Remove(item);
                // The target gets a new view model built from the data contract, not the instance
                // that was selected.
                target.Add(CommunityItemViewModel.Create(this.Dispatcher, communityItem));
            }
        }

        #endregion

        #region Loading

        /// <summary>
        /// Loads the calendar with that key, or prepares a new one owned by the user when the key
        /// is null.
        /// </summary>
        public void LoadAsync(int? calendarKey = null, Action<AsyncEndedEventArgs> callback = null, bool refreshIfSameKey = true)
        {
            // CanStartLoad decides from the key, refreshIfSameKey and the callback whether this
            // load starts at all.
            if (!this.CanStartLoad(calendarKey, refreshIfSameKey, callback))
                return;

            // The identity is read once and used both as the owner of a new calendar and for the
            // view-mode decision in Apply.
            var identity = App.Engine.GetIdentity();
            // Runs after the calendar is known (null for a new one): users first, then groups,
            // then EndLoad with Apply.
            Action<Calendar> loadCommunity = loadedCalendar =>
            {
                // Example: owner 5 sharing with users 5 and 8 gives keys [5, 8] after Distinct; a
                // new calendar asks only for the signed-in user.
                var userKeys = new[] { loadedCalendar != null ? loadedCalendar.OwnerKey : identity.Key }
                    .Concat(loadedCalendar != null ? loadedCalendar.SharedUsers.Select(p => p.UserKey) : new int[0]).Distinct().ToArray();
                var groupKeys = loadedCalendar != null ? loadedCalendar.SharedGroups.Select(p => p.GroupKey).ToArray() : new int[0];
                App.Engine.GetUserByKeyAsync(userKeys, e2 =>
                {
                    // A failed user lookup ends the load with its error; groups are not fetched
                    // and Apply is not passed to EndLoad.
                    if (!e2.IsSuccess)
                    {
                        this.EndLoad(e2.Error, null, callback);
                        return;
                    }
                    // Apply is handed to EndLoad together with the group lookup's error, so
                    // EndLoad decides whether it runs.
                    App.Engine.GetGroupByKeyAsync(groupKeys, e3 =>
                        this.EndLoad(e3.Error, () => this.Apply(loadedCalendar, e2.Result, e3.Result, identity), callback));
                });
            };

            if (calendarKey == null)
            {
                loadCommunity(null);
                return;
            }

            App.Engine.GetCalendarByKeyAsync(new[] { calendarKey.Value }, e =>
            {
                // An empty result with no engine error still fails the load, as an
                // InvalidOperationException with the invalid-calendar message.
                if (!e.IsSuccess || !e.Result.Any())
                    this.EndLoad(e.Error ?? new InvalidOperationException(Properties.Resources.S_InvalidCalendar), null, callback);
                else
                    loadCommunity(e.Result[0]);
            }, true);
        }

        private void Apply(Calendar loadedCalendar, IList<User> users, IList<Group> groups, Identity identity)
        {
            this.calendar = loadedCalendar;
            // For a new calendar, a fresh Calendar(true) owned by the signed-in user supplies the
            // starting name, description and color.
            var source = loadedCalendar ?? new Calendar(true) { OwnerKey = identity.Key };
            this.Key = loadedCalendar != null ? loadedCalendar.Key : (int?)null;
            this.Name = source.Name;
            this.Description = source.Description;
            this.DefaultColor = source.DefaultColor;

            var owner = users.FirstOrDefault(p => p.Key == source.OwnerKey);
            // When the owner is not among the returned users, the view model is built from the key
            // alone.
            this.OwnerViewModel = owner != null ? new UserViewModel(this.Dispatcher, owner) : new UserViewModel(this.Dispatcher, source.OwnerKey);

            // The lists are cleared first so that loading again does not add the same users and
            // groups twice.
            this.ReadWriteAuthorityCommunityItemViewModels.Clear();
            this.ReadAuthorityCommunityItemViewModels.Clear();
            foreach (var sharedUser in source.SharedUsers)
            {
                var user = users.FirstOrDefault(p => p.Key == sharedUser.UserKey);
                // Only the Create bit decides the list: an authority that includes Create goes to
                // read-write, anything else to read-only.
                var list = (sharedUser.Authority & Authority.Create) == Authority.Create ? this.ReadWriteAuthorityCommunityItemViewModels : this.ReadAuthorityCommunityItemViewModels;
                list.Add(user != null ? new UserViewModel(this.Dispatcher, user) : new UserViewModel(this.Dispatcher, sharedUser.UserKey));
            }
            foreach (var sharedGroup in source.SharedGroups)
            {
                var group = groups.FirstOrDefault(p => p.Key == sharedGroup.GroupKey);
                var list = (sharedGroup.Authority & Authority.Create) == Authority.Create ? this.ReadWriteAuthorityCommunityItemViewModels : this.ReadAuthorityCommunityItemViewModels;
                list.Add(group != null ? new GroupViewModel(this.Dispatcher, group) : new GroupViewModel(this.Dispatcher, sharedGroup.GroupKey));
            }

            // View mode applies only to a loaded calendar whose viewer is neither an admin nor its
            // owner; a new calendar is always editable.
            this.IsViewMode = loadedCalendar != null && !(identity.IsAdmin || identity.Key == loadedCalendar.OwnerKey);
        }

        #endregion

        #region Saving

        public Calendar ToCalendar(out string error)
        {
            error = null;
            // Starts from the loaded calendar when there is one, so the edit sends back its Key.
            var result = this.calendar != null ? new Calendar(this.calendar) : new Calendar(true);
            result.Name = this.name;
            result.Description = this.description;
            result.DefaultColor = this.defaultColor;
            result.OwnerKey = this.OwnerViewModel != null ? this.OwnerViewModel.Key : -1;
            // Users from the read-write list get Authority.ReadWrite and those from the read list
            // get Authority.Read; read-write entries come first.
            result.SharedUsers = this.ReadWriteAuthorityCommunityItemViewModels.Where(p => !p.IsGroup).Select(p => new CalendarSharedUser(true) { UserKey = p.Key, Authority = Authority.ReadWrite })
                .Concat(this.ReadAuthorityCommunityItemViewModels.Where(p => !p.IsGroup).Select(p => new CalendarSharedUser(true) { UserKey = p.Key, Authority = Authority.Read })).ToArray();
            result.SharedGroups = this.ReadWriteAuthorityCommunityItemViewModels.Where(p => p.IsGroup).Select(p => new CalendarSharedGroup(true) { GroupKey = p.Key, Authority = Authority.ReadWrite })
                .Concat(this.ReadAuthorityCommunityItemViewModels.Where(p => p.IsGroup).Select(p => new CalendarSharedGroup(true) { GroupKey = p.Key, Authority = Authority.Read })).ToArray();

            try
            {
                // Normalize runs before Validate; an exception from either becomes the error text
                // and a null result.
                result.Normalize();
                result.Validate();
            }
            catch (Exception ex)
            {
                error = Properties.Resources.S_InvalidCalendar + System.Environment.NewLine + ex.Message;
                return null;
            }
            return result;
        }

        public override void Save()
        {
            string error;
            // Validation happens before BeginSave, so invalid input only shows an error and no
            // save is started.
            var newCalendar = this.ToCalendar(out error);
            if (newCalendar == null)
            {
                UIHelper.ShowError(error);
                return;
            }
            // When BeginSave refuses, nothing is sent to the engine.
            if (!this.BeginSave())
                return;

            if (this.IsNew)
            {
                // A new calendar's attachments are saved against the key in the engine's first
                // result.
                App.Engine.AddCalendarAsync(new[] { newCalendar }, e =>
                {
                    if (!e.IsSuccess)
                        this.EndSave(Properties.Resources.S_FailedToSaveCalendar + System.Environment.NewLine + e.Error.Message);
                    else
                        this.SaveAttachmentsNEndSave(e.Result[0]);
                });
            }
            else
            {
                // An edited calendar keeps the key it was loaded with, so its attachments use
                // newCalendar.Key.
                App.Engine.EditCalendarAsync(new[] { newCalendar }, e =>
                {
                    if (!e.IsSuccess)
                        this.EndSave(Properties.Resources.S_FailedToSaveCalendar + System.Environment.NewLine + e.Error.Message);
                    else
                        this.SaveAttachmentsNEndSave(newCalendar.Key);
                });
            }
        }

        #endregion
    }
}
