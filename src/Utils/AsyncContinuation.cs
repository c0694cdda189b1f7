/*
 * Chains a left stack action to a right action that is computed asynchronously. When run, it
 * pushes the left action onto the ActionStack and stays beneath it. The ContinueWith…Async methods
 * take the left action's value, error or no result, await the matching callback, and replace the
 * stack's top entry with the action it returns. The shorter constructors fill in defaults: no
 * result maps to Empty<T>.Instance, and an error is wrapped in a new Error<T>, so both outcomes
 * pass through unchanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Utilities;
using static TreeLanguage.Utils.StackMonad;
namespace TreeLanguage.Utils
{
    // this is the actual type of AsyncContinuation that will be used
    public class AsyncContinuation<S, T> : StackActionBase<T>, IAsyncContinuation<S>
    {
        /// <summary>
        /// Used only by ToString, which falls back to "AsyncContinuation" when it is null.
        /// </summary>
        public readonly string Label;
        protected readonly IStackAction<S> LeftAction;
        protected readonly Func<S, Task<IStackAction<T>>> GetRightAction;
        protected readonly Func<Task<IStackAction<T>>> IfNull;
        protected readonly Func<StackError, Task<IStackAction<T>>> IfError;
        internal AsyncContinuation(
            IStackAction<S> leftAction,
            Func<S, Task<IStackAction<T>>> getRightAction,
            Func<Task<IStackAction<T>>> ifNull,
            Func<StackError, Task<IStackAction<T>>> ifError,
            IStackActionSource source,
            string label = null) : base(source, false)
        {
            this.LeftAction = leftAction;
            this.GetRightAction = getRightAction;
            this.IfNull = ifNull;
            this.IfError = ifError;
            this.Label = label;
        }

        /// <summary>
        /// The default error handler wraps the StackError unchanged in a completed task.
        /// </summary>
        internal AsyncContinuation(
            IStackAction<S> leftAction,
            Func<S, Task<IStackAction<T>>> getRightAction,
            Func<Task<IStackAction<T>>> ifNull,
            IStackActionSource source) 
            : this(leftAction, getRightAction, ifNull, (error) => Task.FromResult<IStackAction<T>>(new Error<T>(error)), source)
        { }

        /// <summary>
        /// The default null handler returns the shared Empty&lt;T&gt;.Instance.
        /// </summary>
        internal AsyncContinuation(
            IStackAction<S> leftAction,
            Func<S, Task<IStackAction<T>>> getRightAction,
            Func<StackError, Task<IStackAction<T>>> ifError,
            IStackActionSource source)
            : this(leftAction, getRightAction, () => Task.FromResult<IStackAction<T>>(Empty<T>.Instance), ifError, source)
        { }

        internal AsyncContinuation(
            IStackAction<S> leftAction,
            Func<S, Task<IStackAction<T>>> getRightAction,
            IStackActionSource source) : 
            this(leftAction, getRightAction, () => Task.FromResult<IStackAction<T>>(Empty<T>.Instance), (error) => Task.FromResult<IStackAction<T>>(new Error<T>(error)), source)
        { }


        /// <summary>
        /// Does no work itself; pushing LeftAction puts it above this continuation, and its outcome
        /// is expected back through the ContinueWith…Async methods below.
        /// </summary>
        protected override void Run(ActionStack stack, CancellationToken abortToken, TaskContext taskContext)
        {
            stack.Push(LeftAction);
        }



        #region IContinuation<S> Members

        public virtual async Task ContinueWithValueAsync(ActionStack stack, TaskContext taskContext, S value)
        {
            // ReplaceTop runs only after the callback's task completes, so the stack is left alone
            // while the right action is still being computed.
            var right = await GetRightAction(value);
            stack.ReplaceTop(right);
        }

        public virtual async Task ContinueWithErrorAsync(ActionStack stack, TaskContext taskContext, StackError error)
        {
            // The handler chosen at construction decides whether an error propagates or is
            // recovered from.
            var replace = await IfError(error);
            stack.ReplaceTop(replace);
        }

        public virtual async Task ContinueWithNullAsync(ActionStack stack, TaskContext taskContext)
        {
            // With the default handler, an empty left result becomes an empty result of type T.
            var replace = await IfNull();
            stack.ReplaceTop(replace);
        }

        #endregion

        public override string ToString()
        {
            return Label ?? "AsyncContinuation";
        }
    }
}
