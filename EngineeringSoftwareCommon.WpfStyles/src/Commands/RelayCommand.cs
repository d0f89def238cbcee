/*
 * Parameterless command that wraps an Action and an optional enabled check; both ignore the
 * command parameter.
 */
using System;
using System.Windows.Input;

namespace EngineeringSoftwareCommon.WpfStyles.Commands
{
    public class RelayCommand : ICommand
    {
        #region fields
        readonly Action _execute;
        readonly Func<bool>? _canExecute;
        #endregion // fields

        #region constructor
        public RelayCommand(Action execute) : this(execute, null) { }
        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action execute, Func<bool>? canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }
        #endregion // constructors

        #region icommand members
        /// <summary>
        /// Unlike the CommandManager-based commands, this event fires only when
        /// RaiseCanExecuteChanged is called, so callers must raise it whenever the enabled
        /// condition changes.
        /// </summary>
        public event EventHandler? CanExecuteChanged;
        /// <summary>
        /// With no check supplied, the command is always enabled.
        /// </summary>
        public bool CanExecute(object? parameter) =>
            _canExecute == null ? true : _canExecute();

        public void Execute(object? parameter) => _execute();
        #endregion // icommand members

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

    }
}
