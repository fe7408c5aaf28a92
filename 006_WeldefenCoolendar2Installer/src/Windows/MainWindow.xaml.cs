using System.ComponentModel;
using System.Windows;
using Weldefen.Coolendar2.Installer.ViewModels;
using Weldefen.Coolendar2InstallerApi.ViewModels;

namespace Weldefen.Coolendar2.Installer.Windows {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        public MainWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// While investigation or installation runs, closing the window asks it to cancel instead.
        /// </summary>
        private void Window_Closing (object sender, CancelEventArgs e) {
            var viewModel = this.DataContext as MainWindowViewModel;
            if (viewModel == null || viewModel.CloseMode != WindowCloseMode.Cancel)
                return;

            e.Cancel = true;
            viewModel.Cancel ();
        }
    }
}
