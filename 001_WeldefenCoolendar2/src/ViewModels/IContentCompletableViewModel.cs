/*
 * Contract raising a ContentCompleted event with plain EventHandler arguments, for implementers.
 */
using System;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.ViewModels {
    public interface IContentCompletableViewModel {

        event EventHandler ContentCompleted;

    }

}
