/*
 * Represents the language's lists as immutable linked nodes: one shared empty node whose reads
 * fail, and a cons node holding deferred head and tail actions. Both inherit traversal, length and
 * conversion from LambdaListBase, which tells them apart through IsNil.
 */
using System;

using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Runtime
{
    public class NilList<T> : LambdaListBase<T> where T : ILambdaValue
    {
        private NilList() { }

        /// <summary>
        /// One shared empty node per element type; the constructor is private, so every empty list
        /// of a given T is this object.
        /// </summary>
        public static readonly NilList<T> Instance = new NilList<T>();

        public override IStackAction<T> Head => StackMonad.Fail<T>(new Exception("Empty list."));

        public override IStackAction<IListValue<T>> Tail => StackMonad.Fail<IListValue<T>>(new Exception("Empty list."));

        public override IStackAction<ILiteralValue<bool>> IsNil => LambdaStackMonad.Complete(true);

        public override IStackAction<ILambdaPair<T, IListValue<T>>> Value => StackMonad.Fail<ILambdaPair<T, IListValue<T>>>(new Exception("Empty list."));
    }

    public class ConsList<T> : LambdaListBase<T> where T : ILambdaValue
    {
        // We use a second level action here to support evaluating the list in a non-strict state.
        private readonly IStackAction<T> _Head;
        private readonly IStackAction<IListValue<T>> _Tail;

        public ConsList(IStackAction<T> head, IStackAction<IListValue<T>> tail)
        {
            this._Head = head;
            this._Tail = tail;
        }

        /// <summary>
        /// Wraps an already computed head in a completed action, while the tail stays deferred.
        /// </summary>
        public ConsList(T head, IStackAction<IListValue<T>> tail)
            : this(StackMonad.Complete(head), tail)
        {
        }

        public override IStackAction<T> Head => _Head;

        public override IStackAction<IListValue<T>> Tail => _Tail;

        public override IStackAction<ILiteralValue<bool>> IsNil => LambdaStackMonad.Complete(false);

        /// <summary>
        /// Returns the node itself as a pair, so First and Second read the same Head and Tail
        /// actions.
        /// </summary>
        public override IStackAction<ILambdaPair<T, IListValue<T>>> Value => StackMonad.Complete(this as ILambdaPair<T, IListValue<T>>);
    }
}
