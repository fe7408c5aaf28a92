/*
 * Code-behind of a WPF user control whose whole content is declared in XAML; the constructor just
 * loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Installer.Views {
    /// <summary>
    /// Interaction logic for PathSelectionView.xaml
    /// </summary>
    public partial class PathSelectionView : UserControl {
        public PathSelectionView() {
            InitializeComponent();
        }
    }
}
