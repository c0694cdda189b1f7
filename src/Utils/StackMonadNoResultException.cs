namespace TreeLanguage.Utils
{
    using System;

    /// <summary>
    /// Signals the situation where the stack monad never delivers a result.
    /// </summary>
    public class StackMonadNoResultException :
        Exception
    {
        /// <summary>
        /// Instantiates this exception.
        /// </summary>
        public StackMonadNoResultException()
            : base("Execution ended with no result.")
        {
        }
    }
}
