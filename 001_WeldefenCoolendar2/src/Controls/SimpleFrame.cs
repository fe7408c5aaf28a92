using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Controls
{
    /// <summary>
    /// A plain bordered frame around its content (Themes/Generic.xaml).
    /// </summary>
    public class SimpleFrame : ContentControl
    {
        static SimpleFrame()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SimpleFrame), new FrameworkPropertyMetadata(typeof(SimpleFrame)));
        }
    }
}
