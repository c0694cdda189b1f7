namespace TreeLanguage.Utils
{
    using System;
    using System.Threading;

    /// <summary>
    /// Disables the synchronization object on construction and then takes the lock again on destruction.
    /// This class is intended to be used in a using block.
    /// </summary>
    public class Unlock
        : IDisposable
    {
        private readonly Object Obj;

        /// <summary>
        /// Unlocks the synchronization object on construction.
        /// </summary>
        /// <param name="obj">
        /// The synchronization object to use.
        /// </param>
        public Unlock(Object obj)
        {
            this.Obj = obj;
            // Monitor.Exit throws SynchronizationLockException if the current thread does not own
            // the lock. If the lock was entered more than once, one Exit does not free it.
            Monitor.Exit(this.Obj);
        }

        /// <summary>
        /// Takes the lock on destruction.
        /// </summary>
        public
            void
            Dispose()
        {
            // This blocks until the lock is free, so the code after the using block always runs
            // with the lock held again.
            Monitor.Enter(this.Obj);
        }
    }
}
