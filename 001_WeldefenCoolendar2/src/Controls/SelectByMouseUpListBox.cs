/*
 * A ListBox that creates SelectByMouseUpListBoxItem containers for its items instead of plain
 * ListBoxItem.
 */
namespace Weldefen.Coolendar2.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class SelectByMouseUpListBox : ListBox
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new SelectByMouseUpListBoxItem();
        }
    }
}
