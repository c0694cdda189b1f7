/*
 * Exercises the runtime below the REPL. It covers LambdaRunner's asynchronous evaluation with
 * owner tracking, pausing, resuming and stopping; lazy lists and actions that do their work only
 * when run; sequence writing; LogTable layout; and Waiter timing. Prepare compiles a term and
 * prepares it against the built-in environment, and its Thunk is what gets evaluated. Run drives a
 * stack action with a fresh TestContext and returns the error monad, so failures arrive as values
 * to assert on rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TreeLanguage.Core;
using TreeLanguage.Core.Actions;
using TreeLanguage.Core.Cache;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Parsing;
using TreeLanguage.Utils;
using TreeLanguage.Utils.Debug;
using Utilities;
using Xunit;

namespace TreeLanguage.Tests
{
    public class RunnerTests
    {
        private static RunInfo Prepare(string code)
        {
            // Value is read directly, so this helper is only for inputs that compile.
            var term = LambdaCompiler.TryCompileTerm(InternalTermSource.Generator, code).Value;
            return TypeEnvironment.PrepareToRun(BuiltInEnvironment.Instance, term, false);
        }

        private static double Number(ILambdaValue value) => ((ILiteralValue<double>)value).Value;

        private static IErrorMonad<T> Run<T>(IStackAction<T> action) => action.RunUnsafe(new TestContext());

        /// <summary>
        /// Running the outer stack action only yields the action; asking that action for its value
        /// thunk and running it is what performs the action's work.
        /// </summary>
        private static IErrorMonad<T> RunAction<T>(IStackAction<ILambdaAction<T>> action) where T : ILambdaValue
            => Run(action.Continue(a => a.GetActionValueThunk()));

        [Fact]
        public async Task EvaluateAsyncRunsAPreparedTermToItsValue()
        {
            var runner = new LambdaRunner();
            var owners = new List<object>();
            // Records each change of RunnerOwner: it is set to the caller when a run starts and
            // back to null when it ends, giving [this, null].
            runner.PropertyChanged += (sender, e) => { if (e.PropertyName == "RunnerOwner") owners.Add(runner.RunnerOwner); };

            var value = await runner.EvaluateAsync(Prepare("((1 + 2) * 3)").Thunk, this, new TestContext(), false, false);

            Assert.Equal(9, Number(value));
            Assert.Equal(new object[] { this, null }, owners);
        }

        [Fact]
        public async Task EvaluateAsyncThrowsTheFailureOfTheTerm()
        {
            var runner = new LambdaRunner();
            var error = await Assert.ThrowsAnyAsync<Exception>(() => runner.EvaluateAsync(Prepare("(Control.Throw \"bad\")").Thunk, this, new TestContext(), false, false));
            Assert.Equal("bad", error.Message);
            Assert.Null(runner.RunnerOwner);
        }

        [Fact]
        public async Task APausedTermShowsItsStackAndSourcesAndResumesToTheSameValue()
        {
            var runner = new LambdaRunner();
            // RunContinuationsAsynchronously keeps TrySetResult, called from the runner's event
            // handler, from running the test's continuation inline on the runner's thread.
            var paused = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var stackChanges = 0;
            runner.PropertyChanged += (sender, e) =>
            {
                // A pause is detected when Resume becomes one of the available controls.
                if (e.PropertyName == "AvailableControls" && runner.AvailableControls.HasFlag(TaskControls.Resume))
                    paused.TrySetResult(true);
            };
            runner.StackChanged += (sender, e) => Interlocked.Increment(ref stackChanges);

            var evaluation = runner.EvaluateAsync(Prepare("((@Control.Pause \\x.(x + 1)) 2)").Thunk, this, new TestContext(), false, false);
            // The 5-second delay turns a run that never pauses into a failed assertion instead of
            // a hung test.
            Assert.True(await Task.WhenAny(paused.Task, Task.Delay(5000)) == paused.Task, "The run never paused.");

            Assert.Same(this, runner.RunnerOwner);
            Assert.NotEmpty(runner.StackList);
            Assert.NotEmpty(runner.LambdaStackList);
            Assert.Contains(runner.SourceStack.OfType<TermLambdaSource>(), source => source.Text == "application");
            // While the first run is paused, EvaluateAsync from another owner throws.
            Assert.Throws<Exception>(() => runner.EvaluateAsync(Prepare("1").Thunk, new object(), new TestContext(), false, false).GetAwaiter().GetResult());

            runner.Resume();
            // Pause wraps the function \x.(x + 1), which is then applied to 2, so resuming gives
            // 3.
            Assert.Equal(3, Number(await evaluation));
            Assert.True(stackChanges > 0);
        }

        [Fact]
        public async Task StopEndsAPausedRun()
        {
            var runner = new LambdaRunner();
            var paused = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            runner.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "AvailableControls" && runner.AvailableControls.HasFlag(TaskControls.Resume))
                    paused.TrySetResult(true);
            };

            var evaluation = runner.EvaluateAsync(Prepare("(@Control.Pause (1 + 2))").Thunk, this, new TestContext(), false, false);
            Assert.True(await Task.WhenAny(paused.Task, Task.Delay(5000)) == paused.Task, "The run never paused.");

            runner.Stop();
            // After Stop, awaiting the evaluation throws, and the runner's owner is cleared.
            await Assert.ThrowsAnyAsync<Exception>(() => evaluation);
            Assert.Null(runner.RunnerOwner);
        }

        [Fact]
        public void LazyListYieldsItsItemsOnlyWhenRead()
        {
            var built = 0;
            // The factory counts its calls, so the test can show that nothing is built until an
            // item is read.
            var list = new LazyList<ILambdaValue>(StackMonad.Replace(() =>
            {
                built++;
                return Prepare("[1 2]").Thunk.Cast<IListValue<ILambdaValue>>();
            }));
            Assert.Equal(0, built);

            Assert.Equal(1, Number(Run(list.Head).Value));
            // The first Value is the run's result, a boolean value whose own Value is false for
            // the non-empty list.
            Assert.False(Run(list.IsNil).Value.Value);
            Assert.Equal(2, Number(Run(list.Tail.Continue(tail => tail.First)).Value));
            // Reaching the second item through the head/tail pair gives the same 2 as going
            // through Tail.
            Assert.Equal(2, Number(Run(list.Value.Continue(pair => pair.Second).Continue(tail => tail.First)).Value));
            Assert.True(built > 0);
        }

        [Fact]
        public void ActionsGiveTheirValueOnlyWhenRun()
        {
            var runs = 0;
            var action = LambdaAction.Complete<ILambdaValue>(() => { runs++; return new NumberValue(4); });
            // Running just the outer action succeeds without calling the delegate; runs is still
            // 0.
            Assert.True(Run(action).HasValue);
            Assert.Equal(0, runs);

            Assert.Equal(4, Number(RunAction(action).Value));
            Assert.Equal(1, runs);
            Assert.Equal(5, Number(RunAction(LambdaAction.Create<ILambdaValue>(() => StackMonad.Complete<IActionResult<ILambdaValue>>(new ActionResult<ILambdaValue>(new NumberValue(5))))).Value));
            Assert.Equal(6, Number(RunAction(LambdaAction.Unit<ILambdaValue>(Prepare("(2 * 3)").Thunk)).Value));
            // ActionSelect maps the completed 3 to 3 + 4 = 7.
            Assert.Equal(7, Number(RunAction(LambdaAction.Complete<ILambdaValue>(StackMonad.Complete<ILambdaValue>(new NumberValue(3))).ActionSelect(v => (ILambdaValue)new NumberValue(Number(v) + 4))).Value));
        }

        [Fact]
        public void BindFeedsTheValueOfTheLeftActionToTheFunction()
        {
            var function = new LambdaFunction(args => LambdaAction.Complete(args[0].Select(x => (ILambdaValue)new NumberValue(Number(x) * 10))));
            // Bind passes the left action's value 2 to the function, whose action gives 2 * 10 =
            // 20.
            var action = LambdaAction.Bind(LambdaAction.Complete<ILambdaValue>(new NumberValue(2)), StackMonad.Complete<ILambdaValue>(function));
            Assert.Equal(20, Number(RunAction(action).Value));
        }

        [Fact]
        public void ThrowAndFailActionsFailOnlyWhenRun()
        {
            var thrown = LambdaAction.Throw<ILambdaValue>(StackMonad.Complete<ILambdaValue>(new StringValue("bad")));
            // Building the throw action succeeds; the failure "bad" appears only when the action
            // itself is run.
            Assert.True(Run(thrown).HasValue);
            Assert.Equal("bad", RunAction(thrown).Error.Message);

            // FailAction and a ValueAction whose delegate throws both come back as an error value
            // from Run, not as an exception.
            Assert.Equal("worse", Run(new FailAction(new StringValue("worse"))).Error.Message);
            Assert.Equal("worst", Run(new ValueAction<ILambdaValue>(token => throw new LambdaEvaluationException("worst"))).Error.Message);
        }

        [Fact]
        public void TimeAndWaitActionsGiveTheTimeAndWait()
        {
            // DateTime ticks are 100 ns, so ticks / 10000 is milliseconds; TimeAction's value must
            // lie between the readings taken before and after it.
            var before = DateTime.Now.Ticks / 10000D;
            var time = Run(new TimeAction()).Value.Value;
            Assert.InRange(time, before, DateTime.Now.Ticks / 10000D);

            var watch = System.Diagnostics.Stopwatch.StartNew();
            Assert.Same(LambdaVoid.Value, Run(new WaitAction(new NumberValue(50.9))).Value);
            // The wait is 50.9 ms; a lower bound of 45 leaves room for timer precision, and the
            // upper bound only catches a hang.
            Assert.InRange(watch.ElapsedMilliseconds, 45, 5000);
        }

        [Fact]
        public void ASequenceIsWrittenItemByItem()
        {
            // Builds the sequence recursively as completed actions: Sequence(1, 2, 3) is Cons(1,
            // Cons(2, Cons(3, Nil))).
            IStackAction<ILambdaAction<ISequencePair<ILambdaValue>>> Sequence(params double[] items) =>
                LambdaAction.Complete(items.Length == 0
                    ? SequencePair.Nil<ILambdaValue>()
                    : SequencePair.Cons<ILambdaValue>(new NumberValue(items[0]), Sequence(items.Skip(1).ToArray())));

            var context = new TestContext();
            var type = CompositeType.Sequence(StaticEnvironment.BuiltInType(BuiltInTypes.NUM), ExplicitOrigin.Array("SequenceTest"));
            var writer = new ConsoleDataWriter(context, new UniversalListType(UniversalSimpleType.Number), ' ', 1);
            var result = new PlainLambdaToUniversalConverter().ConvertValue(false, Substitutions.Empty, type, Sequence(1, 2, 3).Cast<ILambdaValue>(), writer).RunUnsafe(context);

            Assert.True(result.HasValue, result.HasValue ? "" : result.Error.Message);
            // "Info" and all whitespace are removed, and the tokens are rejoined with single
            // spaces, so only the order of brackets and items is compared.
            Assert.Equal("[ 1 2 3 ]", string.Join(" ", string.Concat(context.Logged).Replace("Info", "").Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)));
        }

        [Fact]
        public void LogTableLaysRowsOutInPaddedColumns()
        {
            var table = new LogTable("Name", "N");
            table.AddRow("x", 10);
            table.AddRow(null, "long");

            // Each column is as wide as its longest cell (4 here) plus a space on each side and
            // left-aligned; a null cell prints blank, and dashed lines follow the header and the
            // last row.
            Assert.Equal(
                " Name | N    \n------|------\n x    | 10   \n      | long \n------|------\n",
                table.Generate().Replace("\r", ""));
            // A row with fewer cells than there are columns throws.
            Assert.Throws<Exception>(() => table.AddRow("only one"));
        }

        [Fact]
        public void WaiterRunsItsCallbackOnceAfterTheWait()
        {
            var waiter = new global::Test.Waiter();
            var calls = 0;
            using (var done = new ManualResetEventSlim())
            {
                waiter.WaitAndCallback(20, () => { Interlocked.Increment(ref calls); done.Set(); });
                Assert.True(waiter.IsWaiting);
                // A second WaitAndCallback while a wait is pending throws.
                Assert.Throws<Exception>(() => waiter.WaitAndCallback(20, () => { }));
                Assert.True(done.Wait(5000));
            }
            Assert.False(waiter.IsWaiting);
            // Precipitate after the callback has already run does not call it again.
            waiter.Precipitate();
            Assert.Equal(1, calls);
        }

        [Fact]
        public void PrecipitateRunsTheCallbackAtOnceAndOnlyOnce()
        {
            var waiter = new global::Test.Waiter();
            var calls = 0;
            // The 60-second wait never elapses during the test; Precipitate runs the callback
            // before returning, as the count right after it shows, and a second call does nothing.
            waiter.WaitAndCallback(60000, () => calls++);
            waiter.Precipitate();
            Assert.Equal(1, calls);
            Assert.False(waiter.IsWaiting);
            waiter.Precipitate();
            Assert.Equal(1, calls);
        }
    }
}
