using System;
using System.Windows;
using Weldefen.Coolendar2.ViewModels;

namespace Weldefen.Coolendar2.Windows
{
    /// <summary>
    /// Calls an action each time the element's view model (an IContentCompletableViewModel)
    /// raises ContentCompleted, following the element's DataContext as it changes.
    /// </summary>
    public class ContentCompletedHandler
    {
        private readonly Action onContentCompleted;
        private IContentCompletableViewModel viewModel;

        public ContentCompletedHandler(FrameworkElement element, Action onContentCompleted)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            if (onContentCompleted == null)
                throw new ArgumentNullException("onContentCompleted");

            this.onContentCompleted = onContentCompleted;
            // Each DataContext change moves the subscription, so a replaced view model no longer
            // triggers the action.
            element.DataContextChanged += (_, e) => this.Attach(e.NewValue as IContentCompletableViewModel);
            // DataContextChanged does not fire for a context already set, so the current one is
            // attached here.
            this.Attach(element.DataContext as IContentCompletableViewModel);
        }

        private void Attach(IContentCompletableViewModel newViewModel)
        {
            // Unhooked before replacing. A context that is not an IContentCompletableViewModel
            // leaves nothing attached.
            if (this.viewModel != null)
                this.viewModel.ContentCompleted -= this.ViewModel_ContentCompleted;
            this.viewModel = newViewModel;
            if (this.viewModel != null)
                this.viewModel.ContentCompleted += this.ViewModel_ContentCompleted;
        }

        private void ViewModel_ContentCompleted(object sender, EventArgs e)
        {
            this.onContentCompleted();
        }
    }
}
