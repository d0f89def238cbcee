/*
 * Base for async commands: Execute starts ExecuteAsync and returns without waiting for its task,
 * and CanExecuteChanged is routed through CommandManager.RequerySuggested.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace EngineeringSoftwareCommon.WpfStyles.Commands
{
    public abstract class AsyncCommandBase : IAsyncCommand
    {
        public abstract bool CanExecute(object? parameter);

        public abstract Task ExecuteAsync(object? parameter);

        public event EventHandler? CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object? parameter)
        {
            ExecuteAsync(parameter).GetAwaiter();
        }

        /// <summary>
        /// Invalidation is global: every command hooked to RequerySuggested is re-queried, not just
        /// this one.
        /// </summary>
        protected void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
