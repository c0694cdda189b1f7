using System;
using System.Threading;

namespace Test
{
    /// <summary>
    /// Executes a callback after a given time elapses; intended for lonely timing cases.
    ///
    /// This class exists in order to provide a convenient way to execute code after a specified time period. It's intended
    /// to be used generally for code that is simple, contained and only needs to execute once, as a single-shot codeblock
    /// launcher.  It always executes on a background thread, and frequently causes problems if allowed to run UI-oriented code.
    ///
    /// ***This usually shouldn't be used to execute UI code.***
    /// </summary>
    public class Waiter
    {
        private Action CallbackFunction            = null;
        private Timer  Timer                     = null;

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
            // Only one wait may be pending per instance; a second call before completion throws
            // instead of replacing the callback.
            if (IsWaiting)
                throw new Exception("Already waiting");

            this.CallbackFunction = callbackFunction;
            // Non-positive waits are raised to 1 ms, so a zero or negative value still fires
            // through the timer thread rather than running inline; an infinite period makes the
            // timer fire once and never repeat.
            Timer                 = new Timer(this.Timer_Tick, null, milliseconds > 0 ? milliseconds : 1, Timeout.Infinite);
        }

        /// <summary>
        /// Diposes of the timer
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
            // The callback field is taken and cleared in one step before invoking, so a second
            // Complete (timer tick racing Precipitate) finds nothing to run and the action fires at
            // most once.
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
            // The timer is disposed before the callback runs, so IsWaiting is already false inside
            // the callback and it may start a new wait on this same instance.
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
            // Runs the callback immediately on the caller's thread and cancels the pending timer;
            // calling it after completion does nothing.
            this.Complete();
        }

        /// <summary>
        /// Runs an action once after the given wait
        /// </summary>
        /// <param name="milliseconds">The time to wait before running</param>
        /// <param name="code">The code to execute</param>
        public static void SetInterval(int milliseconds, Action code)
        {
            // The waiter is not kept in any field; the Timer it creates is what keeps the callback
            // pending until it fires.
            var waiter = new Waiter();
            waiter.WaitAndCallback(milliseconds, code);
        }
    }
}
