using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Installer.Views {
    /// <summary>
    /// Interaction logic for ErrorView.xaml
    /// </summary>
    public partial class ErrorView : UserControl {
        /// <summary>
        /// InitializeComponent loads ErrorView.xaml; code touching its elements must come after
        /// this call.
        /// </summary>
        public ErrorView() {
            InitializeComponent();
        }
    }
}
