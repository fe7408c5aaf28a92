/*
 * Code-behind for a WPF user control with no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Installer.Views {
    /// <summary>
    /// Interaction logic for OptionSelectionView.xaml
    /// </summary>
    public partial class OptionSelectionView : UserControl {
        public OptionSelectionView() {
            // Builds the control's element tree from the compiled XAML.
            InitializeComponent();
        }
    }
}
