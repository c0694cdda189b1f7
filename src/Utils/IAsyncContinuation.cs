/*
 * Async callback for the end of a stack action, with three outcomes: a value of T, a StackError,
 * or null. Each outcome receives the action stack and the task context.
 */
using System.Threading.Tasks;

namespace TreeLanguage.Utils
{
    public interface IAsyncContinuation<in T>
    {
        Task ContinueWithValueAsync(ActionStack stack,
            TaskContext taskContext,
            T value);

        Task ContinueWithErrorAsync(ActionStack stack,
            TaskContext taskContext,
            StackError error);

        Task ContinueWithNullAsync(ActionStack stack,
            TaskContext taskContext);
    }
}
