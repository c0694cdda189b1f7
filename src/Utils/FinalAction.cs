namespace TreeLanguage.Utils
{
    using System.Threading;
    using System.Threading.Tasks;
    using Utilities;

    /// <summary>
    /// The bottom action of the stack, which pushes the starting action and records the result of the monad.
    /// </summary>
    /// <typeparam name="T">
    /// The type returned by the monad.
    /// </typeparam>
    public class FinalAction<T> :
        StackActionBase<T>,
        IContinuation<T>,
        IAsyncContinuation<T>
    {
        /// <summary>
        /// The action to push on the first evaluation. It is held here because this object sits at
        /// the bottom of the stack.
        /// </summary>
        private readonly IStackAction<T> Start;

        /// <summary>
        /// The result of the monad execution.
        /// </summary>
        public IErrorMonad<T> Result
        {
            get;
            private set;
        }

        /// <summary>
        /// Instantiates this action.
        /// </summary>
        /// <param name="start">
        /// The action to be evaluated first.
        /// </param>
        public FinalAction(IStackAction<T> start) :
            base(null)
        {
            this.Start = start;
            // The result starts as an error, so a run that ends without delivering a value, or
            // delivers only null, reports that no result was produced.
            this.Result = ErrorMonad.Error<T>(new StackMonadNoResultException());
        }

        public
            void
            ContinueWithValue(ActionStack stack, TaskContext taskContext, T value)
        {
            // Popping the final action leaves the stack empty, which is what ends the run loop.
            stack.Pop();
            this.Result = ErrorMonad.Unit<T>(value);
        }

        public
            void
            ContinueWithError(ActionStack stack, TaskContext taskContext, StackError error)
        {
            stack.Pop();
            // The stack error is wrapped in an exception so that the caller receives it through
            // the error monad.
            this.Result = ErrorMonad.Error<T>(new StackMonadException<T>(error));
        }

        public
            void
            ContinueWithNull(ActionStack stack, TaskContext taskContext)
        {
            // A null continuation leaves the default no-result error in place.
            stack.Pop();
        }

        public
            Task
            ContinueWithValueAsync(ActionStack stack, TaskContext taskContext, T value)
        {
            stack.Pop();
            this.Result = ErrorMonad.Unit<T>(value);
            return
                Task.CompletedTask;
        }

        public
            Task
            ContinueWithErrorAsync(ActionStack stack, TaskContext taskContext, StackError error)
        {
            stack.Pop();
            this.Result = ErrorMonad.Error<T>(new StackMonadException<T>(error));
            return
                Task.CompletedTask;
        }

        public
            Task
            ContinueWithNullAsync(ActionStack stack, TaskContext taskContext)
        {
            stack.Pop();
            return
                Task.CompletedTask;
        }

        protected override
            void
            Run(ActionStack stack, CancellationToken abortToken, TaskContext taskContext)
        {
            // The start action is pushed above this action without popping this one. This action
            // then stays at the bottom to receive the program's value, error or null.
            stack.Push(this.Start);
        }
    }
}
