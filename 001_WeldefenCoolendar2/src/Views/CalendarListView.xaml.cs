using System.Windows.Controls;

namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// The list of calendars of a CalendarListViewModel, each with a check box for its selection.
    /// </summary>
    public partial class CalendarListView : UserControl
    {
        public CalendarListView()
        {
            InitializeComponent();
        }
    }
}
