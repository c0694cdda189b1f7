/*
 * Provides shorthand constructors and extension methods over StackMonad for actions whose result
 * is a lambda value. The Complete overloads wrap a CLR double, string or bool into NumberValue,
 * StringValue or BooleanValue. The Cast, Continue and Select helpers cast an action's result to a
 * chosen lambda value type or to ILiteralValue<T>, then chain a follow-up action. The list
 * overloads do the same over a sequence of actions through ListCastContinue.
 */
using System;
using System.Collections.Generic;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core
{
    public static class LambdaStackMonad
    {
        /// <summary>
        /// Void is a property, so each read builds a new completed action around the shared
        /// LambdaVoid.Value.
        /// </summary>
        public static IStackAction<LambdaVoid> Void { get { return StackMonad.Complete(LambdaVoid.Value); } }

        public static IStackAction<NumberValue> Complete(double value, IStackActionSource source = null)
        {
            return StackMonad.Complete<NumberValue>(new NumberValue(value), source);
        }

        public static IStackAction<StringValue> Complete(string value, IStackActionSource source = null)
        {
            return StackMonad.Complete<StringValue>(new StringValue(value), source);
        }

        public static IStackAction<BooleanValue> Complete(bool value, IStackActionSource source = null)
        {
            return StackMonad.Complete<BooleanValue>(new BooleanValue(value), source);
        }

        /// <summary>
        /// The result is typed as plain ILambdaValue rather than a specific value class, so it fits
        /// chains that expect the general value type.
        /// </summary>
        public static IStackAction<ILambdaValue> CompleteInternal<T>(T value)
        {
            return StackMonad.Complete((ILambdaValue)LambdaValue.CreateInternal(value));
        }

        public static IStackAction<ILambdaValue> Fail(Exception exception, IStackActionSource source = null)
        {
            return StackMonad.Fail<ILambdaValue>(exception, source);
        }

        public static IStackAction<ILambdaValue> Empty(IStackActionSource source = null)
        {
            return StackMonad.Empty<ILambdaValue>(source);
        }

        /// <summary>
        /// Casts the result to ILiteralValue&lt;T&gt; and unwraps its CLR value; how a result of
        /// another type is handled is left to Cast.
        /// </summary>
        public static IStackAction<T> GetLiteralValue<T>(this IStackAction<ILambdaValue> source)
        {
            return source.Cast<ILiteralValue<T>>().Select(v => v.Value);
        }

        public static IStackAction<ILambdaValue> CastContinue<T>(this IStackAction<ILambdaValue> source, Func<T, IStackAction<ILambdaValue>> selector)
            where T : ILambdaValue
        {
            return source.CastContinue(selector, null);
        }

        public static IStackAction<ILambdaValue> CastSelect<T>(this IStackAction<ILambdaValue> source, Func<T, ILambdaValue> selector)
            where T : ILambdaValue
        {
            // A select expressed as a continue: the selector's value is wrapped in an already
            // completed action, so no further stack work is queued.
            return source.CastContinue<T>(v => StackMonad.Complete(selector(v)));
        }

        public static IStackAction<ILambdaValue> ContinueAsLiteral<S>(this IStackAction<ILambdaValue> source, Func<S, IStackAction<ILambdaValue>> selector)
        {
            return source.CastContinue<ILiteralValue<S>>(val => selector(val.Value));
        }

        public static IStackAction<ILambdaValue> SelectAsLiteral<S>(this IStackAction<ILambdaValue> source, Func<S, ILambdaValue> selector)
        {
            return source.CastContinue<ILiteralValue<S>>(val => StackMonad.Complete(selector(val.Value)));
        }

        public static IStackAction<ILambdaValue> Continue<T>(this IEnumerable<IStackAction<ILambdaValue>> source, Func<ILinkedList<T>, IStackAction<ILambdaValue>> selector)
            where T : ILambdaValue
        {
            return source.ListCastContinue(selector, null);
        }

        public static IStackAction<ILambdaValue> ContinueAsLiteral<T>(this IEnumerable<IStackAction<ILambdaValue>> source, Func<ILinkedList<T>, IStackAction<ILambdaValue>> selector)
        {
            // The cast list of literals is mapped to their raw values before the selector sees it,
            // so the selector works on plain T values instead of literal wrappers.
            return source.ListCastContinue<ILambdaValue, ILiteralValue<T>>(literals => selector(literals.Select(literal => literal.Value)), null);
        }
    }
}
