/*
 * Defines an immutable singly linked list that is read through Head, Tail and IsEmpty. It has
 * three cases: a shared empty list, a cons cell, and a view that walks a countable by offset
 * without copying. Each case enumerates through LinkedListEnumerator, which steps along Tail. The
 * static LinkedList class builds lists, with ConsAll turning any sequence into cons cells in
 * order, and offers an eager Select, Cast and OfType that rebuild a new list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Utilities
{
	public interface ILinkedList<out T> : IEnumerable<T>
	{
		T Head { get; }
		ILinkedList<T> Tail { get; }
		bool IsEmpty { get; }
	}

	/// <summary>
	/// Follows Tail until IsEmpty; Tail is only read when moving past an item.
	/// </summary>
	public class LinkedListEnumerator<T> : IEnumerator<T>
	{
		private readonly ILinkedList<T> Start;
		/// <summary>
		/// This is null until the first MoveNext and again after Reset. Current reads Node.Head, so
		/// it is only valid after MoveNext has returned true.
		/// </summary>
		private ILinkedList<T> Node;

		public LinkedListEnumerator(ILinkedList<T> list)
		{
			Start = list;
		}

		public T Current => Node.Head;

		object IEnumerator.Current => Current;

		public bool MoveNext()
		{
			// Once the empty end is reached, later calls stop here, because Tail of an empty list
			// throws. For [a], the first call moves to Start and returns true, the second moves to
			// the empty tail and returns false, and a third returns false at once.
			if (Node != null && Node.IsEmpty)
				return false;
			Node = Node == null ? Start : Node.Tail;
			return !Node.IsEmpty;
		}

		public void Reset()
		{
			Node = null;
		}

		public void Dispose()
		{
		}
	}

	internal abstract class LinkedListBase<T> : ILinkedList<T>
	{
		public abstract T Head { get; }
		public abstract ILinkedList<T> Tail { get; }
		public abstract bool IsEmpty { get; }

		public IEnumerator<T> GetEnumerator()
		{
			return new LinkedListEnumerator<T>(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	internal sealed class EmptyLinkedList<T> : LinkedListBase<T>
	{
		public static readonly EmptyLinkedList<T> Instance = new EmptyLinkedList<T>();

		public override T Head => throw new InvalidOperationException("The list is empty.");
		public override ILinkedList<T> Tail => throw new InvalidOperationException("The list is empty.");
		public override bool IsEmpty => true;
	}

	internal sealed class ConsLinkedList<T> : LinkedListBase<T>
	{
		private readonly T _Head;
		private readonly ILinkedList<T> _Tail;

		public ConsLinkedList(T head, ILinkedList<T> tail)
		{
			_Head = head;
			_Tail = tail ?? throw new ArgumentNullException(nameof(tail));
		}

		public override T Head => _Head;
		public override ILinkedList<T> Tail => _Tail;
		public override bool IsEmpty => false;
	}

	/// <summary>
	/// Linked-list view of a countable from offset on; nothing is copied.
	/// </summary>
	internal sealed class CountableLinkedList<T> : LinkedListBase<T>
	{
		private readonly ICountable<T> Source;
		private readonly int Offset;

		public CountableLinkedList(ICountable<T> source, int offset)
		{
			if (offset < 0)
				throw new ArgumentOutOfRangeException(nameof(offset));
			Source = source;
			Offset = offset;
		}

		/// <summary>
		/// This is compared against Source.Count on every call, so the view follows the countable's
		/// current count. With count 3 and offset 2, Head is Source[2] and Tail is an empty view at
		/// offset 3.
		/// </summary>
		public override bool IsEmpty => Offset >= Source.Count;

		public override T Head
			=> IsEmpty ? throw new InvalidOperationException("The list is empty.") : Source[Offset];

		public override ILinkedList<T> Tail
			=> IsEmpty ? throw new InvalidOperationException("The list is empty.") : new CountableLinkedList<T>(Source, Offset + 1);
	}

	public static class LinkedList
	{
		public static ILinkedList<T> Empty<T>() => EmptyLinkedList<T>.Instance;

		public static ILinkedList<T> Unit<T>(T value) => new ConsLinkedList<T>(value, Empty<T>());

		public static ILinkedList<T> Cons<T>(this T head, ILinkedList<T> tail) => new ConsLinkedList<T>(head, tail);

		public static ILinkedList<T> Cons<T>(this ILinkedList<T> tail, T head) => new ConsLinkedList<T>(head, tail);

		public static R Read<T, R>(this ILinkedList<T> list, Func<T, ILinkedList<T>, R> onCons, Func<R> onEmpty)
			=> list.IsEmpty ? onEmpty() : onCons(list.Head, list.Tail);

		public static R Read<T, R>(this ILinkedList<T> list, Func<T, ILinkedList<T>, R> onCons, R onEmpty)
			=> list.IsEmpty ? onEmpty : onCons(list.Head, list.Tail);

		/// <summary>
		/// Conses the items in front of tail, keeping their order.
		/// </summary>
		private static ILinkedList<T> ConsAll<T>(IEnumerable<T> items, ILinkedList<T> tail)
		{
			var array = System.Linq.Enumerable.ToArray(items);
			// Walking the array backwards puts the first item at the head: [1, 2, 3] onto tail t
			// builds (3, t), then (2, 3, t), then (1, 2, 3, t).
			for (int i = array.Length - 1; i >= 0; i--)
				tail = new ConsLinkedList<T>(array[i], tail);
			return tail;
		}

		public static ILinkedList<T> FromEnumerable<T>(IEnumerable<T> source)
			=> source as ILinkedList<T> ?? ConsAll(source, Empty<T>());

		/// <summary>
		/// A countable is viewed without copying; any other sequence is copied.
		/// </summary>
		public static ILinkedList<T> AsLinkedList<T>(this IEnumerable<T> source)
			=> source is ICountable<T> countable ? countable.AsLinkedList(0) : FromEnumerable(source);

		/// <summary>
		/// Only first is copied into new cells. When second is already a linked list, it becomes
		/// the shared tail unchanged.
		/// </summary>
		public static ILinkedList<T> Append<T>(this ILinkedList<T> first, IEnumerable<T> second)
			=> ConsAll(first, FromEnumerable(second));

		/// <summary>
		/// This is eager: f runs on every item now, in order, and the results are consed back in
		/// the same order.
		/// </summary>
		public static ILinkedList<R> Select<T, R>(this ILinkedList<T> list, Func<T, R> f)
		{
			var items = new List<R>();
			foreach (var item in list)
				items.Add(f(item));
			return ConsAll(items, Empty<R>());
		}

		/// <summary>
		/// Every item is cast at once, so an item of the wrong type throws InvalidCastException
		/// here and not on a later read.
		/// </summary>
		public static ILinkedList<R> Cast<R>(this ILinkedList<object> list) => list.Select(item => (R)item);

		public static ILinkedList<R> OfType<R>(this ILinkedList<object> list)
		{
			var items = new List<R>();
			foreach (var item in list)
			{
				if (item is R r)
					items.Add(r);
			}
			return ConsAll(items, Empty<R>());
		}

		/// <summary>
		/// Uses the default equality comparer and returns the index of the first match, counted
		/// from 0, or -1 when there is no match.
		/// </summary>
		public static int IndexOf<T>(this ILinkedList<T> list, T item)
		{
			var comparer = EqualityComparer<T>.Default;
			int index = 0;
			foreach (var value in list)
			{
				if (comparer.Equals(value, item))
					return index;
				index++;
			}
			return -1;
		}
	}
}
