namespace TreeLanguage.Utils
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Utilities;

    /// <summary>
    /// This class is used to provide controls for a TreeTask.
    /// </summary>
    /// <typeparam name="T">
    /// The return type of the task.
    /// </typeparam>
    public class AsyncStackMonadTask<T> :
        IDisposable
    {
        /// <summary>
        /// Each closed generic type of this class has its own counter, since each instantiation of
        /// T has its own static field, so IDs are unique only within one T.
        /// </summary>
        private static long LatestTaskId;

        /// <summary>
        /// Instantiates this task.
        /// </summary>
        public AsyncStackMonadTask()
        {
            // Interlocked keeps IDs distinct when tasks are created on several threads. The first
            // ID is 1.
            this.TaskId = Interlocked.Increment(ref LatestTaskId);
        }

        /// <summary>
        /// Starts the asynchronous evaluation of a stack monad.
        /// </summary>
        /// <param name="start">
        /// The starting action in the monad.
        /// </param>
        /// <param name="userContext">
        /// The context that will be used to handle calls to StackMonad.GetContext().
        /// </param>
        /// <returns>
        /// The result of the stack monad execution.
        /// </returns>
        public async
            Task<IErrorMonad<T>>
            RunAllAsync(IStackAction<T> start, IStackMonadContext userContext)
        {
            // One context serves the whole run, so every action sees the same task ID.
            var taskContext = new TaskContext(userContext, this.TaskId);

            // The final action sits at the bottom. It pushes start on its first evaluation and
            // keeps the result.
            var finalAction = new FinalAction<T>(start);
            this.Stack.Push(finalAction);

            // Each iteration runs whatever is on top. Actions push, pop or replace items, and the
            // loop ends only when the final action has popped itself.
            do
            {
                // The pause flag returned by RunAsync is ignored, because this task has no pause
                // support. Cancellation reaches actions only through the token.
                await this.Stack.Peek().Action.RunAsync(this.Stack, this.Canceller.Token, taskContext);
            } while (this.Stack.Count != 0);

            // This is read after the stack is empty. If the final action never received a value,
            // the result is the default no-result error.
            return finalAction.Result;
        }

        /// <summary>
        /// Tells the stack monad execution to stop running and return a null value.
        /// The method returns immediately and does not wait for the monad to stop running.
        /// </summary>
        public
            void
            Cancel()
        {
            // This only signals the token. The loop keeps running until the actions respond by
            // emptying the stack.
            this.Canceller.Cancel();
        }

        #region IDisposable Support

        private readonly long TaskId;
        private readonly CancellationTokenSource Canceller = new CancellationTokenSource();
        private readonly ActionStack Stack = new ActionStack();
        private Boolean _Disposed = false;

        /// <summary>
        /// Disposes of the resources contained in this object.
        /// </summary>
        /// <param name="disposing">
        /// Whether this method is being called by <see cref="Dispose()"/> or by the garbage collector.
        /// </param>
        protected
            virtual
            void
            Dispose(Boolean disposing)
        {
            if (this._Disposed) { return; }

            if (disposing)
            {
                // After this, reading Canceller.Token throws, so the runner must not run this task
                // again.
                this.Canceller.Dispose();
            }

            this._Disposed = true;
        }

        /// <summary>
        /// Disposes of the resources contained in this object.
        /// </summary>
        public
            void
            Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
