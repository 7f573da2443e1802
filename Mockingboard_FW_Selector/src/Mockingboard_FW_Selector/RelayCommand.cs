/*
 * Synchronous counterpart of AsyncRelayCommand: Execute calls the stored action directly and
 * returns when it does. A null action is rejected at construction, and a missing predicate means
 * the command is always executable.
 */
using System;
using System.Windows.Input;

namespace Mockingboard_FW_Selector
{
    /// <summary>
    /// The command used to support software command (Cannot be in Page.Resources in xaml code)
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Runs on the caller's thread; any exception goes straight back to the caller.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        /// Forwarded to CommandManager.RequerySuggested, so WPF re-queries availability on its own
        /// input events.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }
}
