/*
 * Wraps one async delegate, with or without a parameter, as a command that can always execute;
 * whichever constructor ran decides which delegate ExecuteAsync calls.
 */
using System;
using System.Threading.Tasks;

namespace EngineeringSoftwareCommon.WpfStyles.Commands
{
    public class AsyncCommand : AsyncCommandBase
    {
        private readonly Func<object, Task>? _command;
        private readonly Func<Task>? _commandWithoutParameter;

        public AsyncCommand(Func<object, Task> command)
        {
            _command = command;
        }

        public AsyncCommand(Func<Task> command)
        {
            _commandWithoutParameter = command;
        }

        public override bool CanExecute(object? parameter)
        {
            return true;
        }

        public override Task ExecuteAsync(object? parameter)
        {
            // The parameter is passed on unchecked, so a null parameter reaches the delegate as
            // null.
            if (_command != null)
                return _command(parameter!);

            return _commandWithoutParameter!();
        }
    }
}
