namespace TreeLanguage.Utils
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides a base class for implementing IStackActionBase and IStackActionBaseAsync.
    /// The source contained within this object is left up to the child implementation to set, but the pause preservation is defined here.
    /// </summary>
    public abstract class StackActionBase<T> :
        IStackAction<T>,
        IAsyncStackAction<T>
    {
        private readonly IStackActionSource _Source;
        private readonly Boolean Pause;

        /// <summary>
        /// Provides a base class for implementing IStackActionBase and IStackActionBaseAsync.
        /// </summary>
        /// <param name="source">
        /// The source of the stack task.
        /// </param>
        /// <param name="pause">
        /// Whether to pause after running this instance.
        /// </param>
        public StackActionBase(IStackActionSource source, Boolean pause = false)
        {
            this._Source = source;
            // This flag is fixed for the life of the instance, so every run of this action asks
            // for the same pause.
            this.Pause = pause;
        }

        /// <summary>
        /// The source of the stack task.
        /// </summary>
        public IStackActionSource Source
        {
            get
            {
                return this._Source;
            }
        }

        Boolean IStackAction.Run(ActionStack stack, CancellationToken abortToken, TaskContext taskContext)
        {
            // A true result makes the synchronous task pause and enter debug mode after this step.
            this.Run(stack, abortToken, taskContext);
            return this.Pause;
        }

        Task<Boolean> IAsyncStackAction.RunAsync(ActionStack stack, CancellationToken abortToken, TaskContext taskContext)
        {
            // Run is synchronous, so the async path finishes at once. The async task ignores the
            // flag.
            this.Run(stack, abortToken, taskContext);
            return Task.FromResult(this.Pause);
        }

        /// <summary>
        /// Run the action's main computation.
        /// </summary>
        /// <param name="stack">
        /// The need to use this function is rare, but this allows <see cref="ActionStack"/> functions to be called.
        /// It provides an escape hatch to bypass the results returned by <see cref="IContinuation{T}.ContinueWithValue(ActionStack, TaskContext, T)"/> and <see cref="IContinuation{T}.ContinueWithNull(ActionStack, TaskContext)"/>.
        /// For instance, this would be required if you want to order actions on the stack such that the last action from right-to-left is evaluated first.
        /// Place actions on the stack in the reverse order that you want them evaluated in.
        /// </param>
        /// <param name="abortToken">
        /// A token signalling whether this program is aborting early and has the same underlying object as the TreeTask.CancellationToken.
        /// </param>
        /// <param name="taskContext">
        /// An object containing information provided by the runner about the program.
        /// </param>
        protected
            abstract void Run(ActionStack stack, CancellationToken abortToken, TaskContext taskContext);
    }
}
