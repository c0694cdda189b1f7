/*
 * Wraps a host delegate as a callable function value and adds extension overloads for calling any
 * ILambdaFunction with different argument shapes. LambdaFunction.ApplyTo hands the argument
 * actions straight to the delegate. The helpers convert arrays or already evaluated values into
 * the ICountable of actions that ApplyTo expects.
 */
using System;
using Utilities;
using TreeLanguage.Utils;
using TreeLanguage.Core.LambdaEnvironment;

namespace TreeLanguage.Core.Runtime
{
    public class LambdaFunction : ILambdaFunction
    {
        private readonly Func<ICountable<IStackAction<ILambdaValue>>, IStackAction<ILambdaValue>>
            _ApplyFunc;

        public LambdaFunction(Func<ICountable<IStackAction<ILambdaValue>>, IStackAction<ILambdaValue>> applyFunc)
        {
            _ApplyFunc = applyFunc;
        }

        public IStackAction<ILambdaValue> ApplyTo(ICountable<IStackAction<ILambdaValue>> arguments)
        {
            return _ApplyFunc(arguments);
        }

        public IStackAction<ILiteralValue<string>> Stringify(StringifyOptions options)
        {
            // With no ToString override, this yields the default object text for the type.
            return LambdaValue.Stringify(this, options);
        }
    }

    public static class LambdaFunctionHelpers
    {
        public static IStackAction<ILambdaValue> ApplyTo(this ILambdaFunction function,
            params IStackAction<ILambdaValue>[] args)
        {
            return function.ApplyTo(args.AsCountable());
        }

        public static IStackAction<ILambdaValue> ApplyTo(this ILambdaFunction function,
            ICountable<ILambdaValue> args)
        {
            // Each ready value is wrapped in a completed action, so the callee sees the same shape
            // as it does for unevaluated arguments.
            return function.ApplyTo(args.SelectEager(arg => StackMonad.Complete<ILambdaValue>(arg)));
        }

        public static IStackAction<ILambdaValue> ApplyTo(this ILambdaFunction function,
            params ILambdaValue[] args)
        {
            return function.ApplyTo(args.AsCountable());
        }

        public static IStackAction<ILambdaValue> Apply(this ILambdaFunction function)
        {
            // Calls with an empty argument list; an AbstractionValue then runs its body in its
            // captured scope.
            return function.ApplyTo(Countable.Empty<IStackAction<ILambdaValue>>());
        }

        public static IStackAction<ILambdaValue> ApplyToSingle(this ILambdaFunction function,
            ILambdaValue value)
        {
            return function.ApplyTo(Countable.Unit(StackMonad.Complete<ILambdaValue>(value)));
        }
    }
}
