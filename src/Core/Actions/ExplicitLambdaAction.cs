/*
 * Implements a lambda action backed by a stored thunk that, given a cancellation token, yields the
 * stack action producing its result. The constructor is private, and the nested Completion stack
 * action is the only code shown that builds instances. Completion pops the stack item below it as
 * the origin and hands the new action to the continuation now on top of the stack. Running the
 * action later replaces the current stack work with the thunk, tagged with that origin.
 */
using System;
using System.Threading;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Actions
{
    public sealed class ExplicitLambdaAction<T> : ILambdaAction<T> where T : ILambdaValue
    {
        private readonly Func<CancellationToken, IStackAction<IActionResult<T>>> RunActionThunk;
        private readonly ActionSource Source;

        private ExplicitLambdaAction(Func<CancellationToken, IStackAction<IActionResult<T>>> runActionThunk, StackItem origin)
        {
            this.RunActionThunk = runActionThunk;
            this.Source = new ActionSource(origin);
        }

        public IStackAction<ILiteralValue<String>> Stringify(StringifyOptions options)
        {
            return LambdaValue.Stringify(this, options);
        }

        public IStackAction<IActionResult<T>> GetActionThunk() =>
            StackMonad.Replace(RunActionThunk, Source);

        public sealed class Completion : StackActionBase<ILambdaAction<T>>
        {
            private readonly Func<CancellationToken, IStackAction<IActionResult<T>>> RunActionThunk;

            public Completion(Func<CancellationToken, IStackAction<IActionResult<T>>> runActionThunk)
                : base(null, false) => this.RunActionThunk = runActionThunk;

            protected override void Run(ActionStack stack, CancellationToken abortToken, TaskContext taskContext)
            {
                // The popped item becomes the origin recorded for the action. The item beneath it
                // must hold an IContinuation of the right type, or the cast throws.
                var origin = stack.Pop();
                ((IContinuation<ILambdaAction<T>>)stack.Peek().Action).ContinueWithValue(
                    stack,
                    taskContext,
                        new ExplicitLambdaAction<T>(this.RunActionThunk, origin));
            }
        }
    }
}
