/*
 * Opens a hover popup that lists the attachments of an element identified by attached target type,
 * key and sync state checker. A change to any of these gives the element one Helper and marks its
 * list stale. The Helper watches mouse enter and leave on the element and on the popup. Entering
 * either one cancels a pending hide and schedules a show, and leaving schedules a hide. While a
 * context menu or modal dialog is open, or a drag passes over the popup, leaving does not hide it.
 * Instead, events of the containing window close it unless a modal dialog is open, and closing the
 * popup detaches those window handlers again.
 */
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2.Views;
using Weldefen.Coolendar2Api.Client;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Behaviors
{
    using DataContracts = Weldefen.Coolendar2Api.DataContracts;

    public static class AttachmentPopupService
    {
        /// <summary>
        /// Holds the open and closed state for one element; the popup, its view and view model, and
        /// both delayed actions are built lazily on first use.
        /// </summary>
        private class Helper
        {
            private FrameworkElement target;
            /// <summary>
            /// Looked up once when window handlers are first needed and kept after detaching, so
            /// later attaches reuse it.
            /// </summary>
            private System.Windows.Window windowOfTarget;

            /// <summary>
            /// Created on first access without locking; all access goes through handlers on the
            /// target's dispatcher.
            /// </summary>
            private Lazy<Popup> popup;
            private Lazy<DelayedAction> showPopupDelayedAction;
            private Lazy<DelayedAction> hidePopupDelayedAction;

            /// <summary>
            /// Assigned only inside CreatePopup, so code that uses it must touch popup.Value first.
            /// </summary>
            private AttachmentPopupViewModel attachmentPopupViewModel;

            /// <summary>
            /// Starts true so the first show loads the list.
            /// </summary>
            private bool isInvalidated = true; // For sync with latest IDataObjectFile list.
            private bool isModalDialogOpened; // For ContextMenu, modal RenameDialog and RemoveFileDialog.
            private bool isContextMenuOpened; // For ContextMenu.
            /// <summary>
            /// Set when a drag first enters the popup and cleared on mouse enter or close; it stops
            /// the preview drag handler from repeating its work on every DragOver.
            /// </summary>
            private bool isInDragDrop;

            /// <summary>
            /// Only the target's mouse events are hooked here; the popup's own mouse handlers are
            /// added when the popup is created.
            /// </summary>
            public Helper(FrameworkElement target)
            {
                if (target == null)
                    throw new ArgumentNullException("target");

                this.target = target;

                this.popup = new Lazy<Popup>(CreatePopup, false);
                this.showPopupDelayedAction = new Lazy<DelayedAction>(CreateShowPopupDelayedAction, false);
                this.hidePopupDelayedAction = new Lazy<DelayedAction>(CreateHidePopupDelayedAction, false);

                AttachEffectiveElementMouseEventHandler(this.target);
            }

            /// <summary>
            /// The nearest Window decides; if there is none, the nearest PopupNonTopmost decides;
            /// under neither, the result is true.
            /// </summary>
            private bool GetTargetTopmost()
            {
                if (target == null)
                    return false;

                System.Windows.Window windowOfTarget = target.FindFirstParent(typeof(System.Windows.Window)) as System.Windows.Window;
                if (windowOfTarget != null)
                    return windowOfTarget.Topmost;

                Weldefen.Coolendar2.SourceLibrary.PopupNonTopmost popupNonTopmostOfTarget = target.FindFirstParent(typeof(Weldefen.Coolendar2.SourceLibrary.PopupNonTopmost)) as Weldefen.Coolendar2.SourceLibrary.PopupNonTopmost;
                if (popupNonTopmostOfTarget != null)
                    return popupNonTopmostOfTarget.Topmost;

                // In other cases the target is not under a window or a non-topmost popup, so it is treated as topmost.
                return true;
            }

            /// <summary>
            /// isInDragDrop is not reset here; Popup_Closed clears it separately.
            /// </summary>
            private void InitializeVariableRelatedToOpenedState()
            {
                isContextMenuOpened = false;
                isModalDialogOpened = false;
            }

            /// <summary>
            /// Runs once through the Lazy, the first time the show action opens the popup.
            /// </summary>
            private Popup CreatePopup()
            {
                // For operation, ViewModel and View are necessary.
                this.attachmentPopupViewModel = new AttachmentPopupViewModel(target.Dispatcher);
                this.attachmentPopupViewModel.PopupCloseRequested += AttachmentPopupViewModel_PopupCloseRequested;
                this.attachmentPopupViewModel.ModalDialogOpening += AttachmentPopupViewModel_ModalDialogOpening;
                this.attachmentPopupViewModel.ModalDialogClosed += AttachmentPopupViewModel_ModalDialogClosed;

                AttachmentPopupView attachmentPopupView = new AttachmentPopupView();
                attachmentPopupView.PreviewDragEnter += AttachmentPopupView_PreviewDragEnterOver;
                attachmentPopupView.PreviewDragOver += AttachmentPopupView_PreviewDragEnterOver;
                attachmentPopupView.DragOver += AttachmentPopupView_DragOver;
                attachmentPopupView.DataContext = this.attachmentPopupViewModel;

                // A topmost host gets a plain Popup; otherwise a PopupNonTopmost is used.
                Popup popup = GetTargetTopmost() ? new Popup() : new PopupNonTopmost();
                popup.AllowsTransparency = true;
                popup.PlacementTarget = this.target;
                popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                popup.PopupAnimation = PopupAnimation.Slide;
                popup.VerticalOffset = 4;
                popup.Child = attachmentPopupView;
                popup.Closed += Popup_Closed;
                popup.ContextMenuOpening += Popup_ContextMenuOpening;
                popup.ContextMenuClosing += Popup_ContextMenuClosing;
                // The popup gets the same enter and leave handlers as the target, so moving the
                // pointer from the target onto the popup cancels the pending hide.
                AttachEffectiveElementMouseEventHandler(popup);

                return popup;
            }

            /// <summary>
            /// Checks IsValueCreated so that closing never creates a popup or show action just to
            /// cancel it; cancelling a pending show keeps a scheduled open from reopening the popup
            /// right after.
            /// </summary>
            private void ClosePopup()
            {
                if (this.popup.IsValueCreated && this.popup.Value.IsOpen)
                    this.popup.Value.IsOpen = false;

                if (this.showPopupDelayedAction.IsValueCreated)
                    this.showPopupDelayedAction.Value.Cancel();
            }

            /// <summary>
            /// Removing before adding leaves exactly one subscription even when called repeatedly
            /// on the same element.
            /// </summary>
            private void AttachEffectiveElementMouseEventHandler(UIElement target)
            {
                target.MouseEnter -= EffectiveElement_MouseEnter;
                target.MouseEnter += EffectiveElement_MouseEnter;

                target.MouseLeave -= EffectiveElement_MouseLeave;
                target.MouseLeave += EffectiveElement_MouseLeave;
            }

            /// <summary>
            /// When the target is not under a Window, nothing is attached, and the popup then
            /// closes only through mouse leave or the view model.
            /// </summary>
            private void AttachEventHandlerForWindowToClosePopup()
            {
                if (this.windowOfTarget == null)
                {
                    this.windowOfTarget = target.FindFirstParent(typeof(System.Windows.Window)) as System.Windows.Window;
                    if (this.windowOfTarget == null)
                        return;
                }

                this.windowOfTarget.PreviewMouseDown -= WindowOfTarget_PreviewMouseDown;
                this.windowOfTarget.PreviewMouseDown += WindowOfTarget_PreviewMouseDown;

                this.windowOfTarget.LocationChanged -= WindowOfTarget_LocationChanged;
                this.windowOfTarget.LocationChanged += WindowOfTarget_LocationChanged;

                this.windowOfTarget.SizeChanged -= WindowOfTarget_SizeChanged;
                this.windowOfTarget.SizeChanged += WindowOfTarget_SizeChanged;

                this.windowOfTarget.StateChanged -= WindowOfTarget_StateChanged;
                this.windowOfTarget.StateChanged += WindowOfTarget_StateChanged;

                this.windowOfTarget.IsVisibleChanged -= WindowOfTarget_IsVisibleChanged;
                this.windowOfTarget.IsVisibleChanged += WindowOfTarget_IsVisibleChanged;

                this.windowOfTarget.Deactivated -= WindowOfTarget_Deactivated;
                this.windowOfTarget.Deactivated += WindowOfTarget_Deactivated;
            }

            /// <summary>
            /// windowOfTarget stays cached after detaching.
            /// </summary>
            private void DetachEventHandlerForWindowToClosePopup()
            {
                if (this.windowOfTarget == null)
                    return;

                this.windowOfTarget.PreviewMouseDown -= WindowOfTarget_PreviewMouseDown;
                this.windowOfTarget.LocationChanged -= WindowOfTarget_LocationChanged;
                this.windowOfTarget.SizeChanged -= WindowOfTarget_SizeChanged;
                this.windowOfTarget.StateChanged -= WindowOfTarget_StateChanged;
                this.windowOfTarget.IsVisibleChanged -= WindowOfTarget_IsVisibleChanged;
                this.windowOfTarget.Deactivated -= WindowOfTarget_Deactivated;
            }

            /// <summary>
            /// Built with a delay value of 500 on the target's dispatcher at Normal priority; the
            /// mouse handlers start and cancel it.
            /// </summary>
            private DelayedAction CreateShowPopupDelayedAction()
            {
                return new DelayedAction(() =>
                {
                    // Reading popup.Value here creates the popup and with it
                    // attachmentPopupViewModel, which the lines below need.
                    this.popup.Value.IsOpen = true;

                    // Reloads only when invalidated, so reopening the popup without property
                    // changes keeps the list that was already loaded.
                    if (this.isInvalidated == true)
                    {
                        this.attachmentPopupViewModel.AttachmentListViewModel.TargetSyncStateChecker = AttachmentPopupService.GetTargetSyncStateChecker(target);
                        this.attachmentPopupViewModel.LoadAsync(AttachmentPopupService.GetTargetType(target), AttachmentPopupService.GetTargetKey(target), null, false);
                        this.isInvalidated = false;
                    }
                },
                DispatcherPriority.Normal, target.Dispatcher, 500);
            }

            private DelayedAction CreateHidePopupDelayedAction()
            {
                return new DelayedAction(() =>
                {
                    // A hide before any show does nothing, so the popup is never created just to
                    // be hidden.
                    if (this.popup.IsValueCreated == false)
                        return;

                    this.popup.Value.IsOpen = false;
                },
                DispatcherPriority.Normal, target.Dispatcher, 500);
            }

            private void Popup_ContextMenuOpening(object sender, ContextMenuEventArgs e)
            {
                this.isContextMenuOpened = true;
            }

            private void Popup_ContextMenuClosing(object sender, ContextMenuEventArgs e)
            {
                this.isContextMenuOpened = false;
            }

            private void AttachmentPopupViewModel_PopupCloseRequested(object sender, EventArgs e)
            {
                this.ClosePopup();
            }

            private void AttachmentPopupViewModel_ModalDialogOpening(object sender, EventArgs e)
            {
                this.isModalDialogOpened = true;
            }

            private void AttachmentPopupViewModel_ModalDialogClosed(object sender, EventArgs e)
            {
                this.isModalDialogOpened = false;
            }

            /// <summary>
            /// On the first drag event, this cancels the pending hide and watches the window, so a
            /// click or window change elsewhere closes the popup while the pointer is outside it.
            /// </summary>
            private void AttachmentPopupView_PreviewDragEnterOver(object sender, DragEventArgs e)
            {
                if (this.isInDragDrop == true)
                    return;

                this.hidePopupDelayedAction.Value.Cancel();
                AttachEventHandlerForWindowToClosePopup();
                this.isInDragDrop = true;
            }

            /// <summary>
            /// The popup view accepts no drops: the effect is set to None and the event is marked
            /// handled.
            /// </summary>
            private void AttachmentPopupView_DragOver(object sender, DragEventArgs e)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }

            /// <summary>
            /// Runs however the popup closed, whether from the hide action, ClosePopup or the popup
            /// itself, and resets all of the open-state flags.
            /// </summary>
            private void Popup_Closed(object sender, EventArgs e)
            {
                DetachEventHandlerForWindowToClosePopup();
                InitializeVariableRelatedToOpenedState();

                this.isInDragDrop = false;
            }

            /// <summary>
            /// The pointer is back on the target or popup, so watching the window is no longer
            /// needed and the show action is started again.
            /// </summary>
            private void EffectiveElement_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
            {
                DetachEventHandlerForWindowToClosePopup();

                hidePopupDelayedAction.Value.Cancel();
                showPopupDelayedAction.Value.OverrideNRun();

                this.isInDragDrop = false;
            }

            /// <summary>
            /// With a context menu or modal dialog open, the popup stays open and is left to the
            /// window events to close.
            /// </summary>
            private void EffectiveElement_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
            {
                showPopupDelayedAction.Value.Cancel();

                if (this.isContextMenuOpened == true || this.isModalDialogOpened == true)
                {
                    AttachEventHandlerForWindowToClosePopup();
                    return;
                }

                hidePopupDelayedAction.Value.OverrideNRun();
            }

            /// <summary>
            /// While a modal dialog is open, no window event closes the popup, so the dialog's host
            /// stays in place.
            /// </summary>
            private void ClosePopupForWindowOfTargetEvent()
            {
                if (this.isModalDialogOpened == true)
                    return;

                ClosePopup();
            }

            private void WindowOfTarget_PreviewMouseDown(object sender, MouseButtonEventArgs e)
            {
                ClosePopupForWindowOfTargetEvent();
            }

            private void WindowOfTarget_LocationChanged(object sender, EventArgs e)
            {
                ClosePopupForWindowOfTargetEvent();
            }

            private void WindowOfTarget_SizeChanged(object sender, SizeChangedEventArgs e)
            {
                ClosePopupForWindowOfTargetEvent();
            }

            private void WindowOfTarget_StateChanged(object sender, EventArgs e)
            {
                ClosePopupForWindowOfTargetEvent();
            }

            private void WindowOfTarget_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
                ClosePopupForWindowOfTargetEvent();
            }

            private void WindowOfTarget_Deactivated(object sender, EventArgs e)
            {
                ClosePopupForWindowOfTargetEvent();
            }

            /// <summary>
            /// Marks the list stale; if the popup is open, the show action is rerun so that it
            /// reloads now, otherwise the reload waits for the next show.
            /// </summary>
            public void Invalidate()
            {
                this.isInvalidated = true;

                if (this.popup.IsValueCreated && this.popup.Value.IsOpen)
                    this.showPopupDelayedAction.Value.OverrideNRun();
            }
        }

        private static Helper GetHelper(FrameworkElement target) { return (Helper)target.GetValue(HelperProperty); }
        private static void SetHelper(FrameworkElement target, Helper value) { target.SetValue(HelperProperty, value); }

        private static readonly DependencyProperty HelperProperty = DependencyProperty.RegisterAttached("Helper", typeof(Helper), typeof(AttachmentPopupService));


        public static DataContracts.FileLinkTargetType GetTargetType(FrameworkElement target) { return (DataContracts.FileLinkTargetType)target.GetValue(TargetTypeProperty); }
        public static void SetTargetType(FrameworkElement target, DataContracts.FileLinkTargetType value) { target.SetValue(TargetTypeProperty, value); }

        /// <summary>
        /// Defaults are Unknown, null and null; all three properties share the invalidation
        /// callback.
        /// </summary>
        public static readonly DependencyProperty TargetTypeProperty = DependencyProperty.RegisterAttached("TargetType", typeof(DataContracts.FileLinkTargetType), typeof(AttachmentPopupService), new FrameworkPropertyMetadata(DataContracts.FileLinkTargetType.Unknown, InvalidationRelatedProperty_Changed));

        public static int? GetTargetKey(FrameworkElement target) { return (int?)target.GetValue(TargetKeyProperty); }
        public static void SetTargetKey(FrameworkElement target, int? value) { target.SetValue(TargetKeyProperty, value); }

        public static readonly DependencyProperty TargetKeyProperty = DependencyProperty.RegisterAttached("TargetKey", typeof(int?), typeof(AttachmentPopupService), new FrameworkPropertyMetadata(null, InvalidationRelatedProperty_Changed));

        public static Weldefen.Coolendar2.ViewModels.ISyncStateChecker GetTargetSyncStateChecker(FrameworkElement target) { return (Weldefen.Coolendar2.ViewModels.ISyncStateChecker)target.GetValue(TargetSyncStateCheckerProperty); }
        public static void SetTargetSyncStateChecker(FrameworkElement target, Weldefen.Coolendar2.ViewModels.ISyncStateChecker value) { target.SetValue(TargetSyncStateCheckerProperty, value); }

        public static readonly DependencyProperty TargetSyncStateCheckerProperty = DependencyProperty.RegisterAttached("TargetSyncStateChecker", typeof(Weldefen.Coolendar2.ViewModels.ISyncStateChecker), typeof(AttachmentPopupService), new FrameworkPropertyMetadata(null, InvalidationRelatedProperty_Changed));

        /// <summary>
        /// Because the Helper's constructor hooks the mouse events, an element gets the hover popup
        /// only after one of these properties changes from its default.
        /// </summary>
        private static void InvalidationRelatedProperty_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement target = (FrameworkElement)o;

            Helper helper = GetHelper(target);
            if (helper == null)
            {
                helper = new Helper(target);
                SetHelper(target, helper);
            }

            helper.Invalidate();
        }
    }
}
