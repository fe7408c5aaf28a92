/*
 * Code-behind for a WPF user control that adds no logic beyond loading its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Installer.Views {
    /// <summary>
    /// Interaction logic for AlreadyInstalledView.xaml
    /// </summary>
    public partial class AlreadyInstalledView : UserControl {
        public AlreadyInstalledView() {
            InitializeComponent();
        }
    }
}
