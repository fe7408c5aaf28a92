/*
 * Code-behind for a resizable window whose constructor builds its markup-defined interface.
 */
namespace Weldefen.Coolendar2.Windows {

    /// <summary>
    /// PrintPreviewWindow
    /// </summary>
    public partial class PrintPreviewWindow : MoreInfoableResizableSimpleWindow {

        public PrintPreviewWindow() {
            // Loads the XAML layout; named controls stay null until this call runs.
            InitializeComponent();
        }
    }
}
