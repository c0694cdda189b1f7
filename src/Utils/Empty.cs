namespace TreeLanguage.Utils
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// An action which passes NULL to the next IContinuation.ContinueWithNull calls.
    /// </summary>
    public class Empty<T>
        : IStackAction<T>,
        IAsyncStackAction<T>
    {
        /// <summary>
        /// The empty singleton.
        /// </summary>
        public static readonly Empty<T> Instance = new Empty<T>(null);

        /// <summary>
        /// Instantiates this class.
        /// </summary>
        /// <param name="source">
        /// The source of the StackMonad task.
        /// </param>
        public Empty(IStackActionSource source)
        {
            this.Source = source;
        }

        /// <summary>
        /// The source of the StackMonad task.
        /// </summary>
        public IStackActionSource Source
        {
            get;
        }

        /// <summary>
        /// Passes NULL to the next IContinuation.ContinueWithNull call.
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
        /// <returns>
        /// Whether to pause the TreeTask after executing this action.
        /// </returns>
        public
            Boolean
            Run(ActionStack stack, CancellationToken abortToken, TaskContext taskContext)
        {
            // This pops itself first, so the continuation is on top when it is told.
            stack.Pop();
            ((IContinuation<T>)stack.Peek().Action).ContinueWithNull(stack, taskContext);

            // Passing null never asks to pause.
            return false;
        }

        /// <summary>
        /// Passes NULL to the next IContinuation.ContinueWithNull call.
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
        /// <returns>
        /// Whether to pause the TreeTask after executing this action.
        /// </returns>
        public async
            Task<Boolean>
            RunAsync(ActionStack stack, CancellationToken abortToken, TaskContext taskContext)
        {
            // The async path follows the same order as Run: pop, then notify the new top.
            stack.Pop();
            // The item below must implement IAsyncContinuation<T>.
            await ((IAsyncContinuation<T>)stack.Peek().Action).ContinueWithNullAsync(stack, taskContext);

            return false;
        }
    }
}
