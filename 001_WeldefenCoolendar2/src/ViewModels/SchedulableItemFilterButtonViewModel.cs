/*
 * Drives the loading state of a schedulable-item filter button. It creates its inner
 * SchedulableItemFilterViewModel lazily and forwards loads to it. The outcome of each load is
 * mirrored onto ContentViewState and ErrorMessage, and then reported to the caller's callback.
 */
using System;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.Client;

namespace Weldefen.Coolendar2.ViewModels
{
    public class SchedulableItemFilterButtonViewModel : ContentViewModel
    {
        public SchedulableItemFilterButtonViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        private SchedulableItemFilterViewModel schedulableItemFilterViewModel;

        /// <summary>
        /// Created on first access with this view model's Dispatcher, so every later call works on
        /// the same instance.
        /// </summary>
        public SchedulableItemFilterViewModel SchedulableItemFilterViewModel
        {
            get
            {
                if (schedulableItemFilterViewModel == null)
                {
                    schedulableItemFilterViewModel = new SchedulableItemFilterViewModel(Dispatcher);
                }
                return schedulableItemFilterViewModel;
            }
        }

        /// <summary>
        /// Loading is allowed only when the inner filter allows it and no load of this button is
        /// already in progress.
        /// </summary>
        public bool CanLoadAsync(bool forceRefresh = false)
        {
            return SchedulableItemFilterViewModel.CanLoadAsync(forceRefresh) && !IsInProgress;
        }

        public void LoadAsync(Action<AsyncEndedEventArgs> callback = null, bool forceRefresh = false)
        {
            // A refused load still reports back, with a failed result that carries
            // LoadAsyncNotAvailableException.Empty instead of an error from a real load.
            if (!CanLoadAsync(forceRefresh))
            {
                if (callback != null)
                {
                    callback(new AsyncEndedEventArgs(LoadAsyncNotAvailableException.Empty));
                }
                return;
            }

            ContentViewState = ContentViewState.Progress;

            // The inner completion is handed to BeginInvoke before any state changes, so
            // ContentViewState and ErrorMessage are set through the dispatcher.
            SchedulableItemFilterViewModel.LoadAsync((e) =>
            {
                BeginInvoke(() =>
                {
                    // On failure the view switches to Error and shows the error's message, and the
                    // caller receives the same result object.
                    if (!e.IsSuccess)
                    {
                        ContentViewState = ContentViewState.Error;
                        ErrorMessage = e.Error.Message;
                        if (callback != null)
                        {
                            callback(e);
                        }
                        return;
                    }

                    ContentViewState = ContentViewState.Normal;
                    if (callback != null)
                    {
                        callback(e);
                    }
                });
            }, forceRefresh);
        }
    }
}
