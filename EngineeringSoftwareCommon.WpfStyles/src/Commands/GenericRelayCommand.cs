/*
 * Command that takes a typed parameter: Execute casts the parameter to T and runs the action, and
 * CanExecute consults the optional predicate, with requerying done through CommandManager.
 */
using System;
using System.Windows.Input;

namespace EngineeringSoftwareCommon.WpfStyles.Commands
{
    public class GenericRelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T>? _canExecute;

        public GenericRelayCommand(Action<T> execute, Predicate<T>? canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("Action cannot be null!");
            }
            this._execute = execute;
            this._canExecute = canExecute;
        }

        public GenericRelayCommand(Action<T> execute) : this(execute, null) { }


        public event EventHandler? CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object? parameter) => _execute?.Invoke((T)parameter);

        /// <summary>
        /// Without a predicate the command is always enabled; a parameter that is not a T,
        /// including null, reaches the predicate as default(T), for example 0 when T is int.
        /// </summary>
        public bool CanExecute(object? parameter) => this._canExecute == null || this._canExecute.Invoke(parameter is T value ? value : default!);
    }
}
