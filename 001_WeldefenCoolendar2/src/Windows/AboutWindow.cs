/*
 * Code-behind that builds the window's XAML-defined content and lets a left-button press drag the
 * window around.
 */
using System.Windows;
using System.Windows.Input;

namespace Weldefen.Coolendar2.Windows
{
    public partial class AboutWindow : WindowBase
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
        void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
