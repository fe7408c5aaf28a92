/*
 * Code-behind that only loads this user control's XAML markup, adding no handlers or state of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;
using Weldefen.Coolendar2.ViewModels;

namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// Interaction logic for DisplayConfigView.xaml
    /// </summary>
    public partial class DisplayConfigView : UserControl
    {
        public DisplayConfigView()
        {
            InitializeComponent();
        }
    }
}
