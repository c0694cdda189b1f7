namespace TreeLanguage.Utils
{
    using System;

    /// <summary>
    /// Signals an error that occurred during stack monad execution.
    /// </summary>
    public class StackMonadException
        : Exception
    {
        /// <summary>
        /// Represents a stack monad error that happened during execution.
        /// </summary>
        public readonly
            StackError StackError;

        /// <summary>
        /// The C# exception being thrown.
        /// </summary>
        public
            Exception Exception
        {
            get
            {
                // This reads through the StackError, so it is the same exception object that the
                // error carries.
                return this.StackError.Exception;
            }
        }

        /// <summary>
        /// Instantiates this exception given an error.
        /// </summary>
        /// <param name="error">
        /// The error representing the exception being thrown.
        /// </param>
        public
            StackMonadException(StackError error)
            : base(error.Exception.Message)
        {
            // The whole error is kept, so the stack trail that it gathered while unwinding stays
            // available to whoever catches this.
            this.StackError = error;
        }
    }

    /// <summary>
    /// Signals an error that occurred during stack monad execution.
    /// </summary>
    /// <typeparam name="T">
    /// Represents the type of the return value of the stack monad.
    /// </typeparam>
    public class StackMonadException<T>
        : StackMonadException
    {
        /// <summary>
        /// Instantiates this exception given an error.
        /// </summary>
        /// <param name="error">
        /// The error representing the exception being thrown.
        /// </param>
        public StackMonadException(StackError error)
            : base(error)
        {
        }
    }
}
