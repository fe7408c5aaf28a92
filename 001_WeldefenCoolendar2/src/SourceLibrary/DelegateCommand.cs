/*
 * Wraps delegates as WPF ICommand objects, in a parameterless form and in a form whose parameter
 * is typed as T. WPF calls the explicit ICommand members, which forward to the public typed
 * CanExecute and Execute. In the generic form, TryCast first converts the object parameter.
 * Neither class keeps its own CanExecuteChanged handlers: subscriptions go straight to
 * CommandManager.RequerySuggested, so WPF re-reads CanExecute whenever a requery is suggested.
 */
using System;
using System.Windows.Input;

namespace Weldefen.Coolendar2.SourceLibrary
{
    /// <summary>
    /// Command that calls the given delegates. CanExecuteChanged follows CommandManager's requery,
    /// which WindowManager raises on every window thread (App.InvalidateRequerySuggestedAsync).
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        /// <summary>
        /// A null canExecute leaves the command always executable.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute()
        {
            // Short-circuits, so without a canExecute delegate the command reports true and no
            // user code runs.
            return this.canExecute == null || this.canExecute();
        }

        public void Execute()
        {
            this.execute();
        }

        /// <summary>
        /// The parameterless command ignores whatever parameter the command source supplies.
        /// </summary>
        bool ICommand.CanExecute(object parameter)
        {
            return this.CanExecute();
        }

        void ICommand.Execute(object parameter)
        {
            this.Execute();
        }
    }

    /// <summary>
    /// Command whose delegates take the command parameter as <typeparamref name="T"/>. A parameter
    /// of another type (or null for a value type) cannot execute.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(T parameter)
        {
            return this.canExecute == null || this.canExecute(parameter);
        }

        public void Execute(T parameter)
        {
            this.execute(parameter);
        }

        /// <summary>
        /// Example with T as int: a boxed 5 gives true and 5, while null gives false because
        /// default(int) is 0. With T as string, null gives true and null.
        /// </summary>
        private static bool TryCast(object parameter, out T value)
        {
            if (parameter is T)
            {
                value = (T)parameter;
                return true;
            }
            value = default(T);
            // null passes only for reference and nullable types.
            return parameter == null && default(T) == null;
        }

        bool ICommand.CanExecute(object parameter)
        {
            T value;
            // The && keeps the user's canExecute from ever seeing a parameter that failed to
            // convert.
            return TryCast(parameter, out value) && this.CanExecute(value);
        }

        void ICommand.Execute(object parameter)
        {
            T value;
            // When the cast fails, Execute does nothing, which matches CanExecute reporting false
            // for the same parameter.
            if (TryCast(parameter, out value))
                this.Execute(value);
        }
    }
}
