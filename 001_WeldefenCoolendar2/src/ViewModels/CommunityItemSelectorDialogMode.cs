/*
 * Three modes: OwnerSelection, ReadGroupNUserSelection and ReadWriteGroupNUserSelection, valued
 * zero to two.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public enum CommunityItemSelectorDialogMode {

        OwnerSelection,

        ReadGroupNUserSelection,

        ReadWriteGroupNUserSelection,
    }
}
