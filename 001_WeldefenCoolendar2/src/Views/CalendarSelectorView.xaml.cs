/*
 * Turns a button into a calendar picker: it opens a popup with a check-box calendar list and keeps
 * that list's selection in step with the selector view model's SelectedCalendarViewModels. Each
 * time the popup opens, the list view model is created if needed and reloaded when the filter
 * flags have changed. The list's checks are then set from the selector's selection, and only after
 * that is SelectedItemsChanged subscribed. While the popup stays open, every change in the list is
 * copied back to the selector, and closing the popup unsubscribes again. A PopupCloser handles
 * opening the popup and follows the Window property.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Weldefen.Coolendar2;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.Views
{
    public partial class CalendarSelectorView : UserControl
    {
        /// <summary>
        /// The change callback hands each new Window to the PopupCloser.
        /// </summary>
        public static readonly DependencyProperty WindowProperty = DependencyProperty.Register("Window", typeof(Window), typeof(CalendarSelectorView), new FrameworkPropertyMetadata(Window_Changed));

        public CalendarSelectorView()
        {
            InitializeComponent();
            // The PopupCloser is created in the constructor, before any Window change can occur,
            // because Window_Changed uses it.
            this.popupCloser = new PopupCloser(this.Dispatcher);
            this.popupCloser.Register(this.calendarListPopup);
        }

        public Window Window
        {
            get { return (Window)GetValue(WindowProperty); }
            set { SetValue(WindowProperty, value); }
        }

        private static void Window_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var self = (CalendarSelectorView)o;
            self.popupCloser.Window = (Window)e.NewValue;
        }

        private PopupCloser popupCloser;

        private void UpdateCalendarListViewModelFilter(CalendarListViewModel listViewModel, CalendarSelectorViewModel selectorViewModel)
        {
            listViewModel.IsImportant = selectorViewModel.IsImportant;
            listViewModel.IsInUse = selectorViewModel.IsInUse;
            listViewModel.IsWriteScheduleAvailableOnly = selectorViewModel.IsWriteScheduleAvailableOnly;
        }

        /// <summary>
        /// The filters match only when all three flags (IsImportant, IsInUse,
        /// IsWriteScheduleAvailableOnly) are equal.
        /// </summary>
        private bool IsSameFilter(CalendarListViewModel listViewModel, CalendarSelectorViewModel selectorViewModel)
        {
            if (listViewModel.IsImportant == selectorViewModel.IsImportant &&
                listViewModel.IsInUse == selectorViewModel.IsInUse &&
                listViewModel.IsWriteScheduleAvailableOnly == selectorViewModel.IsWriteScheduleAvailableOnly)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A load callback can arrive after the popup has closed, so nothing is synced or
        /// subscribed when the popup is not open.
        /// </summary>
        private void UpdateCalendarListViewModelSelectionNAttachSelectedItemChanged(CalendarListViewModel listViewModel, CalendarSelectorViewModel selectorViewModel)
        {
            if (!this.calendarListPopup.IsOpen) return;

            // The handler is detached while the checks are set, so this sync does not echo back
            // into the selector. Removing it first also prevents a double subscription when the
            // popup is opened again.
            listViewModel.SelectedItemsChanged -= calendarListViewModel_SelectedItemsChanged;
            // A list item becomes selected as soon as its Key matches one of the selector's
            // calendars. A non-matching comparison sets it to false, so an item with no match ends
            // up unselected.
            foreach (var p in listViewModel.CalendarViewModels)
            {
                foreach (var p1 in selectorViewModel.SelectedCalendarViewModels)
                {
                    if (p.Key == p1.Key)
                    {
                        p.IsSelected = true;
                        break;
                    }
                    else
                    {
                        p.IsSelected = false;
                    }
                }
            }
            listViewModel.SelectedItemsChanged += calendarListViewModel_SelectedItemsChanged;
        }

        /// <summary>
        /// Works in two passes, adding what is newly checked and then removing what is no longer
        /// checked. For example, a selector holding {A, B} with list checks {B, C} gains C and
        /// loses A, ending as {B, C}.
        /// </summary>
        private void UpdateCalendarSelectorViewModelSelection(CalendarSelectorViewModel selectorViewModel, CalendarListViewModel listViewModel)
        {
            var selectedViewModels = listViewModel.CalendarViewModels
                .Where(p => p.IsSelected)
                .ToArray();
            foreach (var viewModel in selectedViewModels)
            {
                if (!selectorViewModel.SelectedCalendarViewModels.Any(p => p.Key == viewModel.Key))
                {
                    // The selector receives its own new CalendarViewModel built from the calendar
                    // and its user setting, not the list's instance.
                    selectorViewModel.SelectedCalendarViewModels.Add(new CalendarViewModel(Dispatcher, viewModel.Calendar, viewModel.CalendarUserSetting));                    
                }
            }

            // The loop runs backwards so that RemoveAt doesn't shift items that haven't been
            // checked yet.
            for (var i = selectorViewModel.SelectedCalendarViewModels.Count - 1; i >= 0; i--)
            {
                var calendarViewModel = selectorViewModel.SelectedCalendarViewModels[i];
                if (!selectedViewModels.Any(p => p.Key == calendarViewModel.Key))
                {
                    selectorViewModel.SelectedCalendarViewModels.RemoveAt(i);
                }
            }
        }

        private void CalendarSelectorButton_Click(object sender, RoutedEventArgs e)
        {
            // The click is marked handled, and the popup is given the control's current width and
            // placed against the control.
            e.Handled = true;
            this.calendarListPopup.Width = this.ActualWidth;
            this.calendarListPopup.PlacementTarget = this;
            // Opening goes through the PopupCloser because the popup is registered with it.
            this.popupCloser.OpenPopupInMouseEvent(this.calendarListPopup);
        }

        private void calendarListPopup_Opened(object sender, EventArgs e)
        {
            var selectorViewModel = (CalendarSelectorViewModel)DataContext;
            var calendarListViewModel = this.calendarListView.DataContext as CalendarListViewModel;
            // On first open the list view model is created and set to check-box selection with the
            // selector's filter. Once its first successful load is done, the selection sync runs
            // through the dispatcher.
            if (calendarListViewModel == null)
            {
                calendarListViewModel = new CalendarListViewModel(Dispatcher);
                calendarListViewModel.IsCheckBoxSelection = true;
                UpdateCalendarListViewModelFilter(calendarListViewModel, selectorViewModel);
                this.calendarListView.DataContext = calendarListViewModel;
                calendarListViewModel.LoadAsync((e1) =>
                {
                    // If the load fails, no sync or subscription happens, so list changes won't
                    // reach the selector until a later open succeeds.
                    if (!e1.IsSuccess) return;

                    Dispatcher.BeginInvoke(() =>
                    {
                        UpdateCalendarListViewModelSelectionNAttachSelectedItemChanged(calendarListViewModel, selectorViewModel);
                    });
                });
                return;
            }

            // If the filter flags changed since the last load, the list is reloaded with the new
            // flags before the selection is synced.
            if (!IsSameFilter(calendarListViewModel, selectorViewModel))
            {
                UpdateCalendarListViewModelFilter(calendarListViewModel, selectorViewModel);
                calendarListViewModel.LoadAsync((e1) =>
                {
                    if (!e1.IsSuccess) return;

                    Dispatcher.BeginInvoke(() =>
                    {
                        UpdateCalendarListViewModelSelectionNAttachSelectedItemChanged(calendarListViewModel, selectorViewModel);
                    });
                });
                return;
            }
            
            // With an unchanged filter, the loaded list is synced at once without reloading.
            UpdateCalendarListViewModelSelectionNAttachSelectedItemChanged(calendarListViewModel, selectorViewModel);
        }

        private void calendarListPopup_Closed(object sender, EventArgs e)
        {
            var calendarListViewModel = this.calendarListView.DataContext as CalendarListViewModel;
            if (calendarListViewModel == null)
            {
                return;
            }

            // Unsubscribing on close means list changes made while the popup is closed never touch
            // the selector.
            calendarListViewModel.SelectedItemsChanged -= calendarListViewModel_SelectedItemsChanged;
        }

        private void calendarListViewModel_SelectedItemsChanged(object sender, EventArgs e)
        {
            // Both view models are cast directly, so this handler expects them to be set, which
            // the open path ensures before subscribing.
            var selectorViewModel = (CalendarSelectorViewModel)DataContext;
            var listViewModel = (CalendarListViewModel)calendarListView.DataContext;
 
            UpdateCalendarSelectorViewModelSelection(selectorViewModel, listViewModel);
        }

        private void AddCalendarButton_Click(object sender, RoutedEventArgs e)
        {
            App.OpenCalendarEditorWindowAsync();
        }

        private void CalendarManagementButton_Click(object sender, RoutedEventArgs e)
        {
            App.OpenCalendarManagementWindowAsync();
        }
    }
}
