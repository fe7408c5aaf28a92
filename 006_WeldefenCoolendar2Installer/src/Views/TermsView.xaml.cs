using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Installer.Views {
    /// <summary>
    /// Interaction logic for TermsView.xaml
    /// </summary>
    public partial class TermsView : UserControl {
        public TermsView() {
            InitializeComponent();
        }
    }
}
