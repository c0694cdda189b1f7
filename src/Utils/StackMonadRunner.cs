namespace TreeLanguage.Utils
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Utilities;

    /// <summary>
    /// An interface for running a stack monad.
    /// </summary>
    /// <typeparam name="T">
    /// The type returned by the monad.
    /// </typeparam>
    public class StackMonadRunner<T> :
        IDisposable
    {
        /// <summary>
        /// Instantiates this object.
        /// </summary>
        public StackMonadRunner()
        {
            // This replaces the initializer's task, hooks its events and raises both change events
            // so that listeners see the starting state.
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
            // Handlers are detached before the old task is disposed, so late events from the old
            // task never reach this runner's listeners.
            this._Task.AvailableControlsChanged -= this._Task_AvailableControlsChanged;
            this._Task.StackChanged -= this._Task_StackChanged;

            this._Task.Dispose();
            this._Task = new StackMonadTask<T>();

            // Handlers are attached only to the current task, which keeps exactly one subscription
            // per runner.
            this._Task.AvailableControlsChanged += this._Task_AvailableControlsChanged;
            this._Task.StackChanged += this._Task_StackChanged;

            // Both events are raised because the task, and with it AvailableControls and
            // StackList, has been swapped. Listeners must re-read both.
            this.OnAvailableControlsChanged(EventArgs.Empty);
            this.OnStackChanged(EventArgs.Empty);
        }

        private
            void
            _Task_AvailableControlsChanged(Object sender, EventArgs e)
        {
            // The task's event is re-raised with this runner as the sender, so listeners never see
            // the inner task object.
            this.OnAvailableControlsChanged(e);
        }

        private
            void
            _Task_StackChanged(Object sender, EventArgs e)
        {
            this.OnStackChanged(e);
        }

        /// <summary>
        /// Raised when <see cref="AvailableControls"/> changes.
        /// </summary>
        public event
            EventHandler
            AvailableControlsChanged;

        /// <summary>
        /// Raises the event <see cref="AvailableControlsChanged"/>.
        /// </summary>
        /// <param name="e">
        /// The <see cref="EventArgs"/> instance containing the event data.
        /// </param>
        protected
            virtual
            void
            OnAvailableControlsChanged(EventArgs e)
        {
            // Copying through ?. means that having no subscribers is not an error.
            this.AvailableControlsChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raised when <see cref="StackList"/> changes.
        /// </summary>
        public event
            EventHandler
            StackChanged;

        /// <summary>
        /// Raises the event <see cref="StackChanged"/>.
        /// </summary>
        /// <param name="e">
        /// The <see cref="EventArgs"/> instance containing the event data.
        /// </param>
        protected
            virtual
            void
            OnStackChanged(EventArgs e)
        {
            this.StackChanged?.Invoke(this, e);
        }

        /// <summary>
        /// The controls that are currently allowed.
        /// </summary>
        public
            TaskControls
            AvailableControls
        {
            get
            {
                // Every read goes to the current task, so after a run ends this reports the fresh
                // task's state, which is Start only.
                return this._Task.AvailableControls;
            }
        }

        /// <summary>
        /// The cancellation token for receiving notifications that execution has stopped.
        /// </summary>
        public
            CancellationToken
            CancellationToken
        {
            get
            {
                // The token belongs to the current task. A token read before RecreateTask stays
                // with the old, cancelled task.
                return this._Task.CancellationToken;
            }
        }

        /// <summary>
        /// The current stack list.
        /// </summary>
        public
            ICountable<StackItem>
            StackList
        {
            get
            {
                // The list is copied under the task's stack lock, but the copy may be out of date
                // as soon as it is returned.
                return this._Task.StackList;
            }
        }

        /// <summary>
        /// Requests the temporary execution pause of a stack monad.
        /// This requires <see cref="AvailableControls"/> to contain <see cref="TaskControls.Pause"/>.
        /// </summary>
        public
            void
            Pause()
        {
            // The task ignores this request unless Pause is currently allowed.
            this._Task.Pause();
        }

        /// <summary>
        /// Requests the resumption of a temporary execution pause of a stack monad.
        /// This requires <see cref="AvailableControls"/> to contain <see cref="TaskControls.Resume"/>.
        /// </summary>
        /// <param name="debug">
        /// Whether to pause before finishing the current action.
        /// </param>
        public
            void
            Resume(Boolean debug = false)
        {
            // The debug flag is recorded even when Resume is not currently allowed.
            this._Task.Resume(debug);
        }

        /// <summary>
        /// Stops the execution of a stack monad.
        /// This requires <see cref="AvailableControls"/> to contain <see cref="TaskControls.Stop"/>.
        /// If the stack monad execution is currently paused, it will be resumed and stop immediately.
        /// </summary>
        public
            void
            Stop()
        {
            // The task ignores this request unless Stop is currently allowed. Stop also wakes a
            // paused run so that it can exit.
            this._Task.Stop();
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
        /// <param name="debug">
        /// Whether to pause before running each action.
        /// </param>
        public
            IErrorMonad<T>
            RunAll(IStackAction<T> action, IStackMonadContext context, Boolean debug)
        {
            // This blocks the caller until the run finishes. If called from a thread whose context
            // the run needs in order to continue, it can wait forever.
            return
                this.RunAllAsync(action, context, debug).Result;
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
        /// <param name="debug">
        /// Whether to pause before running each action.
        /// </param>
        public async
            Task<IErrorMonad<T>>
            RunAllAsync(IStackAction<T> action, IStackMonadContext context, Boolean debug)
        {
            // The lock and flag are local to this run, so the host is prepared at most once for
            // each call.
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
                            // The async preparation is run on the thread pool and waited on
                            // synchronously, because the replacement callback cannot await.
                            Task.Run(async () => await context.PrepareForExecution()).Wait();
                            prepared = true;
                        }
                    }

                    return action;
                });
                // The task runs its loop on a thread-pool thread. This await resumes once the
                // stack has emptied or the run has stopped.
                return await this._Task.RunAllAsync(hookedAction, context, debug);
            }
            finally
            {
                // make a new task in case we want to use this again
                try
                {
                    // Cancelling before restoring signals any action that is still holding the
                    // token, whatever way the run ended.
                    this._Task.Cancel();
                    // The host is restored only when it was prepared, which keeps the two host
                    // calls paired.
                    if (prepared)
                    {
                        await context.PrepareForEdition();
                    }
                }
                finally
                {
                    // This sits in an inner finally so that the runner always gets a new task,
                    // even if the restore throws. A task can run only once, so without a new one
                    // the next RunAllAsync would throw.
                    this.RecreateTask();
                }
            }
        }

        #region IDisposable Support

        /// <summary>
        /// This flag makes Dispose idempotent.
        /// </summary>
        private Boolean _Disposed = false;
        private StackMonadTask<T> _Task = new StackMonadTask<T>();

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
            if (this._Disposed) { return; }

            if (disposing)
            {
                // Only the current task is disposed. Previous tasks were disposed when they were
                // replaced.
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
