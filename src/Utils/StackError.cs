namespace TreeLanguage.Utils
{
    using System;
    using Utilities;

    /// <summary>
    /// An error to be fed back through the monad via IContinuation.ContinueWithError calls.
    /// </summary>
    public class StackError
    {
        /// <summary>
        /// Instantiates this error.
        /// </summary>
        /// <param name="context">
        /// The context containing this error.
        /// </param>
        /// <param name="exception">
        /// The .NET exception which has is being fed through the stack monad.
        /// </param>
        /// <param name="stack">
        /// The state of the stack at the time the error occurred.
        /// </param>
        public StackError(
            TaskContext context,
            Exception exception,
            ILinkedList<StackItem> stack)
        {
            this.Context = context;
            this.Exception = exception;
            // The trail is kept as given and holds the most recently unwound item first.
            this.Stack = stack;
        }

        /// <summary>
        /// Instantiates this error.
        /// </summary>
        /// <param name="context">
        /// The context containing this error.
        /// </param>
        /// <param name="exception">
        /// The .NET exception which has is being fed through the stack monad.
        /// </param>
        public StackError(
            TaskContext context,
            Exception exception)
            : this(
                  context,
                  exception,
                  LinkedList.Empty<StackItem>())
        {
        }

        /// <summary>
        /// The context containing this error.
        /// </summary>
        public readonly
            TaskContext Context;

        /// <summary>
        /// The .NET exception which has is being fed through the stack monad.
        /// </summary>
        public readonly
            Exception Exception;

        /// <summary>
        /// The state of the stack at the time the error occurred.
        /// </summary>
        public readonly
            ILinkedList<StackItem> Stack;

        /// <summary>
        /// The message contained within the .NET exception which has is being fed through the stack monad.
        /// </summary>
        public
            String Message
        {
            get
            {
                // This is null when there is no exception, so it does not throw.
                return this.Exception?.Message;
            }
        }
    }
}
