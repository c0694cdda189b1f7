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
    public class StackMonadTask<T> :
        IDisposable
    {
        /// <summary>
        /// This counter is per closed generic type, so IDs are unique among tasks with the same T.
        /// </summary>
        private static long LatestTaskId;

        /// <summary>
        /// Instantiates this task.
        /// </summary>
        public StackMonadTask()
        {
            this.TaskId = Interlocked.Increment(ref LatestTaskId);
            // Only Start is allowed at first. RunAll clears it, which makes every task a
            // single-use object.
            this.AvailableControls = TaskControls.Start;
        }

        private
            void
            SetAvailableControls(TaskControls value)
        {
            // The event is raised only on a real change, so setting the same flags again does not
            // notify listeners.
            if (this._AvailableControls != value)
            {
                this._AvailableControls = value;
                this.OnAvailableControlsChanged(EventArgs.Empty);
            }
        }

        //----------------------------------------

        private
            IErrorMonad<T>
            _RunAll(IStackAction<T> start, IStackMonadContext userContext)
        {
            // One context is shared by all actions in this run.
            var taskContext = new TaskContext(userContext, this.TaskId);

            var finalAction = new FinalAction<T>(start);
            this.Stack.Push(finalAction);

            // StateLock is held for the whole loop except inside the Unlock blocks. Pause, Resume
            // and Stop take the same lock, so they are applied only between steps or during an
            // action or a wait.
            lock (this.StateLock)
            {
                try
                {
                    do
                    {
                        // Stop
                        if (this.RequestedState == RequestedState.Stop)
                        {
                            this.RequestedState = RequestedState.None;
                            break;
                        }

                        // The top item is read before the lock is released. The action is then run
                        // even if a control call arrives in between.
                        var item = this.Stack.Peek().Action;

                        // Pause
                        this._Pause = () =>
                        {
                            this.AvailableControls = TaskControls.Resume | TaskControls.Stop;
                            this.RequestedState = RequestedState.Pause;
                        };
                        // Resume while running clears any pending pause request.
                        this._Resume = _debug =>
                        {
                            this.AvailableControls = TaskControls.Pause | TaskControls.Stop;
                            this.RequestedState = RequestedState.None;
                        };
                        // Stop while running also cancels the token, so that a long action can
                        // notice and end early.
                        this._Stop = () =>
                        {
                            this.AvailableControls = TaskControls.None;
                            this.RequestedState = RequestedState.Stop;
                            this.Canceller.Cancel();
                        };

                        // Pause and Stop are allowed only while an action is in progress.
                        this.AvailableControls = TaskControls.Pause | TaskControls.Stop;
                        // StateLock is released during the action so that the host can call Pause
                        // or Stop. Unlock takes the lock again when the using block ends.
                        using (new Unlock(this.StateLock))
                        {
                            var pause = false;
                            // StackLock keeps StackList readers from seeing the stack in the
                            // middle of a change.
                            lock (this.StackLock)
                            {
                                pause = item.Run(this.Stack, this.Canceller.Token, taskContext);
                            }

                            // An action that returns true forces a pause and turns on debug
                            // mode. From then on every later step raises StackChanged. The pause
                            // goes through Pause, under StateLock, so it does not overwrite a
                            // Stop that the host asked for at the same moment.
                            if (pause)
                            {
                                this._Debug = true;
                                this.Pause();
                            }

                            // In debug mode the host is told after each step so that it can show
                            // the new stack.
                            if (this._Debug)
                            {
                                this.OnStackChanged(EventArgs.Empty);
                            }
                        }

                        // Pause
                        if (this.RequestedState == RequestedState.Pause)
                        {
                            this.RequestedState = RequestedState.None;

                            // While paused, a second Pause is a no-op.
                            this._Pause = () => { };
                            // Resume sets the event to wake the loop and clears the controls until
                            // the next step sets them again.
                            this._Resume = _debug =>
                            {
                                this._PauseEvent.Set();
                                this.AvailableControls = TaskControls.None;
                            };
                            this._Stop = () =>
                            {
                                // wake up the monad thread in case it's waiting for controls
                                this._PauseEvent.Set();
                                this.AvailableControls = TaskControls.None;
                                this.RequestedState = RequestedState.Stop;
                            };

                            // While paused, only Resume and Stop are offered.
                            this.AvailableControls = TaskControls.Resume | TaskControls.Stop;
                            using (new Unlock(this.StateLock))
                            {
                                // AutoResetEvent wakes one waiter and resets itself, so each
                                // Resume or Stop releases exactly one pause.
                                this._PauseEvent.WaitOne();
                            }
                        }
                    } while (this.Stack.Count != 0);
                }
                finally
                {
                    // This runs on every exit, including exceptions. It clears the controls and
                    // makes the control delegates no-ops, so late control calls do nothing.
                    this.AvailableControls = TaskControls.None;
                    this._Pause = () => { };
                    this._Resume = _debug => { };
                    this._Stop = () => { };
                }
            }

            // The result is read after the lock is released. It is the default no-result error if
            // the run stopped early.
            return finalAction.Result;
        }

        /// <summary>
        /// Raised when the stack may have changed.
        /// </summary>
        public event
            EventHandler
            StackChanged;

        private
            ICountable<StackItem>
            GetStackList()
        {
            // The lock keeps the stack from changing while it is being copied. The returned
            // countable is that copy, so the run may change the stack while it is enumerated.
            lock (this.StackLock)
            {
                return
                    this.Stack.ToCountable();
            }
        }

        /// <summary>
        /// Whether something has changed which would change the return value of GetStackList().
        /// </summary>
        /// <param name="e">
        /// The event data.
        /// </param>
        protected
            virtual
            void
            OnStackChanged(EventArgs e)
        {
            this.StackChanged?.Invoke(this, e);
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
        /// The event data.
        /// </param>
        protected
            virtual
            void
            OnAvailableControlsChanged(EventArgs e)
        {
            this.AvailableControlsChanged?.Invoke(this, e);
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
                // The token is cancelled by Cancel or by a Stop while running.
                return this.Canceller.Token;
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
                return this.GetStackList();
            }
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
                return this._AvailableControls;
            }
            set
            {
                // This goes through SetAvailableControls, so every change raises
                // AvailableControlsChanged on the thread that made it.
                this.SetAvailableControls(value);
            }
        }

        /// <summary>
        /// Tells the stack monad execution to stop running and return a null value.
        /// The method returns immediately and does not wait for the monad to stop running.
        /// </summary>
        public
            void
            Cancel()
        {
            // This only signals the token. It does not alter the controls or wake a paused run.
            this.Canceller.Cancel();
        }

        /// <summary>
        /// Temporarily stops the evaluation of the monad and allows the user to inspect the stack as it is currently evaluated.
        /// This will have no effect if AvailableControls does not have TaskControls.Pause set.
        /// </summary>
        public
            void
            Pause()
        {
            lock (this.StateLock)
            {
                // The check and the call happen under StateLock, so the controls cannot change
                // between them.
                if (this.AvailableControls.HasFlag(TaskControls.Pause))
                {
                    this._Pause();
                }
            }
        }

        /// <summary>
        /// Stops the temporary stoppage of the evaluation of the monad and allows the user to inspect the stack as it is currently evaluated.
        /// This will have no effect if AvailableControls does not have TaskControls.Resume set.
        /// </summary>
        /// <param name="debug">
        /// Whether to pause before evaluating the action on top of the stack.
        /// </param>
        public
            void
            Resume(Boolean debug = false)
        {
            lock (this.StateLock)
            {
                // This is recorded even when Resume is not allowed. It then applies to the next
                // decision about raising StackChanged.
                this._Debug = debug;
                if (this.AvailableControls.HasFlag(TaskControls.Resume))
                {
                    this._Resume(debug);
                }
            }
        }

        /// <summary>
        /// Stops the evaluation of the monad and terminates it.
        /// This will have no effect if AvailableControls does not have TaskControls.Stop set.
        /// </summary>
        public
            void
            Stop()
        {
            lock (this.StateLock)
            {
                // When no run is active the controls are None, so Stop does nothing.
                if (this.AvailableControls.HasFlag(TaskControls.Stop))
                {
                    this._Stop();
                }
            }
        }

        /// <summary>
        /// Runs the evaluation of a stack monad.
        /// </summary>
        /// <param name="start">
        /// The starting action in the monad.
        /// </param>
        /// <param name="context">
        /// The context that will be used to handle calls to StackMonad.GetContext().
        /// </param>
        /// <param name="debug">
        /// Whether to pause before evaluating the first action in the monad.
        /// </param>
        public
            IErrorMonad<T>
            RunAll(IStackAction<T> start, IStackMonadContext context, Boolean debug)
        {
            // Only a new task has Start set, so a second run on the same object throws.
            if (!this.AvailableControls.HasFlag(TaskControls.Start))
            {
                throw new Exception("Can't use the same StackMonadTask more than once.");
            }

            // Start is cleared at once, so calling RunAll again, even while this run is still
            // going, fails the Start check.
            this.AvailableControls = TaskControls.None;
            this._Debug = debug;

            // This runs on the caller's thread and blocks through pauses.
            return this._RunAll(start, context);
        }

        /// <summary>
        /// Starts the asynchronous evaluation of a stack monad.
        /// </summary>
        /// <param name="start">
        /// The starting action in the monad.
        /// </param>
        /// <param name="context">
        /// The context that will be used to handle calls to StackMonad.GetContext().
        /// </param>
        /// <param name="debug">
        /// Whether to pause before evaluating the first action in the monad.
        /// </param>
        public async
            Task<IErrorMonad<T>>
            RunAllAsync(IStackAction<T> start, IStackMonadContext context, Boolean debug)
        {
            // The single-use check happens on the caller's thread, before work is queued, so
            // misuse throws synchronously.
            if (!this.AvailableControls.HasFlag(TaskControls.Start))
            {
                throw new Exception("Can't use the same StackMonadTask more than once.");
            }

            this.AvailableControls = TaskControls.None;
            this._Debug = debug;

            return
                await
                Task.Run(() => this._RunAll(start, context));
        }

        //----------------------------------------

        private readonly CancellationTokenSource Canceller = new CancellationTokenSource();
        /// <summary>
        /// StateLock guards the requested state and the control delegates. StackLock guards the
        /// stack against readers of StackList.
        /// </summary>
        private readonly Object StateLock = new Object();
        private readonly Object StackLock = new Object();
        private TaskControls _AvailableControls = TaskControls.Start;

        private readonly long TaskId;

        private readonly ActionStack Stack = new ActionStack();

        /// <summary>
        /// Starts unsignalled, so a pause waits until a Resume or Stop sets it.
        /// </summary>
        private readonly AutoResetEvent _PauseEvent = new AutoResetEvent(false);
        /// <summary>
        /// These are null until the loop assigns them. A control call needs the matching flag set,
        /// and only the loop sets flags other than Start.
        /// </summary>
        private Action _Pause;
        private Action _Stop;
        private Action<Boolean> _Resume;
        private Boolean _Debug;
        private RequestedState RequestedState;

        //----------------------------------------

        #region IDisposable Support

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
                // Disposing the event while a run is paused on it would leave that wait without a
                // wake-up, so dispose only after the run has ended.
                this.Canceller.Dispose();
                this._PauseEvent.Dispose();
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
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
