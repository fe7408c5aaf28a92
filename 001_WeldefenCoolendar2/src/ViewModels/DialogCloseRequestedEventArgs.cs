using System;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Asks the dialog showing the view model to close with the given result.
    /// </summary>
    public class DialogCloseRequestedEventArgs : EventArgs
    {
        public DialogCloseRequestedEventArgs(bool? dialogResult)
        {
            this.DialogResult = dialogResult;
        }

        public bool? DialogResult { get; private set; }
    }
}
