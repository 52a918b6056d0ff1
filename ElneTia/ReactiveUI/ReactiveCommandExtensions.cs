/*
 * Extension helpers that run or test a command through the non-generic ICommand interface, with
 * the parameter defaulting to null or default(TParam). The generic overloads keep the parameter
 * typed for a ReactiveCommand. They are declared in the ReactiveUI namespace, so they come into
 * scope wherever that namespace is imported.
 */
using System.Windows.Input;

namespace ReactiveUI
{
    public static class ReactiveCommandExtensions
    {
        public static void ExecuteCommand(this ICommand command, object parameter = null)
        {
            ((ICommand) command).Execute(parameter);
        }

        public static void ExecuteCommand<TParam, TResult>(this ReactiveCommand<TParam, TResult> command, TParam parameter = default)
        {
            ((ICommand) command).Execute(parameter);
        }

        public static bool CanExecuteCommand(this ICommand command, object parameter = null)
        {
            return ((ICommand) command).CanExecute(parameter);
        }

        public static bool CanExecuteCommand<TParam, TResult>(this ReactiveCommand<TParam, TResult> command, TParam parameter = default)
        {
            return ((ICommand) command).CanExecute(parameter);
        }
    }
}
