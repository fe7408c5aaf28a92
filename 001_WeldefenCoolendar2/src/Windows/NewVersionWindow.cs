/*
 * Code-behind that only builds the window's XAML-defined content; other behaviour comes from
 * VersatileWindow.
 */
using System.Windows;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2.Views;

namespace Weldefen.Coolendar2.Windows
{
    public partial class NewVersionWindow : VersatileWindow
    {
        public NewVersionWindow()
        {
            InitializeComponent();
        }
    }
}
