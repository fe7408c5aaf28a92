/*
 * Acts as a DatePicker whose only change is to look up its default style by its own type, so a
 * style keyed on this class supplies its template.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Controls
{
    public class NeatComboBoxStyleDatePicker : DatePicker
    {
        static NeatComboBoxStyleDatePicker()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(NeatComboBoxStyleDatePicker), new FrameworkPropertyMetadata(typeof(NeatComboBoxStyleDatePicker)));
        }
    }
}
