using System;
using System.Threading;

namespace TreeLanguage.Test
{
    /// <summary>
    /// Executes a callback once after a given time elapses, on a background thread.
    /// </summary>
    public class Waiter
    {
        private Timer  Timer                     = null;
        private Action CallbackFunction            = null;

        /// <summary>
        /// Determines whether the wait is still in progress or not
        /// </summary>
        public bool IsWaiting
        {
            get { return Timer != null; }
        }

        /// <summary>
        /// Begins the wait and the given callback
        /// </summary>
        /// <param name="milliseconds">The time to wait before the callback is called</param>
        /// <param name="callbackFunction">The method to callback once the ms interval has elapsed</param>
        public void WaitAndCallback(int milliseconds, Action callbackFunction)
        {
            // At most one pending wait per instance; starting another before completion throws.
            if (IsWaiting)
                throw new Exception("Already waiting");

            this.CallbackFunction = callbackFunction;
            // Non-positive waits become 1 ms, so the callback always goes through the timer
            // thread; an infinite period means a single shot.
            milliseconds          = milliseconds > 0 ? milliseconds : 1;
            Timer                 = new Timer(this.Timer_Tick, null, milliseconds, Timeout.Infinite);
        }

        /// <summary>
        /// Disposes of the timer
        /// </summary>
        private void KillTimer()
        {
            // The field is taken and cleared in one step, so a tick racing Precipitate cannot
            // dispose a timer twice or find the field already cleared.
            var timer = Interlocked.Exchange(ref this.Timer, null);
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        /// <summary>
        /// Calls the callback function if any
        /// </summary>
        protected void OnCallbackFunction()
        {
            // Taking and clearing the field in one step before the call means a tick racing
            // Precipitate cannot run the action twice.
            var function = Interlocked.Exchange(ref this.CallbackFunction, null);
            if (function != null)
            {
                function();
            }
        }

        /// <summary>
        /// Cleans up the timers/memory and triggers the action
        /// </summary>
        private void Complete()
        {
            // Timer is released first, so IsWaiting reads false inside the callback and a new wait
            // may be started from it.
            KillTimer();
            this.OnCallbackFunction();
        }

        /// <summary>
        /// When the timer ticks, we should shut down and call the callback
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        private void Timer_Tick(object sender)
        {
            this.Complete();
        }

        /// <summary>
        /// Precipitates a wait completion
        /// </summary>
        public void Precipitate()
        {
            // Fires the callback now on the calling thread and stops the timer; a no-op once
            // completed.
            this.Complete();
        }

        /// <summary>
        /// Runs an action once after the given wait
        /// </summary>
        /// <param name="milliseconds">The time to wait before running</param>
        /// <param name="code">The code to execute</param>
        public static void SetInterval(int milliseconds, Action code)
        {
            var waiter = new Waiter();
            waiter.WaitAndCallback(milliseconds, code);
        }
    }
}
