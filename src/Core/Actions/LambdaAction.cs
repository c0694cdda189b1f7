/*
 * Static combinators for building and chaining lambda actions, which are deferred computations
 * rather than plain values. Every action built here goes through Create, which pushes an
 * ExplicitLambdaAction.Completion; the Complete overloads first wrap a value, thunk or function as
 * an action result via MakeGetActionThunk. ActionBind and the helpers built on it compose actions
 * without running them: the composed thunk runs the first action, feeds its value to the next
 * step, then runs the action that step returns. Bind, Throw and GetActionValue adapt these for
 * untyped ILambdaValue thunks.
 */
using System;
using System.Threading;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Actions
{
    public static class LambdaAction
    {
        /// <summary>
        /// Runs the action and unwraps the result, yielding only its value.
        /// </summary>
        public static IStackAction<T> GetActionValueThunk<T>(this ILambdaAction<T> action) where T : ILambdaValue =>
            action.GetActionThunk().Select((actionResult) => actionResult.Value);

        /// <summary>
        /// Nothing runs when the composed action is created. When its thunk runs, the first action
        /// executes, func picks the next action from that value, and the next action's thunk
        /// supplies the final result.
        /// </summary>
        public static IStackAction<ILambdaAction<T>> ActionBind<S, T>(this IStackAction<ILambdaAction<S>> actionThunk, Func<S, IStackAction<ILambdaAction<T>>> func)
            where S : ILambdaValue
            where T : ILambdaValue
            =>
            actionThunk.Continue(
                (action) =>
                    LambdaAction.Create<T>(
                        (abortToken) =>
                            action.GetActionThunk()
                                .Continue(
                                    (actionResult) =>
                                        func(actionResult.Value)
                                            .Continue((nextAction) => nextAction.GetActionThunk()))));

        /// <summary>
        /// Maps the eventual value by binding to an action that simply completes with func's
        /// output.
        /// </summary>
        public static IStackAction<ILambdaAction<T>> ActionSelect<S, T>(this IStackAction<ILambdaAction<S>> actionThunk, Func<S, T> func)
            where S : ILambdaValue
            where T : ILambdaValue
            =>
            actionThunk.ActionBind((val) => LambdaAction.Complete(func(val)));

        /// <summary>
        /// The cast happens when the action runs, so a value of the wrong type fails then, not when
        /// this combinator is called.
        /// </summary>
        public static IStackAction<ILambdaAction<T>> ActionCast<T>(this IStackAction<ILambdaAction<ILambdaValue>> actionThunk)
            where T : ILambdaValue
            =>
            actionThunk.ActionSelect((val) => (T)val);

        public static IStackAction<ILambdaAction<T>> Create<T>(Func<CancellationToken, IStackAction<IActionResult<T>>> func)
            where T : ILambdaValue
            =>
            new ExplicitLambdaAction<T>.Completion(func);

        public static IStackAction<ILambdaAction<T>> Create<T>(Func<IStackAction<IActionResult<T>>> func)
            where T : ILambdaValue
            =>
            new ExplicitLambdaAction<T>.Completion((abortToken) => func());

        /// <summary>
        /// Adapts a value thunk to the token-taking shape that Create needs; the token goes unused
        /// because valueThunk is already fixed.
        /// </summary>
        private static Func<CancellationToken, IStackAction<IActionResult<T>>> MakeGetActionThunk<T>(IStackAction<T> valueThunk)
            where T : ILambdaValue
            =>
            (abortToken) => valueThunk.Select((value) => new ActionResult<T>(value));

        public static IStackAction<ILambdaAction<T>> Complete<T>(Func<CancellationToken, IStackAction<T>> getRunActionThunk)
            where T : ILambdaValue
            =>
            Create(
                MakeGetActionThunk(StackMonad.Replace(getRunActionThunk)));

        public static IStackAction<ILambdaAction<T>> Complete<T>(Func<IStackAction<T>> getRunActionThunk)
            where T : ILambdaValue
            =>
            Create(
                MakeGetActionThunk(StackMonad.Replace(getRunActionThunk)));

        /// <summary>
        /// The same runActionThunk object is reused each time the resulting action runs.
        /// </summary>
        public static IStackAction<ILambdaAction<T>> Complete<T>(IStackAction<T> runActionThunk)
            where T : ILambdaValue
            =>
            Create(
                MakeGetActionThunk(runActionThunk));

        public static IStackAction<ILambdaAction<T>> Complete<T>(T value)
            where T : ILambdaValue =>
            Complete(StackMonad.Complete(value));

        /// <summary>
        /// Wrapping run in a ValueAction turns a LambdaEvaluationException it throws into a failed
        /// result instead of letting it escape.
        /// </summary>
        public static IStackAction<ILambdaAction<T>> Complete<T>(Func<CancellationToken, T> run)
            where T : ILambdaValue
            =>
                Create(
                    MakeGetActionThunk(new ValueAction<T>(run)));

        public static IStackAction<ILambdaAction<T>> Complete<T>(Func<T> run)
            where T : ILambdaValue
            =>
                Create(
                    MakeGetActionThunk(new ValueAction<T>((abortToken) => run())));

        /// <summary>
        /// Evaluates argThunk first, then wraps its value in an already completed action.
        /// </summary>
        public static IStackAction<ILambdaAction<T>> Unit<T>(IStackAction<T> argThunk)
            where T : ILambdaValue
            =>
                argThunk.Continue((arg) => LambdaAction.Complete(arg));

        /// <summary>
        /// functionThunk is evaluated first and leftThunk is then treated as an action. The
        /// resulting action, when run, applies the function to the left action's value and runs the
        /// action the function returns. The function must be an ILambdaFunction and its result an
        /// action, or the casts fail.
        /// </summary>
        public static IStackAction<ILambdaAction<ILambdaValue>> Bind(IStackAction<ILambdaValue> leftThunk, IStackAction<ILambdaValue> functionThunk) =>
            functionThunk.Continue(
                (function) =>
                    leftThunk.Cast<ILambdaAction<ILambdaValue>>().ActionBind((val) =>
                        ((ILambdaFunction)function).ApplyToSingle(val).Cast<ILambdaAction<ILambdaValue>>()));

        /// <summary>
        /// Evaluates errorThunk to a string literal and returns an action whose run fails with a
        /// LambdaEvaluationException carrying that message; building the action does not fail.
        /// </summary>
        public static IStackAction<ILambdaAction<T>> Throw<T>(IStackAction<T> errorThunk)
            where T : ILambdaValue =>
                errorThunk.Continue((message) => Complete(StackMonad.Fail<T>(new LambdaEvaluationException(((ILiteralValue<String>)message).Value))));

        /// <summary>
        /// Evaluates thunk, which must yield an action, then runs that action to obtain its value;
        /// the internal source labels this step.
        /// </summary>
        public static IStackAction<ILambdaValue> GetActionValue(IStackAction<ILambdaValue> thunk) =>
            thunk.CastContinue<ILambdaValue, ILambdaAction<ILambdaValue>>((action) => action.GetActionValueThunk(), new InternalStackActionSource("GetActionValue"));
    }
}
