using System;
using System.Windows.Input;

namespace LorneTro.Commands
{
    /// <summary>
    /// Convenience executable command implementation.
    /// </summary>
    public class Command : ICommand
    {
        readonly Action execute;
        readonly Func<bool> canExecute;

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">Execution action.</param>
        /// <param name="canExecute">Can execute function; when null the command can always execute.</param>
        public Command(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Returns whether the command can execute in response to the action.
        /// </summary>
        /// <param name="parameter">Command parameter, if any.</param>
        /// <returns>True if the command can execute.</returns>
        public virtual bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        /// <summary>
        /// Event raised when the ability to execute has changed.
        /// </summary>
        public virtual event EventHandler CanExecuteChanged
        {
            // A command with no canExecute never subscribes to RequerySuggested. CanExecute is
            // always true for it, so it would never need re-querying.
            add { if (canExecute != null) CommandManager.RequerySuggested += value; }
            remove { if (canExecute != null) CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="parameter">Command parameter, if any.</param>
        public virtual void Execute(object parameter)
        {
            // A command with a null action is still executable and does nothing.
            if (execute != null)
                execute();
        }
    }
}
