/*
 * Builds the basic settings view; its constructor only loads the content defined in XAML.
 */
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// BasicConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class BasicConfigView
    {
        #region Constructors

        public BasicConfigView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
