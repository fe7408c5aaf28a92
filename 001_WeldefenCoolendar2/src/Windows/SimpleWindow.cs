using System.Windows;

namespace Weldefen.Coolendar2.Windows
{
    /// <summary>
    /// A dialog-like window drawing its own title bar and close button (Themes/Generic.xaml).
    /// </summary>
    public class SimpleWindow : WindowBase
    {
        static SimpleWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SimpleWindow), new FrameworkPropertyMetadata(typeof(SimpleWindow)));
        }
    }
}
