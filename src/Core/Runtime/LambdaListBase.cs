/*
 * Supplies shared behavior for list nodes: subclasses provide Head, Tail, IsNil and Value, and the
 * methods here walk the list by recursing into the tail action of each node. The conversions first
 * force the whole list into a linked list, then stringify, copy or enumerate it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Runtime
{
    public abstract class LambdaListBase<T> : IListValue<T>
        where T : ILambdaValue
    {
        protected LambdaListBase() { }

        public abstract IStackAction<T> Head { get; }

        public abstract IStackAction<IListValue<T>> Tail { get; }

        public abstract IStackAction<ILiteralValue<bool>> IsNil { get; }

        public abstract IStackAction<ILambdaPair<T, IListValue<T>>> Value { get; }

        #region ILambdaPair<T, IListValue<T>>

        IStackAction<T> ILambdaPair<T, IListValue<T>>.First => Head;

        IStackAction<IListValue<T>> ILambdaPair<T, IListValue<T>>.Second => Tail;

        #endregion

        #region ILambdaValue

        /// <summary>
        /// Stringifies each element, combines the per-element actions into one with Sequence, then
        /// joins the strings with StringifyValues.
        /// </summary>
        public virtual IStackAction<ILiteralValue<string>> Stringify(StringifyOptions options)
        {
            return ToLinkedList().Continue(ll => ll
                .Select(val => val.Stringify(options))
                .Sequence()
                .Continue(ListValue.StringifyValues)
            );
        }

        #endregion

        #region IListValue<T>

        /// <summary>
        /// Recurses into the tail, lowering the index by one per node, so index 2 returns the head
        /// of the third node. A zero or negative index returns the current head, and the action
        /// passed for the empty case fails with Index out of range.
        /// </summary>
        public virtual IStackAction<T> ItemAt(int index)
        {
            return ListValue.ReadList(this,
                (head, tail) => index > 0 ? tail.ItemAt(index - 1) : StackMonad.Complete(head),
                StackMonad.Replace(() => StackMonad.Fail<T>(new Exception("Index out of range.")))
            );
        }

        /// <summary>
        /// The argument is an accumulator added to the count: Length(0) on a three-element list
        /// calls Length(1), Length(2) and Length(3) on the tails, and the empty node completes with
        /// 3.
        /// </summary>
        public virtual IStackAction<ILiteralValue<double>> Length(int zero)
        {
            return ListValue.ReadList(this,
                (head, tail) => tail.Length(zero + 1),
                StackMonad.Complete(new NumberValue(zero) as ILiteralValue<double>)
            );
        }

        /// <summary>
        /// Forces the list in order: checks IsNil, runs Head, then Tail, then converts the tail
        /// before consing the head onto it, so each head and tail action runs once in this
        /// traversal.
        /// </summary>
        public virtual IStackAction<ILambdaLinkedList<T>> ToLinkedList()
        {
            return IsNil.Continue((ILiteralValue<bool> isNil) =>
                isNil.Value
                ? StackMonad.Complete(ListValue.Empty<T>())
                : Head.Continue((T head) =>
                    Tail.Continue((IListValue<T> tail) =>
                        tail.ToLinkedList().Continue((ILambdaLinkedList<T> _tail) =>
                            StackMonad.Complete(ListValue.Cons(head, _tail))
                        )
                    )
                )
            );
        }

        public virtual IStackAction<ILambdaCountable<T>> ToCountable()
        {
            return ToLinkedList().Continue((ILambdaLinkedList<T> ll) =>
                StackMonad.Replace((CancellationToken abortToken) =>
                {
                    var list = new List<T>();

                    foreach (var item in ll)
                    {
                        // Checked before each copy; on cancellation the partial copy is dropped
                        // and an empty action is returned.
                        if (abortToken.IsCancellationRequested)
                            return StackMonad.Empty<ILambdaCountable<T>>();

                        // Eagerly evaluate.
                        list.Add(item);
                    }

                    return StackMonad.Complete(list.AsCountable().ToCountableLambda());
                })
            );
        }

        public virtual IStackAction<IEnumerable<T>> ToEnumerable()
        {
            return ToLinkedList();
        }

        #endregion
    }
}
