/*
 * Builds the community view; the constructor only loads the XAML-defined content.
 */
namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// CommunityView.xaml 的交互逻辑
    /// </summary>
    public partial class CommunityView
    {
        #region Constructors

        public CommunityView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
