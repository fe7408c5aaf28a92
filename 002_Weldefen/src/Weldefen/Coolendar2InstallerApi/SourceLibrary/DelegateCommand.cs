using System;
using System.Windows.Input;

namespace Weldefen.Coolendar2InstallerApi.SourceLibrary
{
    /// <summary>
    /// A command that calls a delegate; CanExecute is re-queried whenever WPF's CommandManager
    /// suggests it (the wizards force that twice a second).
    /// </summary>
    public class DelegateCommand : ICommand
    {
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            this.execute = execute;
            this.canExecute = canExecute;
        }

        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute();
        }

        public void Execute(object parameter)
        {
            this.execute();
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
