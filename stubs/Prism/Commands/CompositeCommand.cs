// Stand-in for Prism 7 (not the real library): Prism.Commands.CompositeCommand.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Runs every registered command on Execute. It can execute when it holds commands and all of
    /// them can execute.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _commands = new List<ICommand>();

        public event EventHandler CanExecuteChanged;

        public virtual void RegisterCommand(ICommand command)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (command == this) throw new ArgumentException("A composite command cannot register itself.");
            lock (_commands)
            {
                if (_commands.Contains(command)) throw new InvalidOperationException("The command is already registered.");
                _commands.Add(command);
            }
            command.CanExecuteChanged += OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
        }

        public virtual void UnregisterCommand(ICommand command)
        {
            bool removed;
            lock (_commands) removed = _commands.Remove(command);
            if (!removed) return;
            command.CanExecuteChanged -= OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
        }

        public virtual bool CanExecute(object parameter)
        {
            ICommand[] commands;
            lock (_commands) commands = _commands.ToArray();
            return commands.Length > 0 && commands.All(c => c.CanExecute(parameter));
        }

        public virtual void Execute(object parameter)
        {
            ICommand[] commands;
            lock (_commands) commands = _commands.ToArray();
            foreach (var command in commands) command.Execute(parameter);
        }

        /// <summary>
        /// This stub raises the event on the calling thread, whereas Prism 7 posts it to the
        /// synchronization context captured at construction when that differs from the current one.
        /// </summary>
        protected virtual void OnCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e) => OnCanExecuteChanged();
    }
}
