/*
 * Adapts a task-returning delegate to WPF's ICommand, with an optional predicate that decides
 * availability. Enablement is tied to CommandManager's global requery, and RaiseCanExecuteChanged
 * makes all bound controls ask CanExecute again.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Mockingboard_FW_Selector
{
    /// <summary>
    /// The command used to support async operation in commands
    /// </summary>
    public class AsyncRelayCommand : ICommand
    {
        private readonly Func<object, Task> _execute;
        private readonly Func<object, bool> _canExecute;

        public AsyncRelayCommand(Func<object, Task> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always available.
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// async void returns control to WPF at the first await, so the caller cannot wait for
        /// completion, and an exception from the task is rethrown on the dispatcher rather than
        /// returned.
        /// </summary>
        public async void Execute(object parameter)
        {
            await _execute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
