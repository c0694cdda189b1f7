/*
 * Presents an indexed source of pending actions as a lambda list whose items are IStackAction
 * values that are not run when the list is walked. As in LambdaCountable, each Tail is a new view
 * with Offset one higher over the same source instead of a copy, and Count, indexing and
 * enumeration are shifted by Offset. Enumeration yields the actions themselves, not their results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Runtime
{
    public class LazyLambdaCountable<T> : LambdaListBase<T>, ICountable<IStackAction<T>> where T : ILambdaValue
    {
        readonly ICountable<IStackAction<T>> _Source;
        readonly int Offset;

        public new IStackAction<T> this[int index]
        {
            // No range check here; ItemAt checks both ends before indexing.
            get { return _Source[Offset + index]; }
        }

        public int Count
        {
            get
            {
                return _Source.Count
                    - Offset;
            }
        }

        public override IStackAction<T> Head
        {
            // The indexer call is deferred into StackMonad.Try.
            get { return StackMonad.Try(() => this[0]); }
        }

        public override IStackAction<IListValue<T>> Tail
        {
            get
            {
                // On an empty view Offset + 1 exceeds the source count, so the constructor throws
                // inside the CompleteOrFail delegate.
                return StackMonad.CompleteOrFail(() =>
                   new LazyLambdaCountable<T>(_Source, Offset + 1));
            }
        }

        public override IStackAction<ILiteralValue<bool>> IsNil
        {
            get { return LambdaStackMonad.Complete(Offset >= _Source.Count); }
        }

        public override IStackAction<ILambdaPair<T, IListValue<T>>> Value
        {
            get { return StackMonad.Complete(this); }
        }

        public LazyLambdaCountable(ICountable<IStackAction<T>> source, int offset = 0)
        {
            // An offset equal to the source count is allowed and gives an empty view: source 3,
            // offset 3 gives Count 0 and IsNil true.
            if (offset > source.Count)
            {
                throw new System.IndexOutOfRangeException();
            }

            _Source = source;
            Offset = offset;
        }

        /// <summary>
        /// Returns the item's own action after checking both ends, so the item is evaluated only
        /// when the caller runs it.
        /// </summary>
        public override IStackAction<T> ItemAt(int index)
        {
            if (index < 0
                || index >= this.Count)
            {
                return StackMonad.Fail<T>(new System.IndexOutOfRangeException());
            }

            return this[index];
        }

        public override IStackAction<ILiteralValue<double>> Length(int zero)
        {
            return StackMonad.Complete<ILiteralValue<double>>(NumberValue.Create(this.Count + zero));
        }

        public new IEnumerator<IStackAction<T>> GetEnumerator()
        {
            return _Source.Segment(Offset).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
