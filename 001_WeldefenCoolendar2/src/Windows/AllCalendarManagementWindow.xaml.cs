/*
 * Code-behind that builds the window's XAML content and exposes its restore bounds and opacity
 * through IPersistableWindow, for code that holds only that interface.
 */
using System.Windows;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2.Views;

namespace Weldefen.Coolendar2.Windows
{
    public partial class AllCalendarManagementWindow : PersistableResizableSimpleWindow, IPersistableWindow
    {
        public AllCalendarManagementWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These explicit implementations forward to the inherited WPF properties, so they are
        /// reached only through an IPersistableWindow reference.
        /// </summary>
        Rect IPersistableWindow.RestoreBounds
        {
            get { return this.RestoreBounds; }
        }

        double IPersistableWindow.Opacity
        {
            get
            {
                return this.Opacity;
            }
            set
            {
                this.Opacity = value;
            }
        }
    }
}
