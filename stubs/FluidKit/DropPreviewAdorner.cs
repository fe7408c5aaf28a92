// Stand-in for FluidKit's DropPreviewAdorner (FluidKit.Helpers.DragDrop), which no package
// registry serves: the adorner DragDropManager lays over the drop target to show the dragged
// item's preview under the pointer. Only the members DragDropManager uses: the constructor, Left
// and Top.
namespace FluidKit.Helpers.DragDrop
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    internal class DropPreviewAdorner : Adorner
    {
        private readonly ContentPresenter presenter;
        private double left;
        private double top;

        /// <summary>
        /// Shows feedbackUI over adornedElt; the preview takes no mouse input, so the drop target
        /// keeps receiving the drag events.
        /// </summary>
        public DropPreviewAdorner(UIElement feedbackUI, UIElement adornedElt)
            : base(adornedElt)
        {
            presenter = new ContentPresenter { Content = feedbackUI };
            IsHitTestVisible = false;
            AddVisualChild(presenter);
        }

        public double Left
        {
            get { return left; }
            set
            {
                left = value;
                UpdatePosition();
            }
        }

        public double Top
        {
            get { return top; }
            set
            {
                top = value;
                UpdatePosition();
            }
        }

        /// <summary>
        /// Asks the adorner layer to arrange this adorner again, which applies the new offset.
        /// </summary>
        private void UpdatePosition()
        {
            var adornerLayer = VisualParent as AdornerLayer;
            if (adornerLayer != null)
                adornerLayer.Update(AdornedElement);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            presenter.Measure(constraint);
            return presenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            presenter.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return presenter;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(Left, Top));
            return result;
        }
    }
}
