/*
 * A user control whose button opens a popup listing calendars with checkboxes, and which keeps the
 * filter view model's unselected calendar keys in step with those checkboxes. On the first opening
 * it creates the calendar list view model and loads it asynchronously. Each opening then sets
 * every checkbox from the filter's unselected keys and only after that subscribes to selection
 * changes, so later user changes rewrite the keys. Closing the popup unsubscribes. A PopupCloser
 * registered in the constructor opens the popup from mouse events and receives its window through
 * the Window dependency property. Other buttons open calendar and task windows, and group
 * checkboxes copy their state to their children.
 */
using Weldefen.Coolendar2.ViewModels;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Weldefen.Coolendar2.SourceLibrary;
using System.Windows.Threading;
using Weldefen.Coolendar2.Controls;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2.Views;

namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// SchedulableItemFilterButtonView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SchedulableItemFilterButtonView : UserControl
    {
        public SchedulableItemFilterButtonView( )
        {
            InitializeComponent( );
            // The closer starts with a null window; Window_Changed passes it the window whenever
            // the Window property is set.
            popupCloser = new PopupCloser( this.Dispatcher, null );
            popupCloser.Register( filterPopup );
        }

        /// <summary>
        /// Shared by the constructor, Window_Changed and FilterButton_Click.
        /// </summary>
        PopupCloser popupCloser;

        public Window Window
        {
            get
            {
                return (Window)GetValue( WindowProperty );
            }
            set
            {
                SetValue( WindowProperty, value );
            }
        }

        /// <summary>
        /// There is no default value, so until a parent sets Window the closer keeps the null it
        /// was constructed with.
        /// </summary>
        public static readonly DependencyProperty WindowProperty = DependencyProperty.Register( "Window", typeof( Window ), typeof( SchedulableItemFilterButtonView ), new FrameworkPropertyMetadata( new PropertyChangedCallback( Window_Changed ) ) );

        private static void Window_Changed( DependencyObject o, DependencyPropertyChangedEventArgs e )
        {
            SchedulableItemFilterButtonView thisObject = (SchedulableItemFilterButtonView)o;
            thisObject.popupCloser.Window = (Window)e.NewValue;
        }


        public bool IsSimpleWindowIconButtonStyle
        {
            get
            {
                return (bool)GetValue( IsSimpleWindowIconButtonStyleProperty );
            }
            set
            {
                SetValue( IsSimpleWindowIconButtonStyleProperty, value );
            }
        }

        public static readonly DependencyProperty IsSimpleWindowIconButtonStyleProperty = DependencyProperty.Register( "IsSimpleWindowIconButtonStyle", typeof( bool ), typeof( SchedulableItemFilterButtonView ) );


        public PlacementMode PopupPlacement
        {
            get
            {
                return (PlacementMode)GetValue( PopupPlacementProperty );
            }
            set
            {
                SetValue( PopupPlacementProperty, value );
            }
        }

        /// <summary>
        /// Defaults to PlacementMode.Bottom; the two offset properties below default to 0.
        /// </summary>
        public static readonly DependencyProperty PopupPlacementProperty = DependencyProperty.Register( "PopupPlacement", typeof( PlacementMode ), typeof( SchedulableItemFilterButtonView ), new FrameworkPropertyMetadata( PlacementMode.Bottom ) );


        public double PopupHorizontalOffset
        {
            get
            {
                return (double)GetValue( PopupHorizontalOffsetProperty );
            }
            set
            {
                SetValue( PopupHorizontalOffsetProperty, value );
            }
        }

        public static readonly DependencyProperty PopupHorizontalOffsetProperty = DependencyProperty.Register( "PopupHorizontalOffset", typeof( double ), typeof( SchedulableItemFilterButtonView ) );


        public double PopupVerticalOffset
        {
            get
            {
                return (double)GetValue( PopupVerticalOffsetProperty );
            }
            set
            {
                SetValue( PopupVerticalOffsetProperty, value );
            }
        }

        public static readonly DependencyProperty PopupVerticalOffsetProperty = DependencyProperty.Register( "PopupVerticalOffset", typeof( double ), typeof( SchedulableItemFilterButtonView ) );

        DelegateCommand closePopupCommand;
        /// <summary>
        /// Created on first read and reused, so every binding gets the same instance; executing it
        /// only closes the popup.
        /// </summary>
        public System.Windows.Input.ICommand ClosePopupCommand
        {
            get
            {
                if( closePopupCommand == null )
                    closePopupCommand = new DelegateCommand( () =>
                    {
                        this.filterPopup.IsOpen = false;
                    } );
                return closePopupCommand;
            }
        }

        /// <summary>
        /// Does nothing if the popup is already closed, for example when it closed before an
        /// asynchronous load finished, so no handler is left attached while it is closed.
        /// </summary>
        void UpdateCalendarListViewModelSelectionNAttachSelectedItemChanged( CalendarListViewModel listViewModel, SchedulableItemFilterButtonViewModel buttonViewModel )
        {
            if( this.filterPopup.IsOpen == false )
                return;

            // Detached first so that setting IsSelected below does not raise SelectedItemsChanged
            // and rewrite the keys being read; detaching before attaching also keeps a reopened
            // popup from subscribing twice.
            listViewModel.SelectedItemsChanged -= this.calendarListViewModel_SelectedItemsChanged;

            // A calendar is checked unless its key is listed as unselected; with keys 1, 2 and 3
            // and unselected keys {3}, calendars 1 and 2 are checked and 3 is not.
            foreach( var p in listViewModel.CalendarViewModels )
                p.IsSelected = buttonViewModel.SchedulableItemFilterViewModel.UnselectedCalendarKeys.Contains( p.Key ) == false;

            listViewModel.SelectedItemsChanged += this.calendarListViewModel_SelectedItemsChanged;
        }

        /// <summary>
        /// Replaces the whole array on each call, sorted by key: if calendars 7 and 2 are
        /// unchecked, the result is [2, 7].
        /// </summary>
        void UpdateFilterUnselectedCalendarKeys( SchedulableItemFilterButtonViewModel buttonViewModel, CalendarListViewModel listViewModel )
        {
            buttonViewModel.SchedulableItemFilterViewModel.UnselectedCalendarKeys = listViewModel.CalendarViewModels
                .Where( p => p.IsSelected == false )
                .OrderBy( p => p.Key )
                .Select( p => p.Key )
                .ToArray( );
        }

        private void FilterButton_Click( object sender, RoutedEventArgs e )
        {
            // The popup is placed relative to this control, using the placement and offset
            // properties.
            filterPopup.PlacementTarget = this;
            popupCloser.OpenPopupInMouseEvent( filterPopup );
        }

        private void filterPopup_Opened( object sender, EventArgs e )
        {
            // A hard cast, so a DataContext of another type throws here.
            var buttonViewModel = (SchedulableItemFilterButtonViewModel)DataContext;
            var listViewModel = calendarListView.DataContext as CalendarListViewModel;
            if( listViewModel == null )
            {
                // First opening only: the list view model is created once and kept as the list
                // view's DataContext for later openings.
                listViewModel = new CalendarListViewModel( this.Dispatcher );
                listViewModel.IsCheckBoxSelection = true;
                listViewModel.IsInUse = true;
                listViewModel.AddedItemAutoSelection = true;

                calendarListView.DataContext = listViewModel;
                // A failed load leaves the checkboxes unset and no handler attached; on success
                // the update is posted to this control's dispatcher at Loaded priority rather than
                // run inside the callback.
                listViewModel.LoadAsync( (e2) =>
                {
                    if( e2.IsSuccess == false )
                        return;

                    this.Dispatcher.BeginInvoke( () =>
                    {
                        UpdateCalendarListViewModelSelectionNAttachSelectedItemChanged( listViewModel, buttonViewModel );
                    }, DispatcherPriority.Loaded );

                }, false );
            }
            else
            {
                // Later openings reuse the already loaded list and only reapply the selection.
                UpdateCalendarListViewModelSelectionNAttachSelectedItemChanged( listViewModel, buttonViewModel );
            }
        }

        private void filterPopup_Closed( object sender, EventArgs e )
        {
            var listViewModel = calendarListView.DataContext as CalendarListViewModel;
            if( listViewModel == null )
                return;

            // After closing, checkbox changes no longer reach the filter keys until the next
            // opening reattaches the handler.
            listViewModel.SelectedItemsChanged -= calendarListViewModel_SelectedItemsChanged;
        }

        private void calendarListViewModel_SelectedItemsChanged( object sender, EventArgs e )
        {
            var buttonViewModel = (SchedulableItemFilterButtonViewModel)DataContext;
            // Also a hard cast; this handler is only attached after the list view model has been
            // set as DataContext.
            var listViewModel = (CalendarListViewModel)calendarListView.DataContext;

            UpdateFilterUnselectedCalendarKeys( buttonViewModel, listViewModel );
        }

        private void AddCalendarButton_Click( object sender, RoutedEventArgs e )
        {
            // Both arguments are null here; the task button below does the same.
            App.OpenCalendarEditorWindowAsync( null, null );
        }

        private void CalendarManagementButton_Click( object sender, RoutedEventArgs e )
        {
            App.OpenCalendarManagementWindowAsync( );
        }

        private void AddTaskButton_Click( object sender, RoutedEventArgs e )
        {
            App.OpenTaskEditorWindowAsync( null, null );
        }

        private void TaskManagementButton_Click( object sender, RoutedEventArgs e )
        {
            App.OpenTaskManagementWindowAsync( );
        }

        /* 캘린더 전체 선택 체크 */
        private void CalendarCheck_Click( object sender, RoutedEventArgs e )
        {
            // Sets every calendar to match the header checkbox; while the popup is open each
            // change can raise SelectedItemsChanged, which rewrites the unselected keys.
            var listViewModel = (CalendarListViewModel)this.calendarListView.DataContext;
            foreach( CalendarListItemViewModel p in listViewModel.CalendarViewModels )
            {
                // An indeterminate (null) header state counts as unchecked and clears every
                // calendar.
                if( cbCalendarFiler.IsChecked == true && cbCalendarFiler.IsChecked != null )
                {
                    p.IsSelected = true;
                }
                else
                {
                    p.IsSelected = false;
                }
            }        
        }

        private void cbTask_Click( object sender, RoutedEventArgs e )
        {
            // Copies the task group state to both children, including a null state.
            cbTaskCompleted.IsChecked = cbTask.IsChecked;
            cbTaskInCompleted.IsChecked = cbTask.IsChecked;
        }

        private void cbTopic_Click( object sender, RoutedEventArgs e )
        {
             // The same cascade for the six topic checkboxes.
             cbBirthdayTopic.IsChecked = cbTopic.IsChecked;
             cbLongServiceTopic.IsChecked = cbTopic.IsChecked;
             cbLeaveTopic.IsChecked = cbTopic.IsChecked;
             cbBusinessTripTopic.IsChecked = cbTopic.IsChecked;
             cbResourceTopic.IsChecked = cbTopic.IsChecked;
             cbCustomTopic.IsChecked = cbTopic.IsChecked;
        }


    }
}
