using System.Windows.Controls;

namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// Picks groups and users for an editor's share lists or its owner. The editor window owning
    /// the popup sets a CommunityItemSelectorDialogViewModel as DataContext and handles its requests.
    /// </summary>
    public partial class CommunityItemSelectorDialogView : UserControl
    {
        public CommunityItemSelectorDialogView()
        {
            this.InitializeComponent();
        }
    }
}
