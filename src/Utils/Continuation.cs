/*
 * The synchronous counterpart of AsyncContinuation. Run pushes the left action, and each
 * ContinueWith method maps the left action's value, error or no result through the matching
 * callback, then replaces the stack's top entry with the resulting action. It also implements
 * IAsyncContinuation: its async methods do the same work synchronously and return an already
 * completed task, so either kind of caller can drive it. The constructors without a null or error
 * handler default to Empty<T>.Instance and to wrapping the error in Error<T>.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Utilities;
using static TreeLanguage.Utils.StackMonad;
namespace TreeLanguage.Utils
{
    // this is the actual type of Continuation that will be used
    public class Continuation<S,T> : StackActionBase<T>, IContinuation<S>, IAsyncContinuation<S>
    {
        public readonly string Label;
        protected readonly IStackAction<S> LeftAction;
        /// <summary>
        /// Receives the left action's value; the action it returns takes this continuation's place
        /// on the stack.
        /// </summary>
        protected readonly Func<S, IStackAction<T>> GetRightAction;
        protected readonly Func<IStackAction<T>> IfNull;
        /// <summary>
        /// Receives the failure of the left action; the default just rewraps it, so it propagates.
        /// </summary>
        protected readonly Func<StackError, IStackAction<T>> IfError;
        internal Continuation(
            IStackAction<S> leftAction, 
            Func<S, IStackAction<T>> getRightAction, 
            Func<IStackAction<T>> ifNull, 
            Func<StackError, IStackAction<T>> ifError,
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
        /// Supplies only the default error handler, which rewraps the StackError in Error&lt;T&gt;.
        /// </summary>
        internal Continuation(
            IStackAction<S> leftAction,
            Func<S, IStackAction<T>> getRightAction,
            Func<IStackAction<T>> ifNull,
            IStackActionSource source) : this(leftAction, getRightAction, ifNull, (error) => new Error<T>(error), source)
        { }

        internal Continuation(
            IStackAction<S> leftAction,
            Func<S, IStackAction<T>> getRightAction,
            Func<StackError, IStackAction<T>> ifError,
            IStackActionSource source)
            : this(leftAction, getRightAction, () => Empty<T>.Instance, ifError, source)
        { }

        /// <summary>
        /// Both defaults, so only values are transformed and empty or failed results pass through.
        /// </summary>
        internal Continuation(
            IStackAction<S> leftAction,
            Func<S, IStackAction<T>> getRightAction,
            IStackActionSource source) 
            : this(leftAction, getRightAction, () => Empty<T>.Instance, (error) => new Error<T>(error), source)
        { }


        /// <summary>
        /// The left action is pushed on top so it runs first; this object waits underneath for its
        /// outcome.
        /// </summary>
        protected override void Run(ActionStack stack, CancellationToken abortToken, TaskContext taskContext)
        {
            stack.Push(LeftAction);
        }



        #region IContinuation<S> Members

        public virtual void ContinueWithValue(ActionStack stack, TaskContext taskContext, S value)
        {
            stack.ReplaceTop(GetRightAction(value));   
        }

        /// <summary>
        /// GetRightAction runs on the calling thread before the completed task is returned, so any
        /// exception it throws escapes directly rather than inside the task.
        /// </summary>
        public virtual Task ContinueWithValueAsync(ActionStack stack, TaskContext taskContext, S value)
        {
            stack.ReplaceTop(GetRightAction(value));
            return Task.CompletedTask;
        }

        public virtual void ContinueWithError(ActionStack stack, TaskContext taskContext, StackError error)
        {
            stack.ReplaceTop(IfError(error));
        }

        public virtual Task ContinueWithErrorAsync(ActionStack stack, TaskContext taskContext, StackError error)
        {
            stack.ReplaceTop(IfError(error));
            return Task.CompletedTask;
        }

        /// <summary>
        /// IfNull takes no argument because there is no value to pass on.
        /// </summary>
        public virtual void ContinueWithNull(ActionStack stack, TaskContext taskContext)
        {
            stack.ReplaceTop(IfNull());
        }

        public virtual Task ContinueWithNullAsync(ActionStack stack, TaskContext taskContext)
        {
            stack.ReplaceTop(IfNull());
            return Task.CompletedTask;
        }

        #endregion

        public override string ToString()
        {
            return Label ?? "Continuation";
        }
    }
}
