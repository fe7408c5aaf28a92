/*
 * Holds the content state of a view model and an error message for display. Setting
 * ContentViewState raises change notifications for the state and for every flag derived from it,
 * then calls App.InvalidateRequerySuggestedAsync. Derived classes set both values; bindings only
 * read them.
 */
using System;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.ViewModels
{
    public abstract class ContentViewModel : DispatcherViewModel
    {
        private ContentViewState contentViewState;

        private string errorMessage = "";

        /// <summary>
        /// These names are raised together on each state change because every Is* flag is computed
        /// from the one state field and has no setter of its own; a new derived flag must be added
        /// here, or bindings to it will not refresh.
        /// </summary>
        private static string[] affectedPropertiesOfContentViewState = new string[] { "ContentViewState", "IsInitiation", "IsNormal", "IsInProgress", "IsError", "IsEmpty" };

        protected ContentViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        public ContentViewState ContentViewState
        {
            get
            {
                return this.contentViewState;
            }
            protected set
            {
                // The App call runs only when SetProperty returns true, so assigning the state it
                // already has skips it.
                if (SetProperty<ContentViewState>(ref this.contentViewState, value, affectedPropertiesOfContentViewState))
                {
                    App.InvalidateRequerySuggestedAsync();
                }
            }
        }
        /// <summary>
        /// Each Is* property compares the single state field with one ContentViewState value, so at
        /// most one of them is true at a time.
        /// </summary>
        public bool IsInitiation
        {
            get
            {
                return this.contentViewState == ContentViewState.Initiation;
            }
        }
        public bool IsNormal
        {
            get
            {
                return this.contentViewState == ContentViewState.Normal;
            }
        }
        public bool IsInProgress
        {
            get
            {
                return this.contentViewState == ContentViewState.Progress;
            }
        }
        public bool IsError
        {
            get
            {
                return this.contentViewState == ContentViewState.Error;
            }
        }
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            protected set
            {
                // ErrorMessage is kept apart from the state; moving into or out of Error leaves
                // the message as it was.
                this.SetProperty<string>(ref this.errorMessage, value, "ErrorMessage");
            }
        }
        public bool IsEmpty
        {
            get
            {
                return this.contentViewState == ContentViewState.Empty;
            }
        }
    }
}
