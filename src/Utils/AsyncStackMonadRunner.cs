namespace TreeLanguage.Utils
{
    using System;
    using System.Threading.Tasks;
    using Utilities;

    /// <summary>
    /// An interface for running a stack monad.
    /// </summary>
    /// <typeparam name="T">
    /// The type returned by the monad.
    /// </typeparam>
    public class AsyncStackMonadRunner<T> :
        IDisposable
    {
        /// <summary>
        /// Instantiates this object.
        /// </summary>
        public AsyncStackMonadRunner()
        {
            // The field initializer already made a task, so this call disposes that one and
            // replaces it with a fresh instance.
            this.RecreateTask();
        }

        /// <summary>
        /// Recreates the internal run state using synchronization objects.
        /// This must be done on a new task object, because IStackAction objects hold references to this object to pause the execution.
        /// </summary>
        private
            void
            RecreateTask()
        {
            // The old task is disposed before the new one takes its place. Any action that still
            // holds the old instance therefore cannot affect the next run.
            this._Task.Dispose();
            this._Task = new AsyncStackMonadTask<T>();
        }

        /// <summary>
        /// Starts execution of a new stack monad.
        /// </summary>
        /// <param name="action">
        /// The action to be evaluated first.
        /// </param>
        /// <param name="context">
        /// The context of the stack used for synchronization.
        /// </param>
        /// <returns>
        /// The result of execution of the monad.
        /// </returns>
        public async
            Task<IErrorMonad<T>>
            RunAllAsync(IStackAction<T> action, IStackMonadContext context)
        {
            // The lock and flag are local to this run, so preparation happens at most once per
            // call to RunAllAsync, not once per runner.
            var locker = new Object();
            var prepared = false;
            try
            {
                // hook the PrepareForExecution once when the action is first evaluated
                var hookedAction = StackMonad.Replace(() =>
                {
                    lock (locker)
                    {
                        if (!prepared)
                        {
                            // The preparation is awaited on a thread-pool thread and then blocked
                            // on, because the replacement callback is synchronous. Running it
                            // through Task.Run keeps its continuations off any context that the
                            // blocked thread might be holding.
                            Task.Run(async () => await context.PrepareForExecution()).Wait();
                            prepared = true;
                        }
                    }

                    // The original action is returned unchanged, so after the first evaluation the
                    // wrapper adds only the one-time preparation.
                    return action;
                });
                return await this._Task.RunAllAsync(hookedAction, context);
            }
            finally
            {
                // make a new task in case we want to use this again
                try
                {
                    // Cancelling before restoring signals any action that is still watching the
                    // token, whether the run ended normally or threw.
                    this._Task.Cancel();
                    // The host is restored only if it was prepared, which keeps
                    // PrepareForExecution and PrepareForEdition paired one to one.
                    if (prepared)
                    {
                        await context.PrepareForEdition();
                    }
                }
                finally
                {
                    // This sits in an inner finally so that a new task is created even if
                    // PrepareForEdition throws. Without it the runner would keep a cancelled task,
                    // and the next run would see the token as already cancelled.
                    this.RecreateTask();
                }
            }
        }

        /// <summary>
        /// Stops the execution of the stack monad, resulting in a null value.
        /// </summary>
        public
            void
            Stop()
        {
            // This only signals the token. It returns at once and does not wait for the running
            // loop to end.
            this._Task.Cancel();
        }

        #region IDisposable Support

        private Boolean _Disposed = false;
        private AsyncStackMonadTask<T> _Task = new AsyncStackMonadTask<T>();

        /// <summary>
        /// Disposes resources created by this object.
        /// </summary>
        /// <param name="disposing">
        /// Whether this method is being called in Dispose or in the finalizer.
        /// </param>
        protected
            virtual
            void
            Dispose(Boolean disposing)
        {
            // A repeated Dispose is a no-op.
            if (this._Disposed) { return; }

            if (disposing)
            {
                // Only the current task is disposed. Earlier tasks were already disposed by
                // RecreateTask.
                this._Task.Dispose();
            }

            this._Disposed = true;
        }

        /// <summary>
        /// Dispose all resources created by this object.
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
