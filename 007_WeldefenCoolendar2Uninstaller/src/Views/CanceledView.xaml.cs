using System.Windows.Controls;

namespace Weldefen.Coolendar2.Uninstaller.Views
{
    /// <summary>
    /// Interaction logic for CanceledView.xaml
    /// </summary>
    public partial class CanceledView : UserControl
    {
        public CanceledView()
        {
            InitializeComponent();
        }
    }
}
