/*
 * Provides stack replacements that compute a value synchronously. ValueActionBase calls the
 * subclass's Run and turns its result into a completed action. A LambdaEvaluationException becomes
 * a failed action, while other exception types still propagate. The subclasses cover a delegate,
 * the current time, a cancellable wait and a fixed failure message.
 */
using System;
using System.Threading;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Actions
{
    public abstract class ValueActionBase<T> : ReplacementBase<T>
        where T : ILambdaValue
    {
        public ValueActionBase(String text = null) : base(null, false) { }

        public abstract T Run(CancellationToken abortToken);

        public override IStackAction<T> GetAction(CancellationToken abortToken, TaskContext taskContext)
        {
            try
            {
                return StackMonad.Complete(Run(abortToken));
            }
            catch (LambdaEvaluationException exception)
            {
                return StackMonad.Fail<T>(exception);
            }
        }
    }

    public class ValueAction<T> : ValueActionBase<T>
        where T : ILambdaValue
    {
        private readonly Func<CancellationToken, T> _Run;

        public ValueAction(Func<CancellationToken, T> run) : base(null) => _Run = run;

        public override T Run(CancellationToken abortToken) => _Run(abortToken);
    }

    public class TimeAction : ValueActionBase<ILiteralValue<double>>
    {
        public TimeAction() : base("TimeAction") { }

        /// <summary>
        /// Milliseconds since DateTime's epoch in local time, as a double. Ticks are 100 ns, so
        /// dividing by TicksPerMillisecond (10,000) turns, for example, 25,000 ticks into 2.5.
        /// </summary>
        public override ILiteralValue<double> Run(CancellationToken abortToken) =>
            new NumberValue(DateTime.Now.Ticks / (double)TimeSpan.TicksPerMillisecond);
    }

    public class WaitAction : ValueActionBase<LambdaVoid>
    {
        private readonly Int32 Milliseconds;

        /// <summary>
        /// The Int32 cast truncates toward zero, so 1500.9 becomes 1500.
        /// </summary>
        public WaitAction(ILiteralValue<double> milliseconds) : base("WaitAction : " + milliseconds) =>
            Milliseconds = (Int32)milliseconds.Value;

        /// <summary>
        /// Blocks the thread until the time elapses or abortToken is cancelled, because the
        /// registration sets the event. In both cases it returns Void rather than throwing on
        /// cancellation.
        /// </summary>
        public override LambdaVoid Run(CancellationToken abortToken)
        {
            using (var reset = new AutoResetEvent(false))
            using (var registration = abortToken.Register(() => reset.Set()))
            {
                reset.WaitOne(this.Milliseconds);
                return LambdaVoid.Value;
            }
        }
    }

    public class FailAction : ReplacementBase<ILambdaValue>
    {
        private readonly ILiteralValue<String> Message;

        public FailAction(ILiteralValue<String> message) : base(null, false) => Message = message;

        /// <summary>
        /// Always yields a failed action carrying the message, without running anything.
        /// </summary>
        public override IStackAction<ILambdaValue> GetAction(CancellationToken abortToken, TaskContext taskContext) =>
            StackMonad.Fail<ILambdaValue>(new LambdaEvaluationException(Message.Value));
    }
}
