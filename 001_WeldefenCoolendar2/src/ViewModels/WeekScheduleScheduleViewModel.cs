/*
 * A schedule view-model placed on the week grid. It adds Column, ColumnSpan and Row, the left and
 * right connection flags, a delete flag, and commands to toggle importance and open the editor.
 * DisplayedIsAllDay is worked out by WeekScheduleViewModel.IsDisplayedAllDay from IsAllDay and the
 * displayed dates. The result is cached and cleared when any of those three properties changes.
 * The second constructor passes a null sync-state checker to the first.
 */
namespace Weldefen.Coolendar2.ViewModels
{
	using System;
	using System.ComponentModel;
	using System.Windows.Input;
	using System.Windows.Threading;
	using Weldefen.Coolendar2.SourceLibrary;
	using Weldefen.Coolendar2Api.DataContracts;
	using Weldefen.CoolendarCommonApi.DataContracts;

	public class WeekScheduleScheduleViewModel : ScheduleViewModel, IWeekScheduleSchedulableItemViewModel
	{
		private int column;

		private int columnSpan;

		private int row;

		private bool isLeftConnected;

		private bool isRightConnected;

		private bool isDeleteAvailable;

		private bool? displayedIsAllDay;

		private Weldefen.Coolendar2.SourceLibrary.DelegateCommand toggleIsImportantCommand;

		public WeekScheduleScheduleViewModel(System.Windows.Threading.Dispatcher dispatcher, ISyncStateChecker containerSyncStateChecker, Weldefen.CoolendarCommonApi.DataContracts.Period actualPeriod, Weldefen.Coolendar2Api.DataContracts.Schedule schedule, int column, int columnSpan, int row, bool isLeftConnected, bool isRightConnected, bool isDeleteAvailable, Weldefen.Coolendar2Api.DataContracts.ScheduleUserSetting scheduleUserSetting = null, Weldefen.Coolendar2Api.DataContracts.User owner = null) : base(dispatcher, containerSyncStateChecker, actualPeriod, schedule, scheduleUserSetting, owner)
		{
			this.Column = column;
			this.ColumnSpan = columnSpan;
			this.Row = row;
			this.IsLeftConnected = isLeftConnected;
			this.IsRightConnected = isRightConnected;
			this.IsDeleteAvailable = isDeleteAvailable;
			// Listening to its own PropertyChanged is what keeps the DisplayedIsAllDay cache in
			// step with the base class's date and all-day properties.
			base.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.WeekScheduleScheduleViewModel_PropertyChanged);
		}

		public WeekScheduleScheduleViewModel(System.Windows.Threading.Dispatcher dispatcher, Weldefen.CoolendarCommonApi.DataContracts.Period actualPeriod, Weldefen.Coolendar2Api.DataContracts.Schedule schedule, int column, int columnSpan, int row, bool isLeftConnected, bool isRightConnected, bool isDeleteAvailable, Weldefen.Coolendar2Api.DataContracts.ScheduleUserSetting scheduleUserSetting = null, Weldefen.Coolendar2Api.DataContracts.User owner = null) : this(dispatcher, null, actualPeriod, schedule, column, columnSpan, row, isLeftConnected, isRightConnected, isDeleteAvailable, scheduleUserSetting, owner)
		{
		}

		public int Column
		{
			get
			{
				return this.column;
			}
			set
			{
				this.SetProperty<int>(ref this.column, value, new string[]
				{
					"Column"
				});
			}
		}

		public int ColumnSpan
		{
			get
			{
				return this.columnSpan;
			}
			set
			{
				this.SetProperty<int>(ref this.columnSpan, value, new string[]
				{
					"ColumnSpan"
				});
			}
		}

		public int Row
		{
			get
			{
				return this.row;
			}
			set
			{
				this.SetProperty<int>(ref this.row, value, new string[]
				{
					"Row"
				});
			}
		}

		public bool IsLeftConnected
		{
			get
			{
				return this.isLeftConnected;
			}
			set
			{
				this.SetProperty<bool>(ref this.isLeftConnected, value, new string[]
				{
					"IsLeftConnected"
				});
			}
		}

		public bool IsRightConnected
		{
			get
			{
				return this.isRightConnected;
			}
			set
			{
				this.SetProperty<bool>(ref this.isRightConnected, value, new string[]
				{
					"IsRightConnected"
				});
			}
		}

		public bool IsDeleteAvailable
		{
			get
			{
				return this.isDeleteAvailable;
			}
			set
			{
				this.SetProperty<bool>(ref this.isDeleteAvailable, value, new string[]
				{
					"IsDeleteAvailable"
				});
			}
		}

		public override bool DisplayedIsAllDay
		{
			get
			{
				// The nullable field is the cache: it is filled on the first read and again on the
				// first read after each reset.
				if (!this.displayedIsAllDay.HasValue)
				{
					this.displayedIsAllDay = new bool?(WeekScheduleViewModel.IsDisplayedAllDay(base.IsAllDay, base.DisplayedStartDate, base.DisplayedEndDate));
				}
				return this.displayedIsAllDay.Value;
			}
		}

		private void WeekScheduleScheduleViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			string propertyName;
			if ((propertyName = e.PropertyName) != null && (propertyName == "DisplayedStartDate" || propertyName == "DisplayedEndDate" || propertyName == "IsAllDay"))
			{
				// The cache is cleared before the notice is raised, so a listener that reads
				// DisplayedIsAllDay from its handler gets a freshly computed value.
				this.displayedIsAllDay = null;
				this.OnPropertyChanged(new string[]
				{
					"DisplayedIsAllDay"
				});
			}
		}

		public System.Windows.Input.ICommand ToggleIsImportantCommand
		{
			get
			{
				// The command is created on first access and reused after that.
				// CanToggleIsImportant decides whether it is enabled.
				if (this.toggleIsImportantCommand == null)
				{
					this.toggleIsImportantCommand = new Weldefen.Coolendar2.SourceLibrary.DelegateCommand(new System.Action(this.ToggleIsImportant), new System.Func<bool>(this.CanToggleIsImportant));
				}
				return this.toggleIsImportantCommand;
			}
		}

		public bool CanToggleIsImportant()
		{
			// Asks the shared list-view helper, for a one-item array, whether the opposite of the
			// current value may be set. For example, when IsImportant is false it asks whether the
			// item may become important.
			return ListScheduleViewModel.CanEditIsImportantItem(base.Dispatcher, new SchedulableItemViewModel[]
			{
				this
			}, new bool?(!base.IsImportant));
		}

		public void ToggleIsImportant()
		{
			// The check is repeated because ToggleIsImportant can be called directly, not only
			// through the command.
			if (!this.CanToggleIsImportant())
			{
				return;
			}
			ListScheduleViewModel.EditIsImportantItem(base.Dispatcher, new SchedulableItemViewModel[]
			{
				this
			}, new bool?(!base.IsImportant));
		}

		public bool CanEdit()
		{
			// Editing needs a signed-in identity and a live connection. Both are read from the
			// application-wide engine.
			return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected;
		}

		public void Edit()
		{
			if (!this.CanEdit())
			{
				return;
			}
			// Only the schedule's Key is passed on to open the editor.
			App.OpenScheduleEditorWindowAsync(base.Key);
		}
	}
}
