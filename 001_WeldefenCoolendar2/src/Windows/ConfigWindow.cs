/*
 * Code-behind that only builds the window's XAML-defined content, with everything else inherited
 * from VersatileWindow.
 */
using System.Windows;
using Weldefen.Coolendar2.Controls;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2.Views;

namespace Weldefen.Coolendar2.Windows
{
    public partial class ConfigWindow : VersatileWindow
    {
        public ConfigWindow()
        {
            InitializeComponent();
        }
    }
}
