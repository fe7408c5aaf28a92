using System.Windows.Controls;

namespace Weldefen.Coolendar2.Uninstaller.Views
{
    /// <summary>
    /// Interaction logic for ErrorView.xaml
    /// </summary>
    public partial class ErrorView : UserControl
    {
        public ErrorView()
        {
            InitializeComponent();
        }
    }
}
