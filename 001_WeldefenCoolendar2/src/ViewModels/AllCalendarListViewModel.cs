using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;
using NotifyCollectionChangedEventArgs = System.Collections.Specialized.NotifyCollectionChangedEventArgs;

namespace Weldefen.Coolendar2.ViewModels
{
	/// <summary>
	///   Represents a view-model object that provides binding of all calendar list UI.
	/// </summary>
	/// <seealso cref="UpdatableViewModel" />
	/// <seealso cref="IPersistableViewModel" />
	/// <seealso cref="IContentCompletableViewModel" />
	public class AllCalendarListViewModel : UpdatableViewModel, IPersistableViewModel, IContentCompletableViewModel
	{
		#region Member variables

		private AllCalendarSearchTarget searchTarget = AllCalendarSearchTarget.Owner;

		private String searchWords;

		private Boolean isPageAvailable;

		private ObservableCollection<AllCalendarListItemViewModel> calendarViewModels;

		private ListCollectionView calendarCollectionView;

		private PageRunnerViewModel pageRunnerViewModel;

		private SelectableViewModelHelper<AllCalendarListItemViewModel> selectableViewModelHelper;

		private DelegateCommand<AllCalendarListItemViewModel> deleteCalendarForRelatedCommand;

		private DelegateCommand deleteCalendarForSelectedCommand;

		#endregion


		#region Constructors

		/// <summary>
		///   Initializes a new instance of the <see cref="AllCalendarListViewModel" /> class with the specified dispatcher.
		/// </summary>
		/// <param name="dispatcher">The associated dispatcher of the view-model.</param>
		/// <exception cref="ArgumentNullException"><paramref name="dispatcher" /> is <c>null</c>.</exception>
		public AllCalendarListViewModel(Dispatcher dispatcher) : base(dispatcher)
		{
		}

		#endregion


		#region Properties

		/// <summary>
		///   Gets or sets a search target for searching.
		/// </summary>
		/// <value>
		///   A search target for searching. The default is <see cref="AllCalendarSearchTarget.Owner" />.
		/// </value>
		public AllCalendarSearchTarget SearchTarget
		{
			get
			{
				return searchTarget;
			}

			set
			{
				SetProperty(ref searchTarget, value, "SearchTarget");
			}
		}


		/// <summary>
		///   Gets or sets a string value that indicates the search words.
		/// </summary>
		/// <value>
		///   A string value that indicates the search words.
		/// </value>
		public String SearchWords
		{
			get
			{
				return searchWords;
			}

			set
			{
				SetProperty(ref searchWords, value, "SearchWords");
			}
		}


		/// <summary>
		///   Gets or sets a value indicating whether to enable prev or next page functionality.
		/// </summary>
		/// <value>
		///   Set to <c>true</c> if enable prev or next page functionality, <c>false</c> otherwise.
		/// </value>
		public Boolean IsPageAvailable
		{
			get
			{
				return isPageAvailable;
			}

			set
			{
				SetProperty(ref isPageAvailable, value, "IsPageAvailable");
			}
		}

		public Boolean IsLargeEnough
		{
			get
			{
				// This is true once the list holds 100 or more items.
				return CalendarViewModels.Count >= LargeEnoughBaseCount;
			}
		}


		private ObservableCollection<AllCalendarListItemViewModel> CalendarViewModels
		{
			get
			{
				if (calendarViewModels == null)
				{
					calendarViewModels = new ObservableCollection<AllCalendarListItemViewModel>();

					// Replace and Move leave the count unchanged, so only adds, removes and resets
					// raise the IsLargeEnough change notification.
					calendarViewModels.CollectionChanged += (_, e) =>
					{
						switch (e.Action)
						{
							case NotifyCollectionChangedAction.Replace:
							case NotifyCollectionChangedAction.Move:
								break;
							default:
								OnPropertyChanged("IsLargeEnough");
								break;
						}
					};
				}

				return calendarViewModels;
			}
		}


		/// <summary>
		///   Gets a collection view of the view-model of calendar list.
		/// </summary>
		/// <value>
		///   A collection view of <see cref="AllCalendarListItemViewModel" />.
		/// </value>
		public ListCollectionView CalendarCollectionView
		{
			get
			{
				if (calendarCollectionView == null)
				{
					calendarCollectionView = new ListCollectionView(CalendarViewModels);

					// Moving the current item of the view is what raises the SelectedItem change
					// notification, so setting SelectedItem also notifies through this handler.
					calendarCollectionView.CurrentChanged += (d, e) => OnPropertyChanged("SelectedItem");
				}

				return calendarCollectionView;
			}
		}


		/// <summary>
		///   Gets a view-model that corresponds to the selected calendar.
		/// </summary>
		/// <value>
		///   A <see cref="ViewModels.CalendarViewModel" /> that corresponds to the selected calendar.
		/// </value>
		public AllCalendarListItemViewModel SelectedItem
		{
			get
			{
				return (AllCalendarListItemViewModel)CalendarCollectionView.CurrentItem;
			}

			set
			{
				CalendarCollectionView.MoveCurrentTo(value);
			}
		}


		/// <summary>
		///   Gets a <see cref="PageRunnerViewModel" /> object that represents pagination.
		/// </summary>
		public PageRunnerViewModel PageRunnerViewModel
		{
			get
			{
				if (pageRunnerViewModel == null)
				{
					// The argument is passed as it stands to the page runner.
					pageRunnerViewModel = new PageRunnerViewModel(10);

					// A page move is ignored while a load is in progress or the user is not a
					// connected administrator. The current sort is kept and only the range
					// changes.
					pageRunnerViewModel.MoveRequested += (_, e) =>
					{
						if (CanLoadAsync())
						{
							var range = new Range() { Index = e.FirstItemIndex, Count = e.Count };

							LoadAsync(range, Sort);
						}
					};
				}

				return pageRunnerViewModel;
			}
		}


		private SelectableViewModelHelper<AllCalendarListItemViewModel> SelectableViewModelHelper
		{
			get
			{
				if (selectableViewModelHelper == null)
				{
					selectableViewModelHelper = new SelectableViewModelHelper<AllCalendarListItemViewModel>(CalendarViewModels);
				}

				return selectableViewModelHelper;
			}
		}


		/// <summary>
		///   Gets a command that selects all view-models.
		/// </summary>
		/// <value>
		///   An <see cref="ICommand" /> that selects all view-models.
		/// </value>
		public ICommand SelectAllCommand
		{
			get
			{
				return SelectableViewModelHelper.SelectAllCommand;
			}
		}


		/// <summary>
		///   Gets a command that selects the view-model.
		/// </summary>
		/// <value>
		///   An <see cref="ICommand" /> that selects the view-model.
		/// </value>
		public ICommand SelectCommand
		{
			get
			{
				return SelectableViewModelHelper.SelectCommand;
			}
		}


		/// <summary>
		///   Gets a command that deselects the view-model.
		/// </summary>
		/// <value>
		///   An <see cref="ICommand" /> that deselects the view-model.
		/// </value>
		public ICommand DeselectCommand
		{
			get
			{
				return SelectableViewModelHelper.DeselectCommand;
			}
		}


		/// <summary>
		///   Gets a command that deletes the associated calendar and related calendars.
		/// </summary>
		/// <value>
		///   An <see cref="ICommand" /> that deletes the associated calendar and related calendars.
		/// </value>
		public ICommand DeleteCalendarForRelatedCommand
		{
			get
			{
				if (deleteCalendarForRelatedCommand == null)
				{
					deleteCalendarForRelatedCommand = new DelegateCommand<AllCalendarListItemViewModel>(
						p => DeleteCalendar(CalendarViewModels.GetRelatedItems(p).ToArray()),
						p => CanDeleteCalendar(CalendarViewModels.GetRelatedItems(p).ToArray())
					);
				}

				return deleteCalendarForRelatedCommand;
			}
		}


		/// <summary>
		///   Gets a command that deletes the selected calendars.
		/// </summary>
		/// <value>
		///   An <see cref="ICommand" /> that deletes the selected calendars.
		/// </value>
		public ICommand DeleteCalendarForSelectedCommand
		{
			get
			{
				if (deleteCalendarForSelectedCommand == null)
				{
					deleteCalendarForSelectedCommand = new DelegateCommand(
						() => DeleteCalendar(CalendarViewModels.GetSelectedItems().ToArray()),
						() => CanDeleteCalendar(CalendarViewModels.GetSelectedItems().ToArray())
					);
				}

				return deleteCalendarForSelectedCommand;
			}
		}


		private Range Range { get; set; }


		private Sort<CalendarSortTarget> Sort { get; set; }


		#endregion


		#region Static methods

		/// <summary>
		///   Determines whether the sepecified calendars can be deleted.
		/// </summary>
		/// <param name="dispatcher">The associated dispatcher.</param>
		/// <param name="targets">The target calendars.</param>
		/// <returns>Returns <c>true</c> when the sepecified calendars can be deleted, <c>false</c> otherwise.</returns>
		public static Boolean CanDeleteCalendar(Dispatcher dispatcher, IList<AllCalendarListItemViewModel> targets)
		{
			if (dispatcher == null)
			{
				throw new ArgumentNullException("dispatcher");
			}

			// A null or empty target list can never be deleted, so the commands are disabled when
			// nothing is selected. Unlike loading, this check does not require the administrator
			// flag.
			if (targets == null || targets.Count == 0)
			{
				return false;
			}

			var identity = App.Engine.GetIdentity();

			return identity != null && App.Engine.ConnectionInfo.IsConnected;
		}


		/// <summary>
		///   Deletes the specified calendars.
		/// </summary>
		/// <param name="dispatcher">The associated dispatcher.</param>
		/// <param name="targets">The target calendars.</param>
		/// <param name="askDelete">Specfies whether to show an ask message.</param>
		/// <exception cref="ArgumentNullException"><paramref name="dispatcher" /> is null.</exception>
		public static void DeleteCalendar(Dispatcher dispatcher, IList<AllCalendarListItemViewModel> targets, Boolean askDelete = true)
		{
			if (dispatcher == null)
			{
				throw new ArgumentNullException("dispatcher");
			}

			if (!CanDeleteCalendar(dispatcher, targets))
			{
				return;
			}

			if (askDelete && UIHelper.AskDeleteCalendars(targets.Count) != MessageBoxResult.OK)
			{
				return;
			}

			// The result is marshalled to the dispatcher so that the error message is shown on the
			// UI thread. A successful delete does nothing here; the list is updated through the
			// CalendarDeleted tag handled in Update.
			App.Engine.DeleteCalendarAsync(targets.Select(p => p.Key).ToArray(), e =>
			{
				dispatcher.BeginInvoke(() =>
				{
					if (!e.IsSuccess)
					{
						UIHelper.ShowError(e.Error.Message);
					}
				});
			});
		}
		#endregion


		#region Instance methods

		/// <summary>
		///   Determines whether the specified calendars can be deleted.
		/// </summary>
		/// <param name="targets">The target calendars.</param>
		/// <returns>Returns <c>true</c> when the specified calendars can be deleted, <c>false</c> otherwise.</returns>
		public Boolean CanDeleteCalendar(IList<AllCalendarListItemViewModel> targets)
		{
			// Deletion is also blocked while the list is loading or showing an error; only the
			// Normal and Empty states allow it.
			return CanDeleteCalendar(Dispatcher, targets) && (IsNormal || IsEmpty);
		}


		/// <summary>
		///   Deletes the specified calendars.
		/// </summary>
		/// <param name="targets">The target calendars.</param>
		/// <param name="askDelete">Specfies whether to show an ask message.</param>
		public void DeleteCalendar(IList<AllCalendarListItemViewModel> targets, Boolean askDelete = true)
		{
			if (!CanDeleteCalendar(targets))
			{
				return;
			}

			DeleteCalendar(Dispatcher, targets, askDelete);
		}


		/// <summary>
		/// Forwards a failed engine result to the callback as a failed LoadDataResult and returns
		/// false so the caller stops. Returns true only on success, and never calls the callback in
		/// that case.
		/// </summary>
		private static Boolean CheckAsyncEndedEventArgs(AsyncEndedEventArgs e, Action<AsyncEndedEventArgs<LoadDataResult>> callback)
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
		///   Obtains the all calendars from the server.
		/// </summary>
		/// <param name="searchTarget">A search target for matching.</param>
		/// <param name="searchWords">Filter value for the search.</param>
		/// <param name="range">A range for the raw data to be returned. The default is <c>null</c> which means that all data is returned.</param>
		/// <param name="sort">Represents sort condition for the raw data. The default is <c>null</c> which means that it's not sorted.</param>
		/// <param name="callback">A callback to be invoked after the work is completed.</param>
		/// <param name="forceRefresh">Indicates whether to force reloading data from the server.</param>
		public static void LoadDataAsync(AllCalendarSearchTarget searchTarget, String searchWords, Range range = null, Sort<CalendarSortTarget> sort = null, Action<AsyncEndedEventArgs<LoadDataResult>> callback = null, Boolean forceRefresh = false)
		{
			searchWords = Filter.NormalizeSearchWords(searchWords);

			if (range != null)
			{
				// One extra item is requested beyond the page size so that the caller can tell
				// whether a further page exists without a separate count query. For example, a
				// range of index 20 and count 10 asks the server for 11 items; receiving 11 means
				// there is a next page.
				range = new Range(range) { Count = range.Count + 1 };
			}

			var filter = new CalendarFilter(true);

			// The calendar query is deferred so that it runs only after the filter is complete.
			// For owner searches that means after the user lookup has filled in OwnerKeys.
			var actionAfterFilterCreation = new Action(() =>
			{
				App.Engine.GetCalendarExAsync(filter, null, range, sort, e =>
				{
					if (!CheckAsyncEndedEventArgs(e, callback))
					{
						return;
					}

					var calendars = e.Result;

					if (callback != null)
					{
						// A successful result is handed to the callback on a thread-pool thread
						// rather than on the engine's callback thread. Callers must therefore
						// marshal any UI work back to the dispatcher.
						ThreadPool.QueueUserWorkItem(state => callback(new AsyncEndedEventArgs<LoadDataResult>(null, new LoadDataResult(calendars))));
					}
				}, forceRefresh);
			});

			// An owner search is done in two steps: matching users are found by display name or
			// account id first, and their keys become the calendar owner filter. If no user
			// matches, the owner key list is empty, and the calendar query runs with that empty
			// list.
			if (!String.IsNullOrWhiteSpace(searchWords) && searchTarget == AllCalendarSearchTarget.Owner)
			{
				var userFilter = new UserFilter(true)
				{
					SearchTargets = UserSearchTargets.Name | UserSearchTargets.LoginName,
					SearchWords = searchWords,
				};

				App.Engine.GetUserAsync(userFilter, null, null, p =>
				{
					if (!CheckAsyncEndedEventArgs(p, callback))
					{
						return;
					}

					filter.OwnerKeys = p.Result.Select(q => q.Key).ToArray();

					actionAfterFilterCreation();
				}, forceRefresh);
			}
			else
			{
				if (!String.IsNullOrWhiteSpace(searchWords))
				{
					switch (searchTarget)
					{
						case AllCalendarSearchTarget.Name:
							filter.SearchTargets = CalendarSearchTargets.Name;
							break;
						case AllCalendarSearchTarget.Description:
							filter.SearchTargets = CalendarSearchTargets.Description;
							break;
						// The default case sits before the Owner case, but that has no effect in a
						// switch. Owner reaches this switch only when the search words are blank,
						// and the enclosing check already skips the switch for blank words, so
						// Owner here only avoids the exception.
						default:
							throw new ArgumentException(String.Format("Unknown search target {0}", searchTarget));
						case AllCalendarSearchTarget.Owner:
							// do nothing
							break;
					}

					filter.SearchWords = searchWords;
				}

				actionAfterFilterCreation();
			}
		}


		/// <summary>
		///   Determines whether the calendars can be loaded.
		/// </summary>
		/// <param name="forceRefresh">Indicates whether to force reloading data from the server.</param>
		/// <returns>Returns <c>true</c> when the calendars can be loaded, <c>false</c> otherwise.</returns>
		public Boolean CanLoadAsync(Boolean forceRefresh = false)
		{
			var identity = App.Engine.GetIdentity();

			// Loading requires an administrator identity and refuses to start while another load
			// is in progress. The forceRefresh argument is not consulted.
			return identity != null && identity.IsAdmin && App.Engine.ConnectionInfo.IsConnected && !IsInProgress;
		}


		/// <summary>
		///   Obtains the calendars from the server.
		/// </summary>
		/// <param name="range">A range for the raw data to be returned. The default is <c>null</c> which means that all data is returned.</param>
		/// <param name="sort">Represents sort condition for the raw data. The default is <c>null</c> which means that it's not sorted.</param>
		/// <param name="forceRefresh">Indicates whether to force reloading data from the server.</param>
		public void LoadAsync(Range range, Sort<CalendarSortTarget> sort, Boolean forceRefresh = false)
		{
			if (!CanLoadAsync(forceRefresh))
			{
				return;
			}

			ContentViewState = ContentViewState.Progress;

			// Clearing is queued through the dispatcher before the load starts. The items added
			// later are queued behind it on the same dispatcher, so old rows are removed before
			// new ones arrive.
			BeginInvoke(() => CalendarViewModels.Clear());

			LoadDataAsync(SearchTarget, SearchWords, range, sort, e =>
			{
				if (!e.IsSuccess)
				{
					BeginInvoke(() =>
					{
						ContentViewState = ContentViewState.Error;
						ErrorMessage = e.Error.Message;
					});

					return;
				}

				var itemViewModels = new List<AllCalendarListItemViewModel>();

				if (range != null)
				{
					// Only the first range.Count items are shown, because the server was asked for
					// one more than the page size. For a page of 10, an 11th returned item is
					// dropped here and only used for paging below.
					for (var i = 0; i < Math.Min(e.Result.Calendars.Count, range.Count); i++)
					{
						var calendar = e.Result.Calendars[i];

						itemViewModels.Add(new AllCalendarListItemViewModel(Dispatcher, calendar));
					}
				}
				else
				{
					foreach (var calendar in e.Result.Calendars)
					{
						itemViewModels.Add(new AllCalendarListItemViewModel(Dispatcher, calendar));
					}
				}

				BeginInvoke(() =>
				{
					foreach (var itemViewModel in itemViewModels)
					{
						CalendarViewModels.Add(itemViewModel);
					}

					if (range != null)
					{
						PageRunnerViewModel.SetPageInfo(range.Index, e.Result.Calendars.Count, range.Count);

						// Paging stays enabled when this is not the first page or the extra item
						// came back. For example, index 0 with 11 results for a count of 10
						// enables paging, while index 0 with 7 results disables it.
						IsPageAvailable = range.Index != 0 || e.Result.Calendars.Count > range.Count;
					}
					else
					{
						IsPageAvailable = false;
					}

					// The range and sort are remembered only after a successful load, so
					// LoadAsync() without arguments repeats the last load that actually succeeded.
					Range = range;

					Sort = sort;

					ContentViewState = CalendarViewModels.Count > 0 ? ContentViewState.Normal : ContentViewState.Empty;

					OnContentCompleted();
				});
			}, forceRefresh);
		}


		/// <summary>
		///   Obtains the calendars from the server again. The range and sort is the same as that of the previous obtaining.
		/// </summary>
		/// <param name="forceRefresh">Indicates whether to force reloading data from the server.</param>
		public void LoadAsync(Boolean forceRefresh = false)
		{
			LoadAsync(Range, Sort, forceRefresh);
		}


		/// <summary>
		///   Updates the current view-model with the specified parameters.
		/// </summary>
		/// <param name="stateType">The state of the associated change event aggregator.</param>
		/// <param name="tagType">The type of a tag that occurred in the associated change event aggregator.</param>
		/// <param name="tag">The tag that occurred in the associated change event aggregator.</param>
		/// <exception cref="InvalidOperationException">
		///   The associated engine or change event aggregator is not set yet.
		/// </exception>
		protected override void Update(StateType stateType, TagType tagType, Object tag)
		{
			base.Update(stateType, tagType, tag);

			// Only tagged changes are handled here; every other state is left to the base class.
			if (stateType != StateType.Tagged)
			{
				return;
			}


			BeginInvoke(() =>
			{
				// Changes arriving while the list is loading or in error are ignored, because the
				// items are being replaced or are absent.
				if (!IsNormal && !IsEmpty)
				{
					return;
				}

				if (tagType == TagType.CalendarChanged)
				{
					var calendar = ((CalendarChangedTag)tag).Target;

					var itemViewModel = CalendarViewModels.FirstOrDefault(p => p.Key == calendar.Key);

					if (itemViewModel == null)
					{
						return;
					}

					itemViewModel.Apply(calendar);
				}

				if (tagType == TagType.CalendarDeleted)
				{
					var castedTag = (CalendarDeletedTag)tag;

					var itemViewModel = CalendarViewModels.FirstOrDefault(p => p.Key == castedTag.Key);

					if (itemViewModel != null)
					{
						CalendarViewModels.Remove(itemViewModel);

						// Removing the last item switches the view to the Empty state.
						ContentViewState = CalendarViewModels.Count > 0 ? ContentViewState.Normal : ContentViewState.Empty;
					}
				}
			});
		}
		#endregion


		#region IPersistableViewModel implementations

		/// <summary>
		///   Persists the state of the object.
		/// </summary>
		/// <returns>A serialized string that indicates the persisted state of the object.</returns>
		public String Persist()
		{
			return new PersistedData(true)
			{
				SearchTarget = SearchTarget,

				SearchWords = SearchWords,
			}.Serialize();
		}


		/// <summary>
		///   Recovers the state of the object.
		/// </summary>
		/// <param name="persistedData">A serialized string that indicates the persisted state of the object.</param>
		public void Recover(String persistedData)
		{
			PersistedData parsedPersistedData = null;

			try
			{
				parsedPersistedData = DataContractBase.Parse<PersistedData>(persistedData);
			}
			catch
			{
				// Unreadable persisted data falls back to the defaults instead of failing, so a
				// corrupt setting resets the search.
				parsedPersistedData = new PersistedData(true);
			}

			SearchTarget = parsedPersistedData.SearchTarget;

			SearchWords = parsedPersistedData.SearchWords;
		}

		#endregion


		#region IContentCompletableViewModel Implementations

		/// <summary>
		///   Occurs when the content is completed.
		/// </summary>
		public event EventHandler ContentCompleted;


		/// <summary>
		///   Invokes the <see cref="ContentCompleted" /> event.
		/// </summary>
		protected virtual void OnContentCompleted()
		{
			var handler = ContentCompleted;

			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		#endregion


		#region Nested types

		/// <summary>
		///   Represents the result of <see cref="LoadDataAsync" />.
		/// </summary>
		public class LoadDataResult
		{
			internal LoadDataResult(IList<Calendar> calendars)
			{
				Calendars = calendars;
			}


			/// <summary>
			///   Gets a collection of calendars.
			/// </summary>
			public IList<Calendar> Calendars { get; private set; }
		}


		[DataContract]
		private class PersistedData : DataContractBase, IEquatable<PersistedData>
		{
			public const AllCalendarSearchTarget DefaultSearchTarget = AllCalendarSearchTarget.Owner;

			public const String DefaultSearchWords = null;


			/// <summary>
			/// The parameterless constructor skips setting the defaults.
			/// </summary>
			public PersistedData()
						: this(false)
			{
			}


			public PersistedData(Boolean createDefault)
						: base(createDefault)
			{
				if (createDefault)
				{
					SearchTarget = DefaultSearchTarget;

					SearchWords = DefaultSearchWords;
				}
			}


			public PersistedData(PersistedData objectToImport)
			{
				Import(objectToImport);
			}


			[DataMember]
			public AllCalendarSearchTarget SearchTarget { get; set; }


			[DataMember]
			public String SearchWords { get; set; }


			public override void Normalize()
			{
				base.Normalize();

				SearchWords = Filter.NormalizeSearchWords(SearchWords);
			}


			public void Import(PersistedData objectToImport)
			{
				if (objectToImport == null)
				{
					throw new ArgumentNullException("objectToImport");
				}

				base.Import(objectToImport);

				SearchTarget = objectToImport.SearchTarget;

				SearchWords = objectToImport.SearchWords;
			}

			public override Int32 GetHashCode()
			{
				// Null search words hash to a fixed value, so that the hash agrees with Equals,
				// which treats two null search words as equal.
				return ((Int32)SearchTarget) ^
							 (SearchWords != null ? SearchWords.GetHashCode() : -8);
			}


			public override Boolean Equals(Object obj)
			{
				return Equals(obj as PersistedData);
			}


			public Boolean Equals(PersistedData other)
			{
				if (other == null)
				{
					return false;
				}

				return base.Equals(other) && SearchTarget == other.SearchTarget && SearchWords == other.SearchWords;
			}
		}
		#endregion
	}
}
