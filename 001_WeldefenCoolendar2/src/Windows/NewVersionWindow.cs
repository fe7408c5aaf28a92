using System.Windows;
using Weldefen.Coolendar2.Notifications;
using Weldefen.Coolendar2.Api;
using Weldefen.Coolendar2.Utilities;
using Weldefen.Threading.Tasks;
using Weldefen.Win32.Storage;
using Weldefen.IO;
using Weldefen.Win32;
using Weldefen.ComponentModel;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2.Views;

namespace Weldefen.Coolendar2.Windows
{
    public partial class NewVersionWindow : VersatileWindow
    {
        /// <summary>
        /// Nothing runs here beyond loading the markup; content and actions come from the markup
        /// and the base window.
        /// </summary>
        public NewVersionWindow()
        {
            InitializeComponent();
        }
    }
}
