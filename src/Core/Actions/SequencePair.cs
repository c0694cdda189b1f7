/*
 * Represents lazy sequences as cons cells: an empty Nil singleton, and a Cons cell holding a head
 * value thunk and a tail that is an action yielding the rest of the sequence. Because the tail is
 * an action, later cells are produced only when it is run. The constructors are not public, so
 * cells are built through the SequencePair helpers.
 */
using System;
using TreeLanguage.Core.Runtime;
using Utilities;
using TreeLanguage.Utils;

namespace TreeLanguage.Core.Actions
{
    public class NilSequencePair<T> : ISequencePair<T>
        where T : ILambdaValue
    {
        private NilSequencePair() { }

        IStackAction<ILiteralValue<Boolean>> ILambdaNullable<ILambdaPair<T, ILambdaAction<ISequencePair<T>>>>.IsNil => LambdaStackMonad.Complete(true);
        /// <summary>
        /// Nil has no pair to expose, so Value, First and Second all throw; callers must check
        /// IsNil first.
        /// </summary>
        public IStackAction<ILambdaPair<T, ILambdaAction<ISequencePair<T>>>> Value => throw new InvalidOperationException();
        IStackAction<T> ILambdaPair<T, ILambdaAction<ISequencePair<T>>>.First => throw new InvalidOperationException();
        IStackAction<ILambdaAction<ISequencePair<T>>> ILambdaPair<T, ILambdaAction<ISequencePair<T>>>.Second => throw new InvalidOperationException();

        public IStackAction<ILiteralValue<String>> Stringify(StringifyOptions options)
        {
            return LambdaValue.Stringify(this, options);
        }

        /// <summary>
        /// One shared instance per element type; this is what SequencePair.Nil returns.
        /// </summary>
        public static readonly ISequencePair<T> Instance = new NilSequencePair<T>();
    }

    public class ConsSequencePair<T> : ISequencePair<T>
        where T : ILambdaValue
    {
        private readonly IStackAction<T> _Head;
        private readonly IStackAction<ILambdaAction<ISequencePair<T>>> _Tail;

        IStackAction<ILiteralValue<Boolean>> ILambdaNullable<ILambdaPair<T, ILambdaAction<ISequencePair<T>>>>.IsNil => LambdaStackMonad.Complete(false);
        /// <summary>
        /// A cons cell is its own pair, so Value completes with this cell, and First and Second
        /// return the stored thunks directly.
        /// </summary>
        public IStackAction<ILambdaPair<T, ILambdaAction<ISequencePair<T>>>> Value => StackMonad.Complete(this);
        IStackAction<T> ILambdaPair<T, ILambdaAction<ISequencePair<T>>>.First => _Head;
        IStackAction<ILambdaAction<ISequencePair<T>>> ILambdaPair<T, ILambdaAction<ISequencePair<T>>>.Second => _Tail;

        internal ConsSequencePair(IStackAction<T> head, IStackAction<ILambdaAction<ISequencePair<T>>> tail)
        {
            _Head = head;
            _Tail = tail;
        }

        public IStackAction<ILiteralValue<String>> Stringify(StringifyOptions options)
        {
            return LambdaValue.Stringify(this, options);
        }
    }

    public static class SequencePair
    {
        public static ISequencePair<T> Nil<T>() where T : ILambdaValue => NilSequencePair<T>.Instance;

        public static ISequencePair<T> Cons<T>(IStackAction<T> head, IStackAction<ILambdaAction<ISequencePair<T>>> tail)
            where T : ILambdaValue => new ConsSequencePair<T>(head, tail);

        /// <summary>
        /// Convenience overload that wraps an already computed head in a completed stack action.
        /// </summary>
        public static ISequencePair<T> Cons<T>(T head, IStackAction<ILambdaAction<ISequencePair<T>>> tail)
            where T : ILambdaValue => new ConsSequencePair<T>(StackMonad.Complete(head), tail);
    }
}
