using System.Windows.Controls;

namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// One printed page; the paginator sets its size and padding and lays it out off screen.
    /// </summary>
    public partial class ListScheduleListPrintView : UserControl
    {
        public ListScheduleListPrintView()
        {
            InitializeComponent();
        }
    }
}
