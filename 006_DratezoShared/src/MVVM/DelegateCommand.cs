namespace Dratezo.Shared.MVVM
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// Wraps delegates as an ICommand; execute is required, canExecute is optional.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        /// <summary>
        /// The execute method for this command.
        /// </summary>
        private readonly Action<object> execute;

        /// <summary>
        /// The canExecute method for this command.
        /// </summary>
        private readonly Predicate<object> canExecute;

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateCommand" /> class.
        /// </summary>
        /// <param name="execute">The execute method.</param>
        public DelegateCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateCommand" /> class.
        /// </summary>
        /// <param name="execute">The execute method.</param>
        /// <param name="canExecute">The canExecute method.</param>
        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Gets or sets the can execute changed event handler.
        /// </summary>
        /// <value>The can execute changed event.</value>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Forwarding to RequerySuggested lets WPF re-query CanExecute on its own after
                // input and focus changes, so the command never raises the event itself.
                // RequerySuggested holds handlers weakly, so a subscriber must keep its own
                // reference to the delegate.
                CommandManager.RequerySuggested += value; 
            }

            remove
            {
                CommandManager.RequerySuggested -= value; 
            }
        }

        /// <summary>
        /// Whether the specified command can be executed.
        /// </summary>
        /// <param name="parameter">Command execute parameter.</param>
        /// <returns>True if can execute, false otherwise.</returns>
        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled.
            return this.canExecute == null || this.canExecute(parameter);
        }

        /// <summary>
        /// Executes the specified command.
        /// </summary>
        /// <param name="parameter">Command execute parameter.</param>
        public void Execute(object parameter)
        {
            // CanExecute is not consulted here; code that calls Execute directly must check it
            // first.
            this.execute(parameter);
        }
    }
}
