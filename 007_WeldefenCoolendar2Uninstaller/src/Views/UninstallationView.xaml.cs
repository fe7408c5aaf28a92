/*
 * Code-behind of a WPF user control: the constructor only loads the XAML markup, which holds all
 * of the control's content.
 */
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Uninstaller.Views
{
    /// <summary>
    /// Interaction logic for UninstallationView.xaml
    /// </summary>
    public partial class UninstallationView : UserControl
    {
        public UninstallationView()
        {
            InitializeComponent();
        }
    }
}
