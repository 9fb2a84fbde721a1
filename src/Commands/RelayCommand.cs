/*
 * ICommand that forwards Execute and CanExecute to delegates supplied at construction, relying on
 * WPF's CommandManager to prompt re-evaluation.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace LorneTro.Commands
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public virtual event EventHandler CanExecuteChanged
        {
            add
            {
                // With no predicate the command is always executable, so handlers are not attached
                // to RequerySuggested and never fire.
                if (canExecute != null)
                    CommandManager.RequerySuggested += value;
            }
            remove
            {
                if (canExecute != null)
                    CommandManager.RequerySuggested -= value;
            }
        }

        public virtual bool CanExecute(object parameter) => canExecute == null ? true : canExecute(parameter);

        /// <summary>
        /// A null execute delegate makes Execute do nothing.
        /// </summary>
        public virtual void Execute(object parameter) => execute?.Invoke(parameter);
    }
}
