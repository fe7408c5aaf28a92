using System.Windows;
using System.Windows.Input;

namespace FluidKit.Helpers.DragDrop
{
    /// <summary>
    /// This interface provides methods that FrameworkElements to be used as DragSource
    /// should implement
    /// </summary>
    public interface IDragSourceAdvisor
    {
        /// <summary>
        /// Source UIElement of the drag drop operation. If a helper object is used this should
        /// be set by host object.
        /// </summary>
        UIElement SourceUI { set; get; }

        /// <summary>
        /// Supported effects
        /// </summary>
        DragDropEffects SupportedEffects { get; }

        /// <summary>
        /// Called to get Data to transfer
        /// </summary>
        /// <param name="draggedElt">DragSource Item from which transferable data
        /// will be extracted</param>
        /// <returns>Data to transfer</returns>
        DataObject GetDataObject(UIElement draggedElt);

        /// <summary>
        /// Called on successfull completion of drag drop operation
        /// </summary>
        /// <param name="draggedElt">DragSource Item</param>
        /// <param name="finalEffects">Effects </param>
        void FinishDrag(UIElement draggedElt, DragDropEffects finalEffects);

        /// <summary>
        /// Called to check if drag should begin
        /// </summary>
        /// <param name="e">MouseButtonEventArgs</param>
        /// <returns>True if drag should begin else false</returns>
        bool IsDraggable(UIElement dragElt, MouseButtonEventArgs e);

        /// <summary>
        /// Is left mouse button pressed. If a helper object is used
        /// this should be maintained by the host object (calls to IDragSourceAdvisor
        /// methods should not be made to the helper in this case) and this property is
        /// not used
        /// </summary>
        bool IsMouseDown { get; set; }

        /// <summary>
        /// Receives the same element and mouse event as IsDraggable and returns a WPF Point in
        /// device-independent units.
        /// </summary>
        Point GetOffset(UIElement dragElt, MouseButtonEventArgs e);

        /// <summary>
        /// Same signature as IDropTargetAdvisor.GetTopContainer, so one class implementing both
        /// interfaces can satisfy both with a single method.
        /// </summary>
        UIElement GetTopContainer();
    }
}
