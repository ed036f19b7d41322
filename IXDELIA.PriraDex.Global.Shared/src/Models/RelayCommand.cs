/*
 * Wraps a delegate as a WPF ICommand: Execute hands its parameter to the stored action, and
 * CanExecute returns true for every parameter.
 */
using System;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// A command that runs the given action; it can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public RelayCommand(Action execute)
            : this(parameter => execute())
        {
        }

        public RelayCommand(Action<object> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        /// <summary>
        /// Handlers are attached to CommandManager.RequerySuggested instead of being stored here,
        /// so bound controls re-ask CanExecute when WPF requeries.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
