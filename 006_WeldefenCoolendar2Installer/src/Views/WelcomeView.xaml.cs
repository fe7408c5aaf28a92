using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Installer.Views {
    /// <summary>
    /// Interaction logic for WelcomeView.xaml
    /// </summary>
    public partial class WelcomeView : UserControl {
        public WelcomeView() {
            InitializeComponent();
        }
    }
}
