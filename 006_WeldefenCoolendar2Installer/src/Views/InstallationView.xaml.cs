/*
 * Code-behind for a WPF user control whose content comes entirely from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Installer.Views {
    /// <summary>
    /// Interaction logic for InstallationView.xaml
    /// </summary>
    public partial class InstallationView : UserControl {
        public InstallationView() {
            // Named elements from the markup stay null until this call runs.
            InitializeComponent();
        }
    }
}
