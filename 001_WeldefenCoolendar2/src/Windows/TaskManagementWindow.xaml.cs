/*
 * A task management window that hides its add-task label when narrow and opens a view popup under
 * the view button through a PopupCloser tied to this window.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.Windows {
    /// <summary>
    /// TaskManagementWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class TaskManagementWindow : PersistableResizableSimpleWindow {
        public TaskManagementWindow() {
            InitializeComponent( );
            // Unlike the filter button control, the closer receives its window at construction.
            this.popupCloser = new PopupCloser( this.Dispatcher, this );
            popupCloser.Register( viewPopup );
            this.SizeChanged += TaskManagementWindow_SizeChanged;
        }

        PopupCloser popupCloser;

        void TaskManagementWindow_SizeChanged( object sender, SizeChangedEventArgs e ) {
            // Shown only above 360: a width of 361 shows the label, 360 collapses it.
            addTaskLabel.Visibility = this.ActualWidth > 360 ? Visibility.Visible : Visibility.Collapsed;
            
        }

        private void ViewButton_Click( object sender, RoutedEventArgs e ) {
            viewPopup.PlacementTarget = viewButton;
            popupCloser.OpenPopupInMouseEvent( viewPopup );
        }
    }
}
