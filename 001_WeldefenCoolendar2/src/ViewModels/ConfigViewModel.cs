using System;
using System.Windows;
using System.Windows.Threading;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2Api.Client;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// What the five pages of ConfigWindow share: loading their values once, the dirty flag that
    /// user edits raise, and saving that ends in a callback so the window can save the pages one
    /// after another.
    /// </summary>
    public abstract class ConfigViewModel : ContentViewModel, IConfigViewModel, ILoadInitializableViewModel
    {
        private bool isSaving;
        private bool isDirty;
        private bool isApplying;

        protected ConfigViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        public bool IsSaving
        {
            get { return this.isSaving; }
            private set { this.SetProperty(ref this.isSaving, value, "IsSaving"); }
        }

        public bool IsDirty
        {
            get { return this.isDirty; }
            private set { this.SetProperty(ref this.isDirty, value, "IsDirty"); }
        }

        /// <summary>
        /// The message shown above the cause when the page's save fails.
        /// </summary>
        protected abstract string FailedToSaveMessage { get; }

        /// <summary>
        /// Sets a value the user edits; a change marks the page dirty unless loaded values are being
        /// applied.
        /// </summary>
        protected bool SetEditedProperty<T>(ref T target, T value, params string[] changedPropertyNames)
        {
            if (!this.SetProperty(ref target, value, changedPropertyNames))
                return false;
            this.MarkDirty();
            return true;
        }

        protected void MarkDirty()
        {
            if (!this.isApplying)
                this.IsDirty = true;
        }

        #region Loading

        public bool CanLoadAsync()
        {
            return this.CanLoadAsync(false);
        }

        public bool CanLoadAsync(bool forceRefresh)
        {
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected && !this.IsInProgress && !this.IsSaving;
        }

        /// <summary>
        /// Loads the page the first time it is shown (or after a failed load); a page already
        /// loaded keeps its edits while the window switches pages.
        /// </summary>
        public void InitializeLoadAsync()
        {
            if (this.IsInitiation || this.IsError)
                this.LoadAsync();
        }

        public void LoadAsync(bool forceRefresh = false)
        {
            if (!this.CanLoadAsync(forceRefresh))
                return;
            if (this.IsDirty && UIHelper.AskYesNo(Resources.S_AskIgnoreModifiedDataNContinue, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;

            this.ContentViewState = ContentViewState.Progress;
            this.LoadCoreAsync(forceRefresh);
        }

        /// <summary>
        /// Reads the page's values and ends with EndLoad.
        /// </summary>
        protected abstract void LoadCoreAsync(bool forceRefresh);

        /// <summary>
        /// On the dispatcher: applies the loaded values (apply runs only without error) without
        /// marking the page dirty; the load's error, or apply's, is shown instead.
        /// </summary>
        protected void EndLoad(Exception error, Action apply)
        {
            this.BeginInvoke(() =>
            {
                if (error == null)
                {
                    this.isApplying = true;
                    try
                    {
                        apply();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        this.isApplying = false;
                    }
                }

                if (error != null)
                {
                    this.ErrorMessage = error.Message;
                    this.ContentViewState = ContentViewState.Error;
                    return;
                }
                this.ErrorMessage = "";
                this.IsDirty = false;
                this.ContentViewState = ContentViewState.Normal;
            });
        }

        #endregion

        #region Saving

        public bool CanSave()
        {
            return this.IsDirty && this.IsNormal && App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected;
        }

        /// <summary>
        /// A page without edits succeeds at once; otherwise the callback follows the save, on the
        /// dispatcher. A failed save shows its cause and keeps the edits.
        /// </summary>
        public void SaveAsync(Action<AsyncEndedEventArgs> callback = null)
        {
            if (!this.IsDirty)
            {
                if (callback != null)
                    callback(AsyncEndedEventArgs.Success);
                return;
            }
            if (!this.CanSave())
            {
                if (callback != null)
                    callback(new AsyncEndedEventArgs(LoadAsyncNotAvailableException.Empty));
                return;
            }

            this.IsSaving = true;
            this.ContentViewState = ContentViewState.Progress;
            this.SaveCoreAsync(e => this.BeginInvoke(() =>
            {
                this.ContentViewState = ContentViewState.Normal;
                this.IsSaving = false;
                if (e.IsSuccess)
                    this.IsDirty = false;
                else
                    UIHelper.ShowError(this.FailedToSaveMessage + Environment.NewLine + e.Error.Message);

                if (callback != null)
                    callback(e);
            }));
        }

        /// <summary>
        /// Writes the page's values and reports the outcome to done (on any thread).
        /// </summary>
        protected abstract void SaveCoreAsync(Action<AsyncEndedEventArgs> done);

        #endregion
    }
}
