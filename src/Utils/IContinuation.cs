/*
 * Adds synchronous forms of the same three outcomes, so an implementer supplies both the
 * Task-returning and the void versions of value, error and null.
 */
namespace TreeLanguage.Utils
{
    public interface IContinuation<in T> : IAsyncContinuation<T>
    {
        void ContinueWithValue(ActionStack stack,
            TaskContext taskContext,
            T value);

        void ContinueWithError(ActionStack stack,
            TaskContext taskContext,
            StackError error);

        void ContinueWithNull(ActionStack stack,
            TaskContext taskContext);
    }
}
