/*
 * Places a task on the week grid. Column and Row keep their values and notify on change.
 * ColumnSpan is fixed at 1, and both connection flags and DisplayedIsAllDay are fixed at false;
 * their setters throw away the value, so the type still meets
 * IWeekScheduleSchedulableItemViewModel. Commands are created on first access and wrap toggling
 * importance, toggling completion and opening the task editor. Each action checks its Can method
 * again before it acts.
 */
namespace Weldefen.Coolendar2.ViewModels
{
	using System;
	using System.Windows.Input;
	using System.Windows.Threading;
	using Weldefen.Coolendar2.SourceLibrary;
	using Weldefen.Coolendar2Api.DataContracts;

	public class WeekScheduleTaskViewModel : TaskViewModel, IWeekScheduleSchedulableItemViewModel
	{
		private int column;

		private int row;

		private Weldefen.Coolendar2.SourceLibrary.DelegateCommand toggleIsImportantCommand;

		private Weldefen.Coolendar2.SourceLibrary.DelegateCommand toggleIsCompletedCommand;

		private Weldefen.Coolendar2.SourceLibrary.DelegateCommand editCommand;

		public WeekScheduleTaskViewModel(System.Windows.Threading.Dispatcher dispatcher, ISyncStateChecker containerSyncStateChecker, Weldefen.Coolendar2Api.DataContracts.Task task, int column, int row) : base(dispatcher, containerSyncStateChecker, task)
		{
			this.Column = column;
			this.Row = row;
		}

		public WeekScheduleTaskViewModel(System.Windows.Threading.Dispatcher dispatcher, Weldefen.Coolendar2Api.DataContracts.Task task, int column, int row) : this(dispatcher, null, task, column, row)
		{
		}

		/// <summary>
		/// Fixed at false, so in the sorter's flag steps a task is never ranked as all-day.
		/// </summary>
		public override bool DisplayedIsAllDay
		{
			get
			{
				return false;
			}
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

		/// <summary>
		/// The setter ignores the value, so a task always spans exactly one column and never raises
		/// a change for it.
		/// </summary>
		public int ColumnSpan
		{
			get
			{
				return 1;
			}
			set
			{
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

		/// <summary>
		/// Tasks never join a neighbouring cell. Assignments to either connection flag are dropped
		/// without notification.
		/// </summary>
		public bool IsLeftConnected
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public bool IsRightConnected
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public System.Windows.Input.ICommand ToggleIsImportantCommand
		{
			get
			{
				if (this.toggleIsImportantCommand == null)
				{
					this.toggleIsImportantCommand = new Weldefen.Coolendar2.SourceLibrary.DelegateCommand(new System.Action(this.ToggleIsImportant), new System.Func<bool>(this.CanToggleIsImportant));
				}
				return this.toggleIsImportantCommand;
			}
		}

		public System.Windows.Input.ICommand ToggleIsCompletedCommand
		{
			get
			{
				if (this.toggleIsCompletedCommand == null)
				{
					this.toggleIsCompletedCommand = new Weldefen.Coolendar2.SourceLibrary.DelegateCommand(new System.Action(this.ToggleIsCompleted), new System.Func<bool>(this.CanToggleIsCompleted));
				}
				return this.toggleIsCompletedCommand;
			}
		}

		public System.Windows.Input.ICommand EditCommand
		{
			get
			{
				if (this.editCommand == null)
				{
					// CanEdit decides whether the command is enabled. The same conditions apply to
					// schedules.
					this.editCommand = new Weldefen.Coolendar2.SourceLibrary.DelegateCommand(new System.Action(this.Edit), new System.Func<bool>(this.CanEdit));
				}
				return this.editCommand;
			}
		}

		public bool CanToggleIsImportant()
		{
			return ListScheduleViewModel.CanEditIsImportantItem(base.Dispatcher, new SchedulableItemViewModel[]
			{
				this
			}, new bool?(!base.IsImportant));
		}

		public void ToggleIsImportant()
		{
			if (!this.CanToggleIsImportant())
			{
				return;
			}
			ListScheduleViewModel.EditIsImportantItem(base.Dispatcher, new SchedulableItemViewModel[]
			{
				this
			}, new bool?(!base.IsImportant));
		}

		public bool CanToggleIsCompleted()
		{
			// Unlike the importance check, which passes a bool?, this passes a plain bool: the
			// opposite of IsCompleted. For example, an open task asks whether it may be marked
			// completed.
			return ListScheduleViewModel.CanEditIsCompletedTask(base.Dispatcher, new SchedulableItemViewModel[]
			{
				this
			}, !base.IsCompleted);
		}

		public void ToggleIsCompleted()
		{
			// The check is repeated so that a direct call cannot get past what the command would
			// have blocked.
			if (!this.CanToggleIsCompleted())
			{
				return;
			}
			ListScheduleViewModel.EditIsCompletedTask(base.Dispatcher, new SchedulableItemViewModel[]
			{
				this
			}, !base.IsCompleted);
		}

		public bool CanEdit()
		{
			// Needs a signed-in identity and a live connection on the application-wide engine.
			return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected;
		}

		public void Edit()
		{
			if (!this.CanEdit())
			{
				return;
			}
			// Opens the task editor for this task's Key.
			App.OpenTaskEditorWindowAsync(base.Key);
		}
	}
}
