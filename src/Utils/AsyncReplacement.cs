namespace TreeLanguage.Utils
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// An action which replaces itself on top of the stack with the action returned by an asynchronous function.
    /// </summary>
    public class AsyncReplacement<T>
        : IStackAction<T>, IAsyncStackAction<T>
    {
        private readonly Func<CancellationToken, TaskContext, Task<IStackAction<T>>> GetReplacement;
        private readonly Boolean Pause;

        /// <summary>
        /// Instantiates this action.
        /// </summary>
        /// <param name="getReplacement">
        /// The asynchronous function which returns an IStackAction to be used as the replacement.
        /// </param>
        /// <param name="source">
        /// The source of the StackMonad task.
        /// </param>
        /// <param name="pause">
        /// Whether to request the task to pause before or after running the action.
        /// </param>
        public AsyncReplacement(Func<CancellationToken, TaskContext, Task<IStackAction<T>>> getReplacement, IStackActionSource source, Boolean pause = false)
        {
            this.GetReplacement = getReplacement;
            this.Source = source;
            // Every run of this action returns this flag. The async loop ignores it.
            this.Pause = pause;
        }

        /// <summary>
        /// The source of the StackMonad task.
        /// </summary>
        public IStackActionSource Source
        {
            get;
        }

        /// <summary>
        /// Executes an action such that it waits only while the action is executed and results are presented allow the TreeTask to continue running.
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
        /// <returns>
        /// Whether to pause the TreeTask after executing this action.
        /// </returns>
        public async
            Task<Boolean>
            RunAsync(ActionStack stack, CancellationToken abortToken, TaskContext taskContext)
        {
            // The stack is not touched until the function completes, so this action stays on top
            // while it waits.
            var replacement = await this.GetReplacement(abortToken, taskContext);
            // This replaces itself in place and keeps the higher-precedence source.
            stack.ReplaceTop(replacement);

            return this.Pause;
        }

        /// <summary>
        /// Unimplemented.
        /// </summary>
        /// <param name="stack">
        /// N/A.
        /// </param>
        /// <param name="abortToken">
        /// N/A.
        /// </param>
        /// <param name="taskContext">
        /// N/A.
        /// </param>
        /// <exception cref="NotImplementedException">
        /// N/A.
        /// </exception>
        public
            Boolean
            Run(ActionStack stack, CancellationToken abortToken, TaskContext taskContext)
        {
            // StackMonadTask calls Run through IStackAction, so placing this action there fails at
            // this line.
            throw new NotImplementedException("This action must run asynchronously.");
        }
    }
}
