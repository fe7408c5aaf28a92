using System.Windows;
namespace FluidKit.Helpers.DragDrop
{
    /// <summary>
    /// This interface provides methods that FrameworkElements to be used as DropTarget, 
    /// should implement.
    /// </summary>
    public interface IDropTargetAdvisor
    {
        /// <summary>
        /// Target UIElement of the drag drop operation. 
        /// </summary>
        UIElement TargetUI { get; set; }

        /// <summary>
        /// Apply any custom offset
        /// </summary>
        bool ApplyMouseOffset { get; }

        /// <summary>
        /// Called to see if this is a valid drop data.
        /// </summary>
        /// <param name="e">DragEventArgs</param>
        /// <returns>true if this is valid drop data</returns>
        bool IsValidDataObject(DragEventArgs e);

        /// <summary>
        /// Called at the end of the drag drop operation. 
        /// </summary>
        /// <param name="e">DragEventArgs</param>
        void OnDropCompleted(DragEventArgs e);

        /// <summary>
        /// Returns the UIElements that act as visual feedback during drag
        /// </summary>
        /// <param name="obj">Transfer data obj</param>
        /// <returns>Drop UIElement to be used as visual feedback</returns>
        UIElement GetVisualFeedback(IDataObject obj);

        /// <summary>
        /// Same signature as IDragSourceAdvisor.GetTopContainer, so a class implementing both
        /// advisors can share one method.
        /// </summary>
        UIElement GetTopContainer();
    }
}
