/*
 * Code-behind for a window whose view button opens a popup: the popup is registered once with a
 * PopupCloser built from this window's dispatcher, and each click re-anchors it to the button
 * before asking that helper to open it.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api;
using System.Collections.Concurrent;
using System.Printing;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;


namespace Weldefen.Coolendar2.Windows
{
    public partial class FileManagementWindow : PersistableResizableSimpleWindow
    {
        PopupCloser popupCloser;

        public FileManagementWindow()
        {
            InitializeComponent();
            popupCloser = new PopupCloser(Dispatcher, this);
            popupCloser.Register(viewPopup);
        }


        void ViewButton_Click(object sender, RoutedEventArgs e)
        {
            // Set on every click, before opening, so the popup is placed relative to the view
            // button.
            viewPopup.PlacementTarget = viewButton;
            popupCloser.OpenPopupInMouseEvent(viewPopup);
        }

    }
}
