/*
 * Code-behind that only builds the window's XAML-defined content; everything else comes from its
 * base class.
 */
using System.Windows;

namespace Weldefen.Coolendar2.Windows
{
    public partial class CalendarManagementWindow : PersistableResizableSimpleWindow
    {
        public CalendarManagementWindow()
        {
            InitializeComponent();
        }
    }
}
