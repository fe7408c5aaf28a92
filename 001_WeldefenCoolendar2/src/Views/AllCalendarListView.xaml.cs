/*
 * Opens editing for a calendar list entry when it is pressed more than once in a row.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weldefen.Coolendar2.ViewModels;

namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// AllCalendarListView.xaml 的交互逻辑
    /// </summary>
    public partial class AllCalendarListView
    {
        #region Constructors

        public AllCalendarListView()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void CalendarListItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A single press has ClickCount 1 and is ignored; e.Handled is never set here, so the
            // press keeps routing either way.
            if ( e.ClickCount > 1 )
            {
                var item = ( AllCalendarListItemViewModel )( ( FrameworkElement )sender ).DataContext;

                item.Edit();
            }
        }

        #endregion
    }
}
