/*
 * Lets WPF elements act as drag sources and drop targets by attaching advisor objects through two
 * attached properties, whose change callbacks subscribe or unsubscribe the element's mouse and
 * drag events. On the source side, a left-button press records a start point and a grab offset. A
 * later mouse move beyond the system drag distance calls DragDrop.DoDragDrop with the advisor's
 * data plus that offset, and the advisor is then told the resulting effect. On the target side,
 * each drag event asks the target advisor whether the data is acceptable, picks Move or Copy, and
 * shows a preview adorner that follows the pointer until leave or drop. All handlers share the
 * static position fields and one preview adorner, so they hold state for one drag at a time.
 */
namespace FluidKit.Helpers.DragDrop
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Input;

    public static class DragDropManager
    {
        /// <summary>
        /// Data format name under which DragStarted stores the grab offset and
        /// DropTarget_PreviewDragEnter reads it back, so the offset travels with the drag data from
        /// source to target.
        /// </summary>
        private static readonly string DragOffsetFormat = "DnD.DragOffset";

        /// <summary>
        /// Pointer position relative to the current drop target, refreshed on each drag-over and
        /// read by PositionAdorner.
        /// </summary>
        private static Point _adornerPosition;
        /// <summary>
        /// Press position in the source advisor's top container coordinates; IsDragGesture measures
        /// movement from here.
        /// </summary>
        private static Point _dragStartPoint;
        /// <summary>
        /// Grab offset subtracted from the pointer when placing the preview. It is set from the
        /// source advisor at press and sent with the data. On drag-enter it is reset to (0,0) and
        /// replaced by the carried offset only when the target advisor asks for it.
        /// </summary>
        private static Point _offsetPoint;

        /// <summary>
        /// The preview adorner is kept per thread, while the point fields above are shared by all
        /// threads; null means no preview is currently shown.
        /// </summary>
        [ThreadStatic]
        private static DropPreviewAdorner _overlayElt;

        /// <summary>
        /// Attaching a non-null advisor turns the element into a drag source; setting it back to
        /// null detaches the handlers.
        /// </summary>
        public static readonly DependencyProperty DragSourceAdvisorProperty =
            DependencyProperty.RegisterAttached(
                            "DragSourceAdvisor",
                            typeof(IDragSourceAdvisor),
                            typeof(DragDropManager),
                            new FrameworkPropertyMetadata(OnDragSourceAdvisorChanged));

        public static void SetDragSourceAdvisor(DependencyObject depObj, IDragSourceAdvisor advisor)
        {
            depObj.SetValue(DragSourceAdvisorProperty, advisor);
        }


        /// <summary>
        /// Attaching a non-null advisor makes the element accept drops and routes its drag events
        /// through the drop target handlers below.
        /// </summary>
        public static readonly DependencyProperty DropTargetAdvisorProperty =
            DependencyProperty.RegisterAttached(
                            "DropTargetAdvisor",
                            typeof(IDropTargetAdvisor),
                            typeof(DragDropManager),
                            new FrameworkPropertyMetadata(OnDropTargetAdvisorChanged));


        public static void SetDropTargetAdvisor(DependencyObject depObj, IDropTargetAdvisor advisor)
        {
            depObj.SetValue(DropTargetAdvisorProperty, advisor);
        }

        public static IDragSourceAdvisor GetDragSourceAdvisor(DependencyObject depObj)
        {
            return depObj.GetValue(DragSourceAdvisorProperty) as IDragSourceAdvisor;
        }

        public static IDropTargetAdvisor GetDropTargetAdvisor(DependencyObject depObj)
        {
            return depObj.GetValue(DropTargetAdvisorProperty) as IDropTargetAdvisor;
        }

        /// <summary>
        /// Only the transitions null to advisor and advisor to null do anything; replacing one
        /// advisor with another leaves the handlers as they are and does not set SourceUI on the
        /// new one. The property must sit on a UIElement, since handlers are added to the cast
        /// result.
        /// </summary>
        private static void OnDragSourceAdvisorChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            UIElement uiElt = depObj as UIElement;

            if ((args.NewValue != null) &&
                (args.OldValue == null))
            {
                // Hook up to the events we are interest in.
                uiElt.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(DragSource_PreviewMouseLeftButtonDown);
                uiElt.PreviewMouseUp += new MouseButtonEventHandler(DragSource_PreviewMouseUp);
                uiElt.MouseLeave += new MouseEventHandler(DragSource_MouseLeave);

                // The advisor learns which element it serves here, before any mouse event can
                // reach it.
                IDragSourceAdvisor advisor = args.NewValue as IDragSourceAdvisor;
                advisor.SourceUI = uiElt;
            }
            else if ((args.NewValue == null) &&
                     (args.OldValue != null))
            {
                // PreviewMouseMove is removed too because a press may have left it subscribed; a
                // new delegate for the same static method matches the earlier subscription, so
                // removal works.
                uiElt.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(DragSource_PreviewMouseLeftButtonDown);
                uiElt.PreviewMouseMove -= new MouseEventHandler(DragSource_PreviewMouseMove);
                uiElt.PreviewMouseUp -= new MouseButtonEventHandler(DragSource_PreviewMouseUp);
                uiElt.MouseLeave -= new MouseEventHandler(DragSource_MouseLeave);
            }
        }

        /// <summary>
        /// Same transition rules as the drag-source callback: only null to advisor subscribes and
        /// sets TargetUI, and only advisor to null unsubscribes and turns AllowDrop off.
        /// </summary>
        private static void OnDropTargetAdvisorChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            UIElement uiElt = depObj as UIElement;
            if ((args.NewValue != null) &&
                (args.OldValue == null))
            {
                // Hook up to the events we are interest in.
                uiElt.PreviewDragEnter += new DragEventHandler(DropTarget_PreviewDragEnter);
                uiElt.PreviewDragOver += new DragEventHandler(DropTarget_PreviewDragOver);
                uiElt.PreviewDragLeave += new DragEventHandler(DropTarget_PreviewDragLeave);
                uiElt.PreviewDrop += new DragEventHandler(DropTarget_PreviewDrop);
                // NOTE: Without AllowDrop true, the dragover event will not fire.
                uiElt.AllowDrop = true;

                IDropTargetAdvisor advisor = args.NewValue as IDropTargetAdvisor;
                advisor.TargetUI = uiElt;
            }
            else if ((args.NewValue == null) &&
                    (args.OldValue != null))
            {
                uiElt.PreviewDragEnter -= new DragEventHandler(DropTarget_PreviewDragEnter);
                uiElt.PreviewDragOver -= new DragEventHandler(DropTarget_PreviewDragOver);
                uiElt.PreviewDragLeave -= new DragEventHandler(DropTarget_PreviewDragLeave);
                uiElt.PreviewDrop -= new DragEventHandler(DropTarget_PreviewDrop);
                uiElt.AllowDrop = false;
            }
        }

        #region Drop Target event handlers

        /// <summary>
        /// The final effect is settled and the preview removed before the advisor handles the drop,
        /// and Handled marks the drop as dealt with for later routed handlers.
        /// </summary>
        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            IDropTargetAdvisor dropTargetAdvisor = GetDropTargetAdvisor(sender as DependencyObject);
            if (dropTargetAdvisor == null)
                return;

            UpdateEffects(dropTargetAdvisor, e);
            RemovePreviewAdorner(dropTargetAdvisor);
            dropTargetAdvisor.OnDropCompleted(e);
            e.Handled = true;
        }

        /// <summary>
        /// Leaving the target removes the preview, so a later drag-over creates a fresh one.
        /// </summary>
        private static void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            IDropTargetAdvisor dropTargetAdvisor = GetDropTargetAdvisor(sender as DependencyObject);
            if (dropTargetAdvisor == null)
                return;

            UpdateEffects(dropTargetAdvisor, e);
            RemovePreviewAdorner(dropTargetAdvisor);
            e.Handled = true;
        }

        /// <summary>
        /// Runs repeatedly while the pointer moves over the target; the preview is created only on
        /// the first call after a removal and is only moved afterwards.
        /// </summary>
        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            IDropTargetAdvisor dropTargetAdvisor = GetDropTargetAdvisor(sender as DependencyObject);
            if (dropTargetAdvisor == null)
                return;

            UpdateEffects(dropTargetAdvisor, e);

            // Hook up to the new Drag adorner here.
            CreatePreviewAdorner(dropTargetAdvisor, sender as UIElement, e.Data);
            // Position is taken relative to the target element that the adorner decorates.
            _adornerPosition = e.GetPosition(sender as UIElement);
            PositionAdorner();

            e.Handled = true;
        }

        /// <summary>
        /// Runs as the pointer enters, before the drag-overs, so the offset chosen here is the one
        /// used for every preview position on this target.
        /// </summary>
        private static void DropTarget_PreviewDragEnter(object sender, DragEventArgs e)
        {
            IDropTargetAdvisor dropTargetAdvisor = GetDropTargetAdvisor(sender as DependencyObject);

            UpdateEffects(dropTargetAdvisor, e);
            // Resetting first means that when the target does not apply the offset, or the data
            // carries no offset (the nullable cast then has no value), the preview's corner sits
            // right at the pointer.
            _offsetPoint = new Point();
            if (dropTargetAdvisor.ApplyMouseOffset &&
                 ((Point?)e.Data.GetData(DragOffsetFormat)).HasValue)
            {
                _offsetPoint = (Point)e.Data.GetData(DragOffsetFormat);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Sets Effects to None for data the advisor rejects or when neither Move nor Copy is
        /// allowed; when both are allowed, Ctrl gives Copy and otherwise Move. If just one of the
        /// two is allowed, Effects is left as it arrived. Example: allowed Move|Copy with Ctrl down
        /// gives Copy.
        /// </summary>
        private static void UpdateEffects(IDropTargetAdvisor dropTargetAdvisor, DragEventArgs e)
        {
            if (!dropTargetAdvisor.IsValidDataObject(e))
            {
                e.Effects = DragDropEffects.None;
            }
            else
            {
                // Neither move nor copy is allowed.
                if (((e.AllowedEffects & DragDropEffects.Move) == 0) &&
                    ((e.AllowedEffects & DragDropEffects.Copy) == 0))
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }
                // If both move and copy are allowed.  Use the key states to figure out which to use.
                else if (((e.AllowedEffects & DragDropEffects.Move) != 0) &&
                         ((e.AllowedEffects & DragDropEffects.Copy) != 0))
                {
                    // pressing the control key force a copy
                    if ((e.KeyStates & DragDropKeyStates.ControlKey) != 0)
                    {
                        e.Effects = DragDropEffects.Copy;
                    }
                    else
                    // otherwise do a move
                    {
                        e.Effects = DragDropEffects.Move;
                    }
                }
            }
        }

        #endregion

        #region Drag Source event handlers

        /// <summary>
        /// Arms a possible drag rather than starting it; nothing leaves the element until the
        /// pointer moves far enough.
        /// </summary>
        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement uiElt = (UIElement)sender;

            IDragSourceAdvisor dragSourceAdvisor = GetDragSourceAdvisor(uiElt);
            if (dragSourceAdvisor == null)
                return;

            // e.Source is the element actually clicked, which may be a child of the element
            // carrying the advisor.
            if (!dragSourceAdvisor.IsDraggable(e.Source as UIElement, e))
                return;

            // Measured in the top container's coordinates, the same ones PreviewMouseMove uses, so
            // the distance check compares like with like.
            _dragStartPoint = e.GetPosition(dragSourceAdvisor.GetTopContainer());
            _offsetPoint = dragSourceAdvisor.GetOffset(uiElt, e);

            // Set flag that indicates we're capturing mouse movements.
            dragSourceAdvisor.IsMouseDown = true;

            // Removing before adding keeps exactly one move subscription even if two presses
            // arrive without a release between them.
            uiElt.PreviewMouseMove -= new MouseEventHandler(DragSource_PreviewMouseMove);
            uiElt.PreviewMouseMove += new MouseEventHandler(DragSource_PreviewMouseMove);
        }

        /// <summary>
        /// Subscribed only from a press until a release, a leave or the start of a drag.
        /// </summary>
        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            IDragSourceAdvisor dragSourceAdvisor = GetDragSourceAdvisor(sender as DependencyObject);
            if (dragSourceAdvisor == null)
                return;

            // If mouse is down and in a drag gesture
            if (dragSourceAdvisor.IsMouseDown &&
                IsDragGesture(e.GetPosition(dragSourceAdvisor.GetTopContainer())))
            {
                DragStarted(dragSourceAdvisor, sender as UIElement);
            }
        }

        /// <summary>
        /// A release without enough movement ends the gesture and drops the move subscription, so a
        /// plain click never starts a drag.
        /// </summary>
        private static void DragSource_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            UIElement uiElt = (UIElement)sender;

            IDragSourceAdvisor dragSourceAdvisor = GetDragSourceAdvisor(uiElt);
            if (dragSourceAdvisor == null)
                return;

            dragSourceAdvisor.IsMouseDown = false;
            uiElt.PreviewMouseMove -= new MouseEventHandler(DragSource_PreviewMouseMove);
        }

        /// <summary>
        /// Leaving the element also cancels a pending gesture; a new press inside the element is
        /// needed to start a drag.
        /// </summary>
        private static void DragSource_MouseLeave(object sender, MouseEventArgs e)
        {
            UIElement uiElt = (UIElement)sender;

            IDragSourceAdvisor dragSourceAdvisor = GetDragSourceAdvisor(uiElt);
            if (dragSourceAdvisor == null)
                return;

            dragSourceAdvisor.IsMouseDown = false;
            uiElt.PreviewMouseMove -= new MouseEventHandler(DragSource_PreviewMouseMove);
        }

        /// <summary>
        /// Called when when a drag has been started
        /// </summary>
        /// <param name="dragSourceAdvisor">Drag source advisor</param>
        /// <param name="uiElt">The element the drag starts from</param>
        private static void DragStarted(IDragSourceAdvisor dragSourceAdvisor, UIElement uiElt)
        {
            // Unhooking and clearing the flag first keeps further mouse moves from starting a
            // second drag once this one begins.
            uiElt.PreviewMouseMove -= new MouseEventHandler(DragSource_PreviewMouseMove);
            dragSourceAdvisor.IsMouseDown = false;

            DataObject data = dragSourceAdvisor.GetDataObject(uiElt);
            // The grab offset rides with the data so a target can read it in PreviewDragEnter.
            data.SetData(DragOffsetFormat, _offsetPoint);

            DragDropEffects supportedEffects = dragSourceAdvisor.SupportedEffects;

            // DoDragDrop blocks until the drop completes or is cancelled and returns the effect
            // the target chose, or None.
            DragDropEffects resultEffect = DragDrop.DoDragDrop(uiElt, data, supportedEffects);

            dragSourceAdvisor.FinishDrag(uiElt, resultEffect);

            IDropTargetAdvisor dropTargetAdvisor = GetDropTargetAdvisor(uiElt);
            if (dropTargetAdvisor != null)
                // Clean up adorner if a drop did not happen.
                RemovePreviewAdorner(dropTargetAdvisor);
        }

        /// <summary>
        /// Determines if this a drag gesture.
        /// </summary>
        /// <param name="point">Point that we're checking.</param>
        /// <returns>true if it's a drag gesture.</returns>
        private static bool IsDragGesture(Point point)
        {
            // The comparisons are strict, so with a threshold of 4, a move of 5 on X alone counts
            // as a drag while 4 on both axes does not.
            bool hGesture = Math.Abs(point.X - _dragStartPoint.X)
              > SystemParameters.MinimumHorizontalDragDistance;

            bool vGesture = Math.Abs(point.Y - _dragStartPoint.Y)
              > SystemParameters.MinimumVerticalDragDistance;

            // Movement past the threshold on either axis is enough.
            return (hGesture | vGesture);
        }

        #endregion

        /// <summary>
        /// Does nothing when a preview already exists, so repeated drag-over calls reuse it. The
        /// visual comes from the target advisor and is added to the top container's adorner layer
        /// over the adorned element.
        /// </summary>
        private static void CreatePreviewAdorner(IDropTargetAdvisor dropTargetAdvisor, UIElement adornedElt, IDataObject data)
        {
            // Display drag preview and see if drop is valid at this point.
            if (_overlayElt == null)
            {
                var adornerLayer = AdornerLayer.GetAdornerLayer(dropTargetAdvisor.GetTopContainer());
                var target = dropTargetAdvisor.GetVisualFeedback(data) as UIElement;

                _overlayElt = new DropPreviewAdorner(target, adornedElt);
                PositionAdorner();
                adornerLayer.Add(_overlayElt);
            }
        }

        /// <summary>
        /// Example: pointer at (120, 80) with offset (20, 10) puts the preview at Left 100, Top 70,
        /// keeping the grabbed point of the item under the pointer; with a zero offset the
        /// preview's corner sits at the pointer.
        /// </summary>
        private static void PositionAdorner()
        {
            // Update position of overlay to match new drag position.
            _overlayElt.Left = _adornerPosition.X - _offsetPoint.X;
            _overlayElt.Top = _adornerPosition.Y - _offsetPoint.Y;
        }

        /// <summary>
        /// Does nothing when no preview exists, so drop, leave and the source's cleanup after
        /// DoDragDrop may all call it.
        /// </summary>
        private static void RemovePreviewAdorner(IDropTargetAdvisor dropTargetAdvisor)
        {
            if (_overlayElt != null)
            {
                var adornerLayer = AdornerLayer.GetAdornerLayer(dropTargetAdvisor.GetTopContainer());
                adornerLayer.Remove(_overlayElt);
                // Clearing the field lets the next drag-over create a new preview.
                _overlayElt = null;
            }
        }
    }
}
