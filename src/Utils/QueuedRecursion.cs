namespace TreeLanguage.Utils
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides a safe way to define and call a recursive action.
    /// </summary>
    public class QueuedRecursion
    {
        /// <summary>
        /// Runs a recursive action.
        /// </summary>
        /// <param name="action">
        /// The action to run.
        /// This action should either synchronously call the continuation, or not call it at all.
        /// </param>
        public
            void
            Run(Action action)
        {
            this.Queue.Enqueue(action);

            // A count above 1 means that an outer Run is draining the queue and will run this
            // action later. For example, an action that calls Run twice adds two entries, which
            // run in order after it finishes.
            if (this.Queue.Count > 1) { return; }

            try
            {
                while (this.Queue.Count > 0)
                {
                    // The action stays queued while it runs. Nested calls therefore see a count above
                    // 1 and only queue. It is dequeued only after it has finished.
                    this.Queue.Peek()();
                    this.Queue.Dequeue();
                }
            }
            finally
            {
                // If an action throws, it and the actions queued after it are dropped, so the next
                // Run starts on an empty queue.
                this.Queue.Clear();
            }
        }

        /// <summary>
        /// Provides a continuation for structuring recursive calls.
        /// The type signature does not need to match the signature of the action assigned to <see cref="Run(Action)"/>.
        /// </summary>
        /// <param name="action">
        /// The action to run.
        /// This action should either synchronously call the continuation, or not call it at all.
        /// </param>
        public static
            void
            Run(Action<Action> action)
        {
            // Each top-level call gets its own queue, so separate recursions never share state.
            var recursion = new QueuedRecursion();

            Action continuation = null;

            // The closure refers to the variable, not its initial null, so the continuation it
            // passes on is the assigned delegate.
            continuation = () => recursion.Run(() => action(continuation));

            continuation();
        }

        private readonly Queue<Action> Queue = new Queue<Action>();
    }
}
