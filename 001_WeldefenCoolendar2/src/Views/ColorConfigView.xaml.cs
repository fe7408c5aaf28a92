/*
 * Builds the color settings view, whose only code loads its XAML content on construction.
 */
namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// ColorConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class ColorConfigView
    {
        #region Constructors

        public ColorConfigView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
