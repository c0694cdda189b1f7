namespace TreeLanguage.Utils
{
    using System;
    using System.Threading;

    /// <summary>
    /// Provides a base class for implementing IStackActionBase and IStackActionBaseAsync.
    /// The source contained within this object is left up to the child implementation to set, but the pause preservation is defined here.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the value returned by the computation.
    /// </typeparam>
    public abstract class ReplacementBase<T>
        : StackActionBase<T>
    {
        /// <summary>
        /// Defines a method to obtain the replacement action.
        /// </summary>
        /// <param name="abortToken">
        /// The cancellation token of the current running task.
        /// </param>
        /// <param name="taskContext">
        /// The context of the current running task.
        /// </param>
        /// <returns>
        /// The new action to perform.
        /// </returns>
        public abstract
            IStackAction<T>
            GetAction(CancellationToken abortToken, TaskContext taskContext);

        //----------------------------------------

        /// <summary>
        /// Instantiates this object replacement action.
        /// </summary>
        /// <param name="source">
        /// The source of the StackMonad task.
        /// </param>
        /// <param name="pause">
        /// Whether to pause after running this instance.
        /// </param>
        public ReplacementBase(IStackActionSource source, Boolean pause = false)
            : base(source, pause)
        {
        }

        /// <summary>
        /// Run the action's main computation.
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
        protected override
            void
            Run(ActionStack stack, CancellationToken abortToken, TaskContext taskContext)
        {
            // This replaces itself in place instead of pushing, so the stack depth stays the same
            // and the continuation below still receives the result.
            stack.ReplaceTop(this.GetAction(abortToken, taskContext));
        }
    }

    /// <summary>
    /// Provides an action which replaces the action on top of the stack with the result of a function evaluated only when the action appears on top of the stack.
    /// This can be used inside of recursive definitions to allow lazy evaluation; without this object then the entire recursive definition would be expanded immediately on instantiation.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the value returned by the computation.
    /// </typeparam>
    public class LazyReplacement<T>
        : ReplacementBase<T>
    {
        private readonly Func<CancellationToken, TaskContext, IStackAction<T>> _GetReplacement;

        internal
            LazyReplacement(
                Func<CancellationToken, TaskContext, IStackAction<T>> getReplacement,
                IStackActionSource source,
                Boolean pause = false)
            : base(source, pause)
        {
            this._GetReplacement = getReplacement;
        }

        /// <summary>
        /// Defines a method to obtain the replacement action.
        /// </summary>
        /// <param name="abortToken">
        /// The cancellation token of the current running task.
        /// </param>
        /// <param name="taskContext">
        /// The context of the current running task.
        /// </param>
        /// <returns>
        /// The new action to perform.
        /// </returns>
        public override
            IStackAction<T>
            GetAction(CancellationToken abortToken, TaskContext taskContext)
        {
            // This is called only when the action is run, which is what delays expanding recursive
            // definitions.
            return this._GetReplacement(abortToken, taskContext);
        }
    }

    /// <summary>
    /// Provides an action which replaces the action on top of the stack with an action given at construction.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the value returned by the computation.
    /// </typeparam>
    public class EagerReplacement<T>
        : ReplacementBase<T>
    {
        private readonly IStackAction<T> _Replacement;

        internal
            EagerReplacement(
                IStackAction<T> replacement,
                IStackActionSource source,
                Boolean pause = false)
            : base(source, pause)
        {
            this._Replacement = replacement;
        }

        /// <summary>
        /// Defines a method to obtain the replacement action.
        /// </summary>
        /// <param name="abortToken">
        /// The cancellation token of the current running task.
        /// </param>
        /// <param name="taskContext">
        /// The context of the current running task.
        /// </param>
        /// <returns>
        /// The new action to perform.
        /// </returns>
        public override
            IStackAction<T>
            GetAction(CancellationToken abortToken, TaskContext taskContext)
        {
            return this._Replacement;
        }
    }
}
