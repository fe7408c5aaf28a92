/*
 * Serves as the abstract base for controls that pick a color from the fixed palette in
 * PredefinedColors. SelectedColor is nullable and two-way by default, and DefaultColor stands in
 * while it is null; both are coerced to palette colors. A change to either recomputes
 * ActualSelectedColor, and that property's change callback looks up the matching brush for
 * ActualSelectedColorBrush. Changes thus flow SelectedColor or DefaultColor, then
 * ActualSelectedColor, then ActualSelectedColorBrush. Each change callback first calls a protected
 * virtual hook so subclasses can react; IsReadOnly, SideLength and SelectColorCommand are only
 * stored here for subclasses and templates.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.Controls
{
    public abstract class PredefinedColorSelectorBase : Control
    {
        /// <summary>
        /// Defaults to false. Nothing in this class reads IsReadOnly; it only forwards changes to
        /// OnIsReadOnlyChanged, so any blocking of selection is up to subclasses or the template.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(PredefinedColorSelectorBase), new FrameworkPropertyMetadata(IsReadOnly_Changed));

        /// <summary>
        /// A null SelectedColor means nothing is chosen, so the effective color falls back to
        /// DefaultColor. For example, with SelectedColor null and DefaultColor A,
        /// ActualSelectedColor is A; setting SelectedColor to B gives B; clearing it again gives A.
        /// Setting an equal value raises no change.
        /// </summary>
        private void AdjustActualSelectedColor()
        {
            ActualSelectedColor = (SelectedColor != null) ? SelectedColor.Value : DefaultColor;
        }

        public bool IsReadOnly
        {
            get
            {
                return (bool)GetValue(IsReadOnlyProperty);
            }
            set
            {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        private static void IsReadOnly_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PredefinedColorSelectorBase)d).OnIsReadOnlyChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Empty hook; subclasses override it to react to read-only changes.
        /// </summary>
        protected virtual void OnIsReadOnlyChanged(bool oldValue, bool newValue)
        {
            
        }

        /// <summary>
        /// Coerced to a palette color like SelectedColor. A change here only alters
        /// ActualSelectedColor while SelectedColor is null.
        /// </summary>
        public static readonly DependencyProperty DefaultColorProperty = DependencyProperty.Register("DefaultColor", typeof(Color), typeof(PredefinedColorSelectorBase), new FrameworkPropertyMetadata(PredefinedColors.DefaultColor, DefaultColor_Changed, DefaultColor_Coerce));

        public Color DefaultColor
        {
            get
            {
                return (Color)GetValue(DefaultColorProperty);
            }
            set
            {
                SetValue(DefaultColorProperty, value);
            }
        }

        private static void DefaultColor_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (PredefinedColorSelectorBase)d;
            // The hook runs before AdjustActualSelectedColor, so an override that reads
            // ActualSelectedColor still sees the previous effective color.
            @this.OnDefaultColorChanged((Color)e.OldValue, (Color)e.NewValue);
            @this.AdjustActualSelectedColor();
        }

        private static object DefaultColor_Coerce(DependencyObject d, object value)
        {
            return PredefinedColors.ToPredefinedColor((Color)value);
        }

        protected virtual void OnDefaultColorChanged(Color oldValue, Color newValue)
        {
            
        }

        /// <summary>
        /// BindsTwoWayByDefault lets a binding written without a Mode push a user's choice back to
        /// its source. The default null means no selection.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(PredefinedColorSelectorBase), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedColor_Changed, SelectedColor_Coerce));

        public Color? SelectedColor
        {
            get
            {
                return (Color?)GetValue(SelectedColorProperty);
            }
            set
            {
                SetValue(SelectedColorProperty, value);
            }
        }

        private static void SelectedColor_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (PredefinedColorSelectorBase)d;
            // As with DefaultColor, the hook runs before ActualSelectedColor is recomputed.
            @this.OnSelectedColorChanged((Color?)e.OldValue, (Color?)e.NewValue);
            @this.AdjustActualSelectedColor();
        }

        private static object SelectedColor_Coerce(DependencyObject d, object value)
        {
            var color = (Color?)value;

            // Null is passed through uncoerced so that "no selection" survives; only real colors
            // are mapped onto the palette.
            if (color == null)
                return null;

            return PredefinedColors.ToPredefinedColor(color.Value);
        }

        protected virtual void OnSelectedColorChanged(Color? oldValue, Color? newValue)
        {
            
        }

        /// <summary>
        /// Its default equals DefaultColor's default, so the effective color is right before any
        /// callback has fired.
        /// </summary>
        private static readonly DependencyPropertyKey ActualSelectedColorPropertyKey = DependencyProperty.RegisterReadOnly("ActualSelectedColor", typeof(Color), typeof(PredefinedColorSelectorBase), new FrameworkPropertyMetadata(PredefinedColors.DefaultColor, ActualSelectedColor_Changed));
        public static readonly DependencyProperty ActualSelectedColorProperty = ActualSelectedColorPropertyKey.DependencyProperty;

        public Color ActualSelectedColor
        {
            get
            {
                return (Color)GetValue(ActualSelectedColorProperty);
            }
            private set
            {
                SetValue(ActualSelectedColorPropertyKey, value);
            }
        }

        private static void ActualSelectedColor_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (PredefinedColorSelectorBase)d;
            // The hook runs before the brush is replaced, so ActualSelectedColorBrush still holds
            // the old brush inside it.
            @this.OnActualSelectedColorChanged((Color)e.OldValue, (Color)e.NewValue);
            // Falls back to DefaultColorBrush when no palette brush has exactly the new color.
            @this.ActualSelectedColorBrush = PredefinedColors.AllBrushes.FirstOrDefault(p => p.Color == (Color)e.NewValue) ?? PredefinedColors.DefaultColorBrush;
        }

        protected virtual void OnActualSelectedColorChanged(Color oldValue, Color newValue)
        {
            
        }

        /// <summary>
        /// Starts at DefaultColorBrush to match the default ActualSelectedColor, since the change
        /// callback does not fire for a default value.
        /// </summary>
        private static readonly DependencyPropertyKey ActualSelectedColorBrushPropertyKey = DependencyProperty.RegisterReadOnly("ActualSelectedColorBrush", typeof(SolidColorBrush), typeof(PredefinedColorSelectorBase), new FrameworkPropertyMetadata(PredefinedColors.DefaultColorBrush));
        public static readonly DependencyProperty ActualSelectedColorBrushProperty = ActualSelectedColorBrushPropertyKey.DependencyProperty;

        public SolidColorBrush ActualSelectedColorBrush
        {
            get
            {
                return (SolidColorBrush)GetValue(ActualSelectedColorBrushProperty);
            }
            private set
            {
                SetValue(ActualSelectedColorBrushPropertyKey, value);
            }
        }

        /// <summary>
        /// Defaults to 16; changes reach subclasses only through OnSideLengthChanged.
        /// </summary>
        public static readonly DependencyProperty SideLengthProperty = DependencyProperty.Register("SideLength", typeof(double), typeof(PredefinedColorSelectorBase), new FrameworkPropertyMetadata(16d, SideLength_Changed));

        public double SideLength
        {
            get
            {
                return (double)GetValue(SideLengthProperty);
            }
            set
            {
                SetValue(SideLengthProperty, value);
            }
        }

        private static void SideLength_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (PredefinedColorSelectorBase)d;
            @this.OnSideLengthChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnSideLengthChanged(double oldValue, double newValue)
        {
            
        }

        /// <summary>
        /// No default, so it stays null until a binding or caller supplies a command.
        /// </summary>
        public static readonly DependencyProperty SelectColorCommandProperty = DependencyProperty.Register("SelectColorCommand", typeof(ICommand), typeof(PredefinedColorSelectorBase));

        public ICommand SelectColorCommand
        {
            get
            {
                return (ICommand)GetValue(SelectColorCommandProperty);
            }
            set
            {
                SetValue(SelectColorCommandProperty, value);
            }
        }
    }
}
