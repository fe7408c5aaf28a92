using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Installer.Views {
    /// <summary>
    /// Interaction logic for CanceledView.xaml
    /// </summary>
    public partial class CanceledView : UserControl {
        /// <summary>
        /// InitializeComponent builds the layout from CanceledView.xaml; named elements are null
        /// until it returns.
        /// </summary>
        public CanceledView() {
            InitializeComponent();
        }
    }
}
