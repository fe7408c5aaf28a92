using System.Windows.Controls;

namespace Weldefen.Coolendar2.Uninstaller.Views
{
    /// <summary>
    /// Interaction logic for CompletedView.xaml
    /// </summary>
    public partial class CompletedView : UserControl
    {
        public CompletedView()
        {
            InitializeComponent();
        }
    }
}
