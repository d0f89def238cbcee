/*
 * Turns Stateless state-machine triggers into WPF ICommand objects so a bound control fires a
 * transition asynchronously. The overloads differ only in trigger arity, and arguments are
 * captured when the command is built.
 */
using System.Windows.Input;
using EngineeringSoftwareCommon.WpfStyles.Commands;
using Stateless;

namespace Installer.Client.Extensions
{
	public static class CommandExtension
	{
		public static ICommand CreateAsyncCommand<TState, TTrigger>(this StateMachine<TState, TTrigger> stateMachine,
			TTrigger trigger)
		{
			return new AsyncCommand(async () =>
			{
				// Awaiting lets async transition actions finish before the command's task
				// completes; Stateless raises an error when the trigger is not permitted in the
				// current state.
				await stateMachine.FireAsync(trigger);
			});
		}

		public static ICommand CreateAsyncCommand<TState, TTrigger, TArg>(this StateMachine<TState, TTrigger> stateMachine,
			StateMachine<TState, TTrigger>.TriggerWithParameters<TArg> trigger, TArg arg)
		{
			return new AsyncCommand(async () =>
			{
				await stateMachine.FireAsync(trigger, arg);
			});
		}

		public static ICommand CreateAsyncCommand<TState, TTrigger, TArg1, TArg2>(this StateMachine<TState, TTrigger> stateMachine,
			StateMachine<TState, TTrigger>.TriggerWithParameters<TArg1, TArg2> trigger, TArg1 arg1, TArg2 arg2)
		{
			return new AsyncCommand(async () =>
			{
				await stateMachine.FireAsync(trigger, arg1, arg2);
			});
		}
	}
}
