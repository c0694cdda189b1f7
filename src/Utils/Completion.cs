namespace TreeLanguage.Utils
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// An action which passes a value to the next IContinuation.ContinueWithValue call.
    /// </summary>
    public class Completion<T>
        : IStackAction<T>,
        IAsyncStackAction<T>
    {
        private readonly T _Value;

        /// <summary>
        /// Instantiates this object.
        /// </summary>
        /// <param name="value">
        /// The value being continued with.
        /// </param>
        /// <param name="source">
        /// The source of the StackMonad task.
        /// </param>
        public Completion(T value, IStackActionSource source = null)
        {
            this._Value = value;
            this.Source = source;
        }

        /// <summary>
        /// The value being continued with.
        /// </summary>
        public T Value
        {
            get
            {
                return this._Value;
            }
        }

        /// <summary>
        /// The source of the StackMonad task.
        /// </summary>
        public IStackActionSource Source
        {
            get;
        }

        /// <summary>
        /// Continues with the value specified in <see cref="Value"/>.
        /// </summary>
        /// <param name="stack">
        /// The <see cref="ActionStack"/> to operate on.
        /// </param>
        /// <param name="abortToken">
        /// A token signalling whether this program is aborting early and has the same underlying object as the TreeTask.CancellationToken.
        /// </param>
        /// <param name="taskContext">
        /// An object containing information provided by the runner about the program.
        /// </param>
        Boolean IStackAction.Run(ActionStack stack, CancellationToken abortToken, TaskContext taskContext)
        {
            // This pops itself before telling the continuation, so the continuation is on top when
            // it receives the value and can pop or replace itself.
            stack.Pop();
            ((IContinuation<T>)stack.Peek().Action).ContinueWithValue(stack, taskContext, this._Value);
            // This never asks to pause.
            return false;
        }

        /// <summary>
        /// Describes the object.
        /// </summary>
        public override
            String ToString()
        {
            // A null value is shown as "NULL" instead of calling ToString on null.
            return "Completion: " + (this._Value == null ? "NULL" : this._Value.ToString());
        }

        /// <summary>
        /// Continues with the value specified in <see cref="Value"/>.
        /// </summary>
        /// <param name="stack">
        /// The <see cref="ActionStack"/> to operate on.
        /// </param>
        /// <param name="abortToken">
        /// A token signalling whether this program is aborting early and has the same underlying object as the TreeTask.CancellationToken.
        /// </param>
        /// <param name="taskContext">
        /// An object containing information provided by the runner about the program.
        /// </param>
        public async
            Task<Boolean>
            RunAsync(ActionStack stack, CancellationToken abortToken, TaskContext taskContext)
        {
            // The same order as the sync path: pop, then continue with the new top.
            stack.Pop();
            // The item below must implement IAsyncContinuation<T>.
            await ((IAsyncContinuation<T>)stack.Peek().Action).ContinueWithValueAsync(stack, taskContext, this._Value);
            return false;
        }
    }
}
