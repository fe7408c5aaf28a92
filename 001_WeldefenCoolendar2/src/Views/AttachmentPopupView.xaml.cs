using System.Windows.Controls;

namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// The hover popup of AttachmentPopupService: the item's attachments with save-all; its
    /// DataContext is an AttachmentPopupViewModel.
    /// </summary>
    public partial class AttachmentPopupView : UserControl
    {
        public AttachmentPopupView()
        {
            this.InitializeComponent();
        }
    }
}
