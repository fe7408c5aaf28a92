using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
	/// <summary>
	///   Represents a view-model object for managing all calendar items.
	/// </summary>
	/// <seealso cref="ISelectableViewModel" />
	public class AllCalendarListItemViewModel : CalendarViewModel, ISelectableViewModel
	{
		#region Member variables

		private Boolean isSelected;

		private DelegateCommand editCommand;

		private DelegateCommand deleteCommand;

		#endregion


		#region Constructors

		/// <summary>
		///   Initializes a new instance of the <see cref="AllCalendarListItemViewModel" /> class with the specified dispatcher
		///   and calendar.
		/// </summary>
		/// <param name="dispatcher">The associated dispatcher.</param>
		/// <param name="calendar">The associated calendar.</param>
		/// <exception cref="ArgumentNullException">
		///   <paramref name="dispatcher" /> or <paramref name="calendar" /> is <c>null</c>.
		/// </exception>
		public AllCalendarListItemViewModel(Dispatcher dispatcher, Calendar calendar) : base(dispatcher, calendar, null)
		{
		}

		#endregion


		#region Properties

		/// <summary>
		///   Gets or sets a value that indicates whether the view-model is selected.
		/// </summary>
		/// <value>
		///   Set to <c>true</c> if the view-model is selected, <c>false</c> otherwise.
		/// </value>
		public Boolean IsSelected
		{
			get { return isSelected; }
			set { SetProperty(ref isSelected, value, "IsSelected"); }
		}


		/// <summary>
		///   Gets a command that edits the associated calendar in the view-model.
		/// </summary>
		/// <value>
		///   An <see cref="ICommand" /> that edits the associated calendar in the view-model.
		/// </value>
		public ICommand EditCommand
		{
			get
			{
				if (editCommand == null)
				{
					editCommand = new DelegateCommand(Edit, CanEdit);
				}

				return editCommand;
			}
		}


		/// <summary>
		///   Gets a command that deletes the associated calendar in the view-model.
		/// </summary>
		/// <value>
		///   An <see cref="ICommand" /> that deletes the associated calendar in the view-model.
		/// </value>
		public ICommand DeleteCommand
		{
			get
			{
				if (deleteCommand == null)
				{
					deleteCommand = new DelegateCommand(Delete, CanDelete);
				}

				return deleteCommand;
			}
		}

		#endregion


		#region Instance methods

		/// <summary>
		///   Determines whether the calendar can be edited.
		/// </summary>
		/// <returns>Returns <c>true</c> when the calendar can be edited, <c>false</c> otherwise.</returns>
		public Boolean CanEdit()
		{
			var identity = App.Engine.GetIdentity();

			// Editing does not require the administrator flag; an identity and a live connection
			// are enough.
			return identity != null && App.Engine.ConnectionInfo.IsConnected;
		}


		/// <summary>
		///   Edits the calendar.
		/// </summary>
		public void Edit()
		{
			if (!CanEdit())
			{
				return;
			}

			App.OpenCalendarEditorWindowAsync(Key);
		}


		/// <summary>
		///   Determines whether the calendar can be deleted.
		/// </summary>
		/// <returns>Returns <c>true</c> when the calendar can be deleted, <c>false</c> otherwise.</returns>
		public Boolean CanDelete()
		{
			// A single item goes through the same rules as a multi-item delete, so CanDelete is
			// false when there is no identity or no connection.
			return AllCalendarListViewModel.CanDeleteCalendar(Dispatcher, new[] { this });
		}


		/// <summary>
		///   Deletes the calendar.
		/// </summary>
		/// <param name="askDelete">Specfies whether to show an ask message.</param>
		public void Delete(Boolean askDelete)
		{
			if (!CanDelete())
			{
				return;
			}

			// The list-level state check is skipped here; the item only checks the identity and
			// the connection.
			AllCalendarListViewModel.DeleteCalendar(Dispatcher, new[] { this }, askDelete);
		}


		/// <summary>
		///   Deletes the calendar.
		/// </summary>
		public void Delete()
		{
			// The parameterless overload always asks for confirmation; it is the one bound to
			// DeleteCommand.
			Delete(true);
		}

		#endregion
	}
}
