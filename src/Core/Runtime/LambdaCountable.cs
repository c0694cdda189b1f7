/*
 * Wraps an indexed source as a lambda list that is a view starting at Offset, so Count, indexing
 * and enumeration are all shifted by it. Second builds another view one position further over the
 * same source, so walking the list never copies items. Because length and items can be read
 * directly, most members return an action that is already complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Runtime
{
	public class LambdaCountable<T> : ILambdaCountable<T> where T : ILambdaValue
	{
		readonly ICountable<T> _Source;
		/// <summary>
		/// Number of leading source items hidden from this view; with a source of 5 and Offset 2,
		/// Count is 3 and this[0] reads source item 2.
		/// </summary>
		readonly int Offset;

		public IStackAction<ILiteralValue<bool>> IsNil
		{
			get { return LambdaStackMonad.Complete(Offset >= _Source.Count); }
		}

		public IStackAction<ILambdaPair<T, IListValue<T>>> Value
		{
			// The list serves as its own head/tail pair; unlike the linked list, no empty check is
			// made here.
			get { return StackMonad.Complete(this); }
		}

		public T this[int index]
		{
			// Negative indexes are rejected because Offset + index could reach hidden items, e.g.
			// Offset 2 and index -1 would read source item 1.
			get { return index < 0 ? throw new ArgumentOutOfRangeException(nameof(index)) : _Source[Offset + index]; }
		}

		public int Count
		{
			get
			{
				return _Source.Count
					- Offset;
			}
		}

		public IStackAction<T> First
		{
			get { return StackMonad.Complete(_Source[Offset]); }
		}

		public IStackAction<IListValue<T>> Second
		{
			// Tail is a new view over the same source, e.g. Offset 0 over 3 items gives a view
			// with Count 2.
			get { return StackMonad.Complete<IListValue<T>>(new LambdaCountable<T>(_Source, Offset + 1)); }
		}

		internal LambdaCountable(ICountable<T> source, int offset = 0)
		{
			_Source = source;
			Offset = offset;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _Source.Segment(Offset).GetEnumerator();
		}


		public IStackAction<ILiteralValue<string>> Stringify(StringifyOptions options)
		{
			return StackMonad.Continue<ILinkedList<ILiteralValue<string>>, ILiteralValue<string>>(
				this.SelectEager(v => v.Stringify(options))
					.AsLinkedList()
					.Sequence(),
				ListValue.StringifyValues);
		}

		public IStackAction<T> ItemAt(int index)
		{
			// The lookup runs inside the delegate passed to CompleteOrFail, so a range exception
			// from the indexer is raised there and not here.
			return StackMonad.CompleteOrFail(() => this[index]);
		}

		public IStackAction<ILiteralValue<double>> Length(int zero)
		{
			// zero is a starting value added to the count: 3 items with zero 1 gives 4.
			return StackMonad.Complete<ILiteralValue<double>>(NumberValue.Create(this.Count + zero));
		}

		public IStackAction<ILambdaLinkedList<T>> ToLinkedList()
		{
			return StackMonad.Complete(this.AsLinkedList().ToLambdaLinkedList());
		}

		public IStackAction<ILambdaCountable<T>> ToCountable()
		{
			return StackMonad.Complete(this);
		}

		public IStackAction<IEnumerable<T>> ToEnumerable()
		{
			// A countable view is also an enumerable, so the countable result is reused.
			return ToCountable();
		}
	}
}
