namespace TreeLanguage.Utils
{
    using System;

    /// <summary>
    /// A class which allows you to safely define recursion using actions.
    /// The typical definition and call of a recursive action will silently break with non-referentially transparent actions. This class provides an alternative.
    /// </summary>
    public class SafeRecursiveAction
    {
        private Action _PendingAction;
        private Boolean _Running;

        /// <summary>
        /// Runs the action.
        /// </summary>
        /// <param name="action">
        /// The action to run.
        /// </param>
        public
            void
            Run(Action action)
        {
            // At most one action can be pending. A second nested call before the first has been
            // taken throws, so each action may schedule at most one follow-up.
            if (this._PendingAction != null)
            {
                throw new InvalidOperationException("_PendingAction already assigned.");
            }

            this._PendingAction = action;
            // This is a nested call. The outer loop will pick up the action, which keeps the call
            // stack flat.
            if (this._Running)
            {
                return;
            }

            this._Running = true;

            try
            {
                while (this._PendingAction != null)
                {
                    var action2 = this._PendingAction;
                    // The slot is cleared before the call, so the action can schedule its successor.
                    this._PendingAction = null;
                    action2();
                }
            }
            finally
            {
                // If an action throws, its pending successor is dropped and the instance is left
                // ready for the next Run.
                this._PendingAction = null;
                this._Running = false;
            }
        }
    }
}
