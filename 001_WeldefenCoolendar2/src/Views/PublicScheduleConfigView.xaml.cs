/*
 * Builds the public schedule settings view; its constructor only loads the content defined in
 * XAML.
 */
namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// PublicScheduleConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class PublicScheduleConfigView
    {
        #region Constructors

        public PublicScheduleConfigView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
