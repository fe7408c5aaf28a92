/*
 * Code-behind of a WPF user control: its constructor only loads the XAML markup, which declares
 * everything the control shows.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Installer.Views {
    /// <summary>
    /// Interaction logic for InvestigationView.xaml
    /// </summary>
    public partial class InvestigationView : UserControl {
        public InvestigationView() {
            InitializeComponent();
        }
    }
}
