/*
 * Shows the fixed palette from PredefinedColors as a row of clickable squares inside the
 * template's host panel, and keeps each square's outline, opacity and size in step with the
 * selected color, the read-only flag and SideLength. OnApplyTemplate builds the squares once the
 * panel is found. Later changes reported by the base class come back through the On...Changed
 * overrides, which restyle or resize the same array. A click picks the clicked square's own fill
 * color, and the arrow keys step through the palette with wrap-around.
 */
using Weldefen.Coolendar2.Controls;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Controls
{
    /// <summary>
    /// The template must supply a StackPanel with this name; without it no squares are built and
    /// the control adds nothing of its own.
    /// </summary>
    [TemplatePart(Name = "PART_HostPanel", Type = typeof(StackPanel))]
    public class PredefinedColorSelector : PredefinedColorSelectorBase
    {
        // Constant
        const double SquareStrokeThickness = 1;

        // Static
        static readonly Thickness SeparatorMargin;
        /// <summary>
        /// Black outline for the square whose color matches ActualSelectedColor. It is frozen once
        /// in the static constructor so the single instance can be shared by every control.
        /// </summary>
        static readonly SolidColorBrush SelectedStrokeBrush;

        // Member
        StackPanel hostPanel;
        /// <summary>
        /// Stays null until a template containing the host panel is applied, which is why both
        /// Adjust methods begin with a null check.
        /// </summary>
        Rectangle[] allRectangles;

        #region Constructor
        static PredefinedColorSelector()
        {
            // A left gap of 2, given to every square but the first, so space appears only between
            // squares.
            SeparatorMargin = new Thickness(2.0, 0.0, 0.0, 0.0);
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PredefinedColorSelector), new FrameworkPropertyMetadata(typeof(PredefinedColorSelector)));

            SelectedStrokeBrush = new SolidColorBrush(Colors.Black);
            SelectedStrokeBrush.Freeze();
        }

        public PredefinedColorSelector()
            : base()
        {
            this.KeyDown += new KeyEventHandler(PredefinedColorSelector_KeyDown);
        }
        #endregion

        #region Method
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            hostPanel = this.GetTemplateChild("PART_HostPanel") as StackPanel;
            if (hostPanel == null)
            {
                return;
            }

            // Square i takes AllBrushes[i] as its fill, so AllBrushes must have at least as many
            // entries as AllColors.
            allRectangles = new Rectangle[PredefinedColors.AllColors.Length];
            for (int i = 0; i < allRectangles.Length; i++)
            {
                allRectangles[i] = new Rectangle();
                allRectangles[i].StrokeThickness = SquareStrokeThickness;
                // The stroke starts equal to the fill, so an unselected square shows no visible
                // border; AdjustRectangleStrokeNOpacity later swaps in the black stroke for the
                // current color.
                allRectangles[i].Fill = allRectangles[i].Stroke = PredefinedColors.AllBrushes[i];
                if (i != 0)
                {
                    allRectangles[i].Margin = SeparatorMargin;
                }

                allRectangles[i].MouseLeftButtonDown += Rectangle_MouseLeftButtonDown;
                hostPanel.Children.Add(allRectangles[i]);
            }

            // Brings the new squares up to date with any selection, read-only state or side length
            // that was set before the template existed.
            AdjustRectangleStrokeNOpacity();
            AdjustRectangleSize();
        }
        protected override void OnIsReadOnlyChanged(bool oldValue, bool newValue)
        {
            AdjustRectangleStrokeNOpacity();
        }
        protected override void OnActualSelectedColorChanged(Color oldValue, Color newValue)
        {
            AdjustRectangleStrokeNOpacity();
        }
        protected override void OnSideLengthChanged(double oldValue, double newValue)
        {
            AdjustRectangleSize();
        }

        /// <summary>
        /// Finds the current color's index by linear search, moves one step and wraps. With 8
        /// colors, previous from index 0 gives -1 and becomes 7, and next from 7 gives 8 and
        /// becomes 0. If the current color is not in the palette, the search ends at Length, so
        /// next wraps to 0 and previous lands on the last color.
        /// </summary>
        void SelectNextOrPreviousColor(bool isNext)
        {
            int index;
            for (index = 0; index < PredefinedColors.AllColors.Length; index++)
            {
                if (PredefinedColors.AllColors[index] == this.ActualSelectedColor)
                {
                    break;
                }
            }

            index = index + (isNext ? 1 : -1);
            if (index < 0)
            {
                index = PredefinedColors.AllColors.Length - 1;
            }

            if (index >= PredefinedColors.AllColors.Length)
            {
                index = 0;
            }

            // Writes SelectedColor, not ActualSelectedColor; the squares are restyled only when
            // the base class reports the change through OnActualSelectedColorChanged.
            this.SelectedColor = PredefinedColors.AllColors[index];
        }
        void PredefinedColorSelector_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.IsReadOnly)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Left:
                case Key.Up:
                    SelectNextOrPreviousColor(false);
                    // Marking the key handled stops the routed event from reaching other handlers
                    // once the selection has moved.
                    e.Handled = true;

                    break;

                case Key.Right:
                case Key.Down:
                    SelectNextOrPreviousColor(true);
                    e.Handled = true;

                    break;
            }
        }
        void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsReadOnly)
            {
                return;
            }

            e.Handled = true;
            // The color is read back from the clicked square's brush, which came from
            // PredefinedColors.AllBrushes in OnApplyTemplate.
            Color selected = ((sender as Rectangle).Fill as SolidColorBrush).Color;
            // When a command is set it takes over the selection and SelectedColor is left
            // untouched; if CanExecute returns false, the click is swallowed with no effect.
            if (this.SelectColorCommand != null)
            {
                if (this.SelectColorCommand.CanExecute(selected))
                {
                    this.SelectColorCommand.Execute(selected);
                }
            }
            else
            {
                this.SelectedColor = ((sender as Rectangle).Fill as SolidColorBrush).Color;
            }
        }

        void AdjustRectangleStrokeNOpacity()
        {
            if (allRectangles == null)
            {
                return;
            }

            bool isCurrentColor;
            foreach (Rectangle r in allRectangles)
            {
                // Matching uses exact Color equality with ActualSelectedColor, so a color outside
                // the palette leaves every square with its plain stroke.
                isCurrentColor = (r.Fill as SolidColorBrush).Color == this.ActualSelectedColor;
                r.Stroke = isCurrentColor ? SelectedStrokeBrush : r.Fill;
                // In read-only mode only the current color stays fully opaque, and the other
                // squares fade to 0.1.
                r.Opacity = this.IsReadOnly && !isCurrentColor ? 0.1 : 1;
            }
        }
        void AdjustRectangleSize()
        {
            if (allRectangles == null)
            {
                return;
            }

            foreach (Rectangle r in allRectangles)
            {
                // Width and height both follow SideLength, so the squares stay square.
                r.Width = r.Height = this.SideLength;
            }
        }
        #endregion
    }
}
