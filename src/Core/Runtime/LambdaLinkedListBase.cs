/*
 * Gives the lambda linked list its list operations, written only in terms of Head, Tail and
 * IsEmpty, with a shared empty list and a cons cell whose tail is kept as an IValue so it can be
 * computed lazily. Operations that walk the list (ItemAt, Length, ToCountable) run inside
 * StackMonad.Replace and check the abort token at each step, returning an empty action when
 * cancelled so a long or endless list can be stopped. The list is its own head/tail pair, so Value
 * fails on the empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Runtime
{
	internal abstract class LambdaLinkedListBase<T> : ILambdaLinkedList<T> where T : ILambdaValue
	{
		public abstract T Head { get; }

		public abstract ILambdaLinkedList<T> Tail { get; }

		/// <summary>
		/// The explicit interface tail returns the same Tail, so utility code walking an
		/// ILinkedList follows the lambda tail.
		/// </summary>
		Utilities.ILinkedList<T> ILinkedList<T>.Tail
		{
			get { return Tail; }
		}		

		public abstract bool IsEmpty { get; }

		public IStackAction<T> First
		{
			get { return StackMonad.CompleteOrFail<T>(() => this.Head); }
		}

		public IStackAction<IListValue<T>> Second
		{
			// On the empty list the Tail getter throws, and that throw happens inside the
			// CompleteOrFail delegate.
			get { return StackMonad.CompleteOrFail<IListValue<T>>(() => Tail); }
		}

		public IStackAction<ILiteralValue<bool>> IsNil
		{
			get { return LambdaStackMonad.Complete(IsEmpty); }
		}

		public IStackAction<ILambdaPair<T, IListValue<T>>> Value
		{
			get { return GetValue(); }
		}

		/// <summary>
		/// The empty list cannot act as a pair, so it fails explicitly instead of completing.
		/// </summary>
		private IStackAction<ILambdaPair<T, IListValue<T>>> GetValue()
		{
			if (this.IsEmpty)
			{
				return StackMonad.Fail<ILambdaPair<T, IListValue<T>>>(new Exception("Empty list."));
			}
			return StackMonad.Complete(this);
		}

		public IStackAction<ILiteralValue<string>> Stringify(StringifyOptions options)
		{
			return StackMonad.Continue<ILinkedList<ILiteralValue<string>>, ILiteralValue<string>>(
				this.Select(v => v.Stringify(options))
					.Sequence(),
				ListValue.StringifyValues);
		}

		public IStackAction<T> ItemAt(int index)
		{
			return StackMonad.Replace<T>(abortToken =>
			{
				Utilities.ILinkedList<T> list = this;

				// Steps down the list once per index; for [a,b,c] and index 2 it moves twice to
				// [c] and returns c. A negative index skips the loop and returns the head.
				while (index > 0)
				{
					if (abortToken.IsCancellationRequested)
					{
						return StackMonad.Empty<T>();
					}

					if (list.IsEmpty)
					{
						return StackMonad.Fail<T>(new System.IndexOutOfRangeException());
					}
					list = list.Tail;
					--index;
				}

				// Needed when the walk ends exactly at the end, e.g. index 1 on [a] steps to the
				// empty list.
				if (list.IsEmpty)
				{
					return StackMonad.Fail<T>(new System.IndexOutOfRangeException());
				}

				return StackMonad.Complete(list.Head);
			});
		}


		public IStackAction<ILiteralValue<double>> Length(int zero)
		{
			return StackMonad.Replace<ILiteralValue<double>>(abortToken =>
			{
				// Counts up from zero, so [a,b] with zero 0 gives 2; an endless list stops only
				// through the abort token.
				for (var list = (Utilities.ILinkedList<ILambdaValue>)this; !list.IsEmpty; list = list.Tail)
				{
					if (abortToken.IsCancellationRequested)
					{
						return StackMonad.Empty<ILiteralValue<double>>();
					}

					++zero;
				}

				return StackMonad.Complete<ILiteralValue<double>>(NumberValue.Create(zero));
			});
		}

		public IEnumerator<T> GetEnumerator()
		{
			return new LinkedListEnumerator<T>(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new LinkedListEnumerator<T>(this);
		}

		public IStackAction<ILambdaLinkedList<T>> ToLinkedList()
		{
			return StackMonad.Complete(this);
		}

		public IStackAction<ILambdaCountable<T>> ToCountable()
		{
			return StackMonad.Replace(CancellationToken =>
			{
				var list = new List<T>();
				// Buffers every item into a List, then wraps it as an indexed LambdaCountable.
				foreach (var item in this)
				{
					if (CancellationToken.IsCancellationRequested)
					{
						return StackMonad.Empty<ILambdaCountable<T>>();
					}

					list.Add(item);
				}

				return StackMonad.Complete(list.AsCountable().ToCountableLambda());
			});
		}

		public IStackAction<IEnumerable<T>> ToEnumerable()
		{
			return ToLinkedList();
		}
	}

	internal class LambdaEmptyLinkedList<T> : LambdaLinkedListBase<T> where T : ILambdaValue
	{
		/// <summary>
		/// One shared empty list per T; the private constructor allows no other.
		/// </summary>
		public static readonly LambdaEmptyLinkedList<T> Instance = new LambdaEmptyLinkedList<T>();

		public override T Head
		{
			get { throw new Exception("Empty list."); }
		}

		public override ILambdaLinkedList<T> Tail
		{
			get { throw new Exception("Empty list."); }
		}

		public override bool IsEmpty
		{
			get { return true; }
		}

		private LambdaEmptyLinkedList() { }
	}

	internal class LambdaConsLinkedList<T> : LambdaLinkedListBase<T> where T : ILambdaValue
	{
		readonly T _Head;
		/// <summary>
		/// Held as an IValue so the tail can be given ready-made or as a delegate, as
		/// ListValue.Cons does.
		/// </summary>
		readonly IValue<ILambdaLinkedList<T>> _Tail;

		public override T Head
		{
			get { return _Head; }
		}

		public override ILambdaLinkedList<T> Tail
		{
			get { return _Tail.Value; }
		}

		public override bool IsEmpty
		{
			get { return false; }
		}

		public LambdaConsLinkedList(T head, IValue<ILambdaLinkedList<T>> tail)
		{
			_Head = head;
			_Tail = tail;
		}
	}
}
