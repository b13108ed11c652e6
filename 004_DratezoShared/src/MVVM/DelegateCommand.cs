using System;
using System.Windows.Input;

namespace Dratezo.Shared.MVVM
{
    /// <summary>
    /// Presents a base implementation of the <see cref="ICommand" /> interface.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Handlers are forwarded to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute on its own input events. CommandManager holds them weakly, so subscribers
            // must keep their own reference.
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateCommand" /> class using the given lambdas.
        /// </summary>
        public DelegateCommand(Action<object> execute) : this(execute, null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateCommand" /> class using the given lambdas.
        /// </summary>
        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Only execute is required. canExecute may be null.
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            // A null predicate means the command can always execute.
            return canExecute == null || canExecute(parameter);
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        public void Execute(object parameter)
        {
            execute(parameter);
        }

        private readonly Predicate<object> canExecute;
        private readonly Action<object> execute;
    }
}
