using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Installer.Views {
    /// <summary>
    /// Interaction logic for CompletedView.xaml
    /// </summary>
    public partial class CompletedView : UserControl {
        /// <summary>
        /// Layout comes from CompletedView.xaml via InitializeComponent, so any code added here
        /// must follow that call.
        /// </summary>
        public CompletedView() {
            InitializeComponent();
        }
    }
}
