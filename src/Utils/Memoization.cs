/*
 * Wraps an action so that its outcome is computed once per TaskContext and reused afterwards. On
 * the first run in a context, Run pushes the wrapped action. The ContinueWith methods then turn
 * the value, error or no result into a Completion, Error or Empty action, put it on top of the
 * stack, and record it under that context. Later runs in the same context put the recorded action
 * on top directly, without running the wrapped action again. For example, if the action yields 5
 * in context A, Complete(5) is stored, and the next run in A just completes with 5.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
namespace TreeLanguage.Utils
{
    public class Memoization<T> : StackActionBase<T>, IContinuation<T>, IAsyncContinuation<T>
    {
        readonly IStackAction<T> Action;
        /// <summary>
        /// Keyed weakly by TaskContext, so an entry does not keep its context alive; accesses here
        /// are wrapped in lock.
        /// </summary>
        readonly ConditionalWeakTable<TaskContext, IStackAction> Memoizations = new ConditionalWeakTable<TaskContext, IStackAction>();
        public Memoization(IStackAction<T> action, IStackActionSource source) : base(source, false)
        {
            Action = action;
        }
        protected override void Run(ActionStack stack, CancellationToken abortToken, TaskContext taskContext)
        {
            var got = false;
            IStackAction rightAction = null;
            lock(Memoizations) { got = Memoizations.TryGetValue(taskContext, out rightAction); }
            // A cached outcome replaces this memoization itself, so the wrapped action is skipped.
            if (got) { stack.ReplaceTop(rightAction); return; }
            stack.Push(Action);
        }
        private void ReplaceAndMemoize(ActionStack stack, TaskContext taskContext, IStackAction rightAction)
        {
            // The stack is updated before the outcome is recorded, in the same way for values,
            // errors and empty results.
            stack.ReplaceTop(rightAction);
            lock(Memoizations) { Memoizations.Add(taskContext, rightAction); }
        }

        public void ContinueWithError(ActionStack stack, TaskContext taskContext, StackError error)
        {
            ReplaceAndMemoize(stack, taskContext, new Error<T>(error));
        }

        public Task ContinueWithErrorAsync(ActionStack stack, TaskContext taskContext, StackError error)
        {
            ReplaceAndMemoize(stack, taskContext, new Error<T>(error));
            return Task.CompletedTask;
        }

        public void ContinueWithNull(ActionStack stack, TaskContext taskContext)
        {
            ReplaceAndMemoize(stack, taskContext, Empty<T>.Instance);
        }

        public Task ContinueWithNullAsync(ActionStack stack, TaskContext taskContext)
        {
            ReplaceAndMemoize(stack, taskContext, Empty<T>.Instance);
            return Task.CompletedTask;
        }

        public void ContinueWithValue(ActionStack stack, TaskContext taskContext, T value)
        {
            // Only the value is stored, wrapped in a new Completion, not the wrapped action.
            ReplaceAndMemoize(stack, taskContext, StackMonad.Complete(value));
        }

        public Task ContinueWithValueAsync(ActionStack stack, TaskContext taskContext, T value)
        {
            ReplaceAndMemoize(stack, taskContext, StackMonad.Complete(value));
            return Task.CompletedTask;
        }

        public override string ToString()
        {
            return "Memoization";
        }
    }
}
