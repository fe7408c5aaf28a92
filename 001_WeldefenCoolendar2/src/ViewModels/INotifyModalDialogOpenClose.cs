/*
 * Contract raising ModalDialogOpening and ModalDialogClosed, both plain EventHandler events.
 */
using System;

namespace Weldefen.Coolendar2.ViewModels {
    public interface INotifyModalDialogOpenClose {

        event EventHandler ModalDialogOpening;

        event EventHandler ModalDialogClosed;
    }
}
