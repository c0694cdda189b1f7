namespace TreeLanguage.Utils
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Utilities;

    /// <summary>
    /// An action which passes an error to the next IContinuation.ContinueWithError calls.
    /// </summary>
    public class Error<T>
        : IStackAction<T>,
        IAsyncStackAction<T>
    {
        /// <summary>
        /// The error instance containing the value to pass through the stack monad execution.
        /// </summary>
        public readonly
            StackError StackError;

        /// <summary>
        /// Instantiates this class.
        /// </summary>
        /// <param name="stackError">
        /// The error data.
        /// </param>
        /// <param name="source">
        /// The error source.
        /// </param>
        public Error(StackError stackError, IStackActionSource source = null)
        {
            this.StackError = stackError;
            this.Source = source;
        }

        /// <summary>
        /// The error source.
        /// </summary>
        public IStackActionSource Source
        {
            get;
        }

        /// <summary>
        /// Passes an error to the next IContinuation.ContinueWithError call.
        /// </summary>
        /// <param name="stack">
        /// The need to use this function is rare, but this allows StackMonad functions to be called.
        /// It provides an escape hatch to bypass the results returned by ContinueWithValue and ContinueWithNull.
        /// For instance, this would be required if you want to order actions on the stack such that the last action from right-to-left is evaluated first.
        /// Place actions on the stack in the reverse order that you want them evaluated in.
        /// </param>
        /// <param name="abortToken">
        /// A token signalling whether this program is aborting early and has the same underlying object as the TreeTask.CancellationToken.
        /// </param>
        /// <param name="taskContext">
        /// An object containing information provided by the runner about the program.
        /// </param>
        public async
            Task<Boolean> RunAsync(ActionStack stack, CancellationToken abortToken, TaskContext taskContext)
        {
            // The popped item is this action's own stack item, including the source kept by any
            // earlier ReplaceTop.
            var poppedAction = stack.Pop();

            // The item below must implement IAsyncContinuation<T>, otherwise the cast throws
            // instead of passing the error on.
            var continuation = (IAsyncContinuation<T>)stack.Peek().Action;
            // A new error is built each time, so the StackError stored here is never changed. Only
            // the error handed down grows its trail.
            var error =
                new StackError(
                    this.StackError.Context,
                    this.StackError.Exception,
                    LinkedList.Cons(poppedAction, this.StackError.Stack));
            // The continuation decides whether to stop the error or re-raise it to the next level.
            await continuation.ContinueWithErrorAsync(stack, taskContext, error);

            // An error step never asks to pause.
            return false;
        }

        /// <summary>
        /// Passes an error to the next IContinuation.ContinueWithError call.
        /// </summary>
        /// <param name="stack">
        /// The need to use this function is rare, but this allows StackMonad functions to be called.
        /// It provides an escape hatch to bypass the results returned by ContinueWithValue and ContinueWithNull.
        /// For instance, this would be required if you want to order actions on the stack such that the last action from right-to-left is evaluated first.
        /// Place actions on the stack in the reverse order that you want them evaluated in.
        /// </param>
        /// <param name="abortToken">
        /// A token signalling whether this program is aborting early and has the same underlying object as the TreeTask.CancellationToken.
        /// </param>
        /// <param name="taskContext">
        /// An object containing information provided by the runner about the program.
        /// </param>
        public
            Boolean Run(ActionStack stack, CancellationToken abortToken, TaskContext taskContext)
        {
            // The synchronous path follows the same sequence: pop, extend the trail, then
            // continue.
            var poppedAction = stack.Pop();

            // The item below must implement IContinuation<T>.
            var continuation = (IContinuation<T>)stack.Peek().Action;
            var error =
                new StackError(
                    this.StackError.Context,
                    this.StackError.Exception,
                    LinkedList.Cons(poppedAction, this.StackError.Stack));
            // The error handed on includes this step's item. For example, an error raised two
            // levels above the final action reaches it with a trail of two items.
            continuation.ContinueWithError(stack, taskContext, error);

            return false;
        }
    }
}
