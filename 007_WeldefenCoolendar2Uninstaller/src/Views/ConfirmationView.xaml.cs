using System.Windows.Controls;

namespace Weldefen.Coolendar2.Uninstaller.Views
{
    /// <summary>
    /// Interaction logic for ConfirmationView.xaml
    /// </summary>
    public partial class ConfirmationView : UserControl
    {
        public ConfirmationView()
        {
            InitializeComponent();
        }
    }
}
