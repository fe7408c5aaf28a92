/*
 * Shows a modal dialog for adding or editing a reminder timing, and returns the new RemindTiming,
 * or null when the dialog is not confirmed. The static entry point gives the view model the other
 * timings in the collection. It wires a close confirmation and the view model's close request, and
 * preloads any edited values. After ShowDialog returns true, it builds the result from the view
 * model's fields.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.Windows
{
	/// <summary>
	/// Interaction logic for RemindTimingEditorDialog.xaml
	/// </summary>
	public partial class RemindTimingEditorDialog : SimpleWindow
	{
		public RemindTimingEditorDialog()
		{
			this.InitializeComponent();
		}

		private void window_Loaded(object sender, RoutedEventArgs e)
		{
			// Focus is set at Background priority so that it runs after loading finishes, and only
			// when a RemindTimingEditorDialogViewModel is the DataContext.
			this.Dispatcher.BeginInvoke(((Action)(() =>
			{
				var viewModel = this.DataContext as RemindTimingEditorDialogViewModel;
				if (viewModel == null) return;

				this.timeTextBox.Focus();
			})), System.Windows.Threading.DispatcherPriority.Background);
		}

		public static RemindTiming ShowRemindTimingEditorDialog(IEnumerable<RemindTiming> targetCollection, RemindTiming remindTiming = null)
		{
			if (targetCollection == null)
				throw new ArgumentNullException("targetCollection");

			// When editing, items equal to the edited timing are left out, so the view model
			// receives only the other timings.
			if (remindTiming != null)
			{
				var newTargetCollection = new List<RemindTiming>();
				foreach (var o in targetCollection)
				{
					if (!o.Equals(remindTiming))
						newTargetCollection.Add(o);
				}
				targetCollection = newTargetCollection;
			}

			var dialog = new RemindTimingEditorDialog();

			var viewModel = new RemindTimingEditorDialogViewModel(dialog.Dispatcher, targetCollection)
			{
				IsNew = (remindTiming == null)
			};

			dialog.Closing += new System.ComponentModel.CancelEventHandler((_, e) =>
			{
				// A confirmed close skips the prompt. Any other close with unsaved changes asks
				// first, defaults to No, and is cancelled unless the answer is Yes.
				if (dialog.DialogResult == true) return;

				if (viewModel.IsDirty && UIHelper.AskYesNo(Weldefen.Coolendar2.Properties.Resources.S_AskIgnoreModifiedDataNClose, MessageBoxResult.No) != MessageBoxResult.Yes)
				{
					e.Cancel = true;
				}
			});
			viewModel.DialogCloseRequested += new EventHandler<DialogCloseRequestedEventArgs>((_, e) =>
			{
				dialog.DialogResult = e.DialogResult;
			});

			if (remindTiming != null)
			{
				viewModel.BeginInit();
				viewModel.TimeString = remindTiming.Time.ToString();
				viewModel.TimeType = remindTiming.TimeType;
				viewModel.IsInUse = remindTiming.IsInUse;
				viewModel.EndInit();
			}

			dialog.DataContext = viewModel;

			if (dialog.ShowDialog() != true)
			{
				return null;
			}

			// int.Parse throws a FormatException if TimeString does not hold an integer.
			return new RemindTiming(true)
			{
				Time = int.Parse(viewModel.TimeString),
				TimeType = viewModel.TimeType,
				IsInUse = viewModel.IsInUse,
			};
		}
	}
}
