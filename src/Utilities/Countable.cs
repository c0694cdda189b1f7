/*
 * Read-only indexed sequences with three backings. Countable<T> wraps a fixed array.
 * CountableView<T> calls delegates for count and items on every access, so changes in a list
 * source show through. CachedCountable<T> has a fixed size and keeps each item once it is
 * computed. The static helpers build these: Range, Segment, Reverse, LazyConcat and SelectLazy
 * return views, SelectAndCache and ZipAndCache return caches, and ToCountable, Step, SelectEager
 * and the edit helpers copy their input.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Utilities
{
	public interface IIndexable<out T>
	{
		T this[int index] { get; }
	}

	public interface ICountable<out T> : IEnumerable<T>, IIndexable<T>
	{
		new T this[int index] { get; }
		int Count { get; }
	}

	/// <summary>
	/// Array-backed countable; the array is never changed after construction.
	/// </summary>
	public sealed class Countable<T> : ICountable<T>
	{
		public static ICountable<T> Empty { get; } = new Countable<T>(new T[0]);

		private readonly T[] Items;

		/// <summary>
		/// The array is kept rather than copied, which is why Units clones its argument first.
		/// </summary>
		internal Countable(T[] items)
		{
			Items = items;
		}

		public T this[int index] => Items[index];

		public int Count => Items.Length;

		public IEnumerator<T> GetEnumerator()
		{
			return ((IEnumerable<T>)Items).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return Items.GetEnumerator();
		}
	}

	/// <summary>
	/// Live view: count and items are read from the delegates on every access.
	/// </summary>
	internal sealed class CountableView<T> : ICountable<T>
	{
		private readonly Func<int> GetCount;
		private readonly Func<int, T> GetItem;

		public CountableView(Func<int> getCount, Func<int, T> getItem)
		{
			GetCount = getCount;
			GetItem = getItem;
		}

		/// <summary>
		/// Count is re-read from the delegate each time, so a view over a growing list grows with
		/// it.
		/// </summary>
		public int Count => GetCount();

		public T this[int index]
		{
			get
			{
				// Bounds are checked here because the delegate may not check them; for example,
				// Range(5,3)[3] would otherwise return 8.
				if (index < 0 || index >= Count)
					throw new ArgumentOutOfRangeException(nameof(index));
				return GetItem(index);
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			// Count is re-read on each iteration, so enumeration follows size changes of the
			// source during the loop.
			for (int i = 0; i < Count; i++)
				yield return GetItem(i);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// Fixed-size countable whose items are computed on first access and then kept.
	/// </summary>
	internal sealed class CachedCountable<T> : ICountable<T>
	{
		private readonly Func<int, T> GetItem;
		private readonly T[] Items;
		/// <summary>
		/// Done marks which slots hold a computed value, since a stored default(T) can't be told
		/// apart from an empty slot.
		/// </summary>
		private readonly bool[] Done;

		public CachedCountable(int count, Func<int, T> getItem)
		{
			GetItem = getItem;
			Items = new T[count];
			Done = new bool[count];
		}

		public int Count => Items.Length;

		public T this[int index]
		{
			get
			{
				if (index < 0 || index >= Items.Length)
					throw new ArgumentOutOfRangeException(nameof(index));
				// Fast path: a stored item is returned under the lock without calling the
				// generator.
				lock (Done)
				{
					if (Done[index])
						return Items[index];
				}
				// The generator runs outside the lock, so two threads may both compute the same
				// index; only the first result is stored, and both return it.
				var value = GetItem(index);
				lock (Done)
				{
					if (!Done[index])
					{
						Items[index] = value;
						Done[index] = true;
					}
					return Items[index];
				}
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < Items.Length; i++)
				yield return this[i];
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public static class Countable
	{
		public static ICountable<T> Empty<T>() => Countable<T>.Empty;

		public static ICountable<T> Unit<T>(this T value) => new Countable<T>(new[] { value });

		public static ICountable<T> Units<T>(params T[] values) => new Countable<T>((T[])values.Clone());

		/// <summary>
		/// Yields start, start+1 and so on; for example, Range(3,4) gives 3, 4, 5, 6. A negative
		/// count is rejected.
		/// </summary>
		public static ICountable<int> Range(int start, int count)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException(nameof(count));
			return new CountableView<int>(() => count, i => start + i);
		}

		public static ICountable<T> Repeat<T>(T value, int count)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException(nameof(count));
			// Every index returns the same value object.
			return new CountableView<T>(() => count, i => value);
		}

		public static ICountable<T> AsCountable<T>(this IReadOnlyList<T> list)
			=> new CountableView<T>(() => list.Count, i => list[i]);

		/// <summary>
		/// Countables are returned as they are and lists are wrapped; anything else is copied.
		/// </summary>
		public static ICountable<T> AsCountable<T>(this IEnumerable<T> source)
		{
			if (source is ICountable<T> countable)
				return countable;
			// A List<T> matches this branch first; the IList branch catches lists that don't
			// implement IReadOnlyList.
			if (source is IReadOnlyList<T> readOnlyList)
				return readOnlyList.AsCountable();
			if (source is IList<T> list)
				return new CountableView<T>(() => list.Count, i => list[i]);
			return source.ToCountable();
		}

		public static ICountable<T> ToCountable<T>(this IEnumerable<T> source)
			=> new Countable<T>(System.Linq.Enumerable.ToArray(source));

		public static ICountable<T> Eager<T>(this IEnumerable<T> source) => source.ToCountable();

		public static List<T> ToList<T>(this ICountable<T> source) => new List<T>(source);

		/// <summary>
		/// Each item is cast when it is read, so a wrong element type throws InvalidCastException
		/// only at that read.
		/// </summary>
		public static ICountable<R> Cast<R>(this ICountable<object> source)
			=> new CountableView<R>(() => source.Count, i => (R)source[i]);

		public static ICountable<T> Segment<T>(this ICountable<T> source, int offset)
		{
			if (offset < 0)
				throw new ArgumentOutOfRangeException(nameof(offset));
			// The count is clamped at zero, so with 5 items and offset 7 the view is empty rather
			// than negative.
			return new CountableView<T>(() => Math.Max(0, source.Count - offset), i => source[offset + i]);
		}

		public static ICountable<T> Segment<T>(this ICountable<T> source, int offset, int count)
		{
			// The range is checked once against the source count at creation, and the view's count
			// stays fixed after that.
			if (offset < 0 || count < 0 || offset + count > source.Count)
				throw new ArgumentOutOfRangeException(nameof(count));
			return new CountableView<T>(() => count, i => source[offset + i]);
		}

		public static ICountable<T> Reverse<T>(this ICountable<T> source)
			=> new CountableView<T>(() => source.Count, i => source[source.Count - 1 - i]);

		public static ICountable<T> LazyConcat<T>(this ICountable<T> first, ICountable<T> second)
			=> new CountableView<T>(
				() => first.Count + second.Count,
				i => i < first.Count ? first[i] : second[i - first.Count]);

		/// <summary>
		/// Copy in which the item at index has swapped places with the next one (forward) or the
		/// previous one.
		/// </summary>
		public static ICountable<T> Step<T>(this ICountable<T> source, int index, bool forward)
		{
			// Both the item and its neighbour must be in range; for example, index 0 moving
			// backward gives target -1 and throws.
			var target = forward ? index + 1 : index - 1;
			if (index < 0 || index >= source.Count)
				throw new ArgumentOutOfRangeException(nameof(index));
			if (target < 0 || target >= source.Count)
				throw new ArgumentOutOfRangeException(nameof(forward), "The item can't move past the end of the list.");
			var items = System.Linq.Enumerable.ToArray(source);
			// The two slots are swapped in a new array, so the source stays unchanged.
			items[index] = source[target];
			items[target] = source[index];
			return new Countable<T>(items);
		}

		/// <summary>
		/// Every item is compared to the first, so empty and single-item countables count as all
		/// equal.
		/// </summary>
		public static bool AreEqual<T>(this ICountable<T> source)
		{
			var comparer = EqualityComparer<T>.Default;
			for (int i = 1; i < source.Count; i++)
			{
				if (!comparer.Equals(source[0], source[i]))
					return false;
			}
			return true;
		}

		public static ICountable<R> SelectEager<T, R>(this ICountable<T> source, Func<T, R> f)
		{
			// f is applied once per item right away, and the results are stored.
			var items = new R[source.Count];
			for (int i = 0; i < items.Length; i++)
				items[i] = f(source[i]);
			return new Countable<R>(items);
		}

		/// <summary>
		/// f runs on every access, so reading the same item twice calls f twice.
		/// </summary>
		public static ICountable<R> SelectLazy<T, R>(this ICountable<T> source, Func<T, R> f)
			=> new CountableView<R>(() => source.Count, i => f(source[i]));

		public static ICountable<R> SelectLazy<T, R>(this ICountable<T> source, Func<T, int, R> f)
			=> new CountableView<R>(() => source.Count, i => f(source[i], i));

		/// <summary>
		/// Results of f are kept per index and later reads reuse them; the count is fixed from the
		/// source when this is called.
		/// </summary>
		public static ICountable<R> SelectAndCache<T, R>(this ICountable<T> source, Func<T, R> f)
			=> new CachedCountable<R>(source.Count, i => f(source[i]));

		/// <summary>
		/// The length is the shorter of the two counts; counts of 3 and 5 give 3 results, and the
		/// extra items are ignored.
		/// </summary>
		public static ICountable<R> ZipAndCache<A, B, R>(this ICountable<A> first, ICountable<B> second, Func<A, B, R> f)
			=> new CachedCountable<R>(Math.Min(first.Count, second.Count), i => f(first[i], second[i]));

		public static IEnumerable<T> RemovedAt<T>(this ICountable<T> source, int index)
		{
			if (index < 0 || index >= source.Count)
				throw new ArgumentOutOfRangeException(nameof(index));
			// Works on a new list, so the source is not changed.
			var items = new List<T>(source);
			items.RemoveAt(index);
			return items;
		}

		public static IEnumerable<T> InsertedAt<T>(this ICountable<T> source, int index, T item)
		{
			// There is no index check here: List.Insert throws outside 0 to Count, and an index
			// equal to Count appends.
			var items = new List<T>(source);
			items.Insert(index, item);
			return items;
		}

		public static IEnumerable<T> ReplacedAt<T>(this ICountable<T> source, int index, T item)
		{
			if (index < 0 || index >= source.Count)
				throw new ArgumentOutOfRangeException(nameof(index));
			var items = new List<T>(source);
			items[index] = item;
			return items;
		}

		/// <summary>
		/// Countables use their indexer; other sequences are walked while index counts down to
		/// zero, so index 2 returns the third item, and running out of items throws.
		/// </summary>
		public static T ItemAt<T>(this IEnumerable<T> source, int index)
		{
			if (source is ICountable<T> countable)
				return countable[index];
			if (index >= 0)
			{
				foreach (var item in source)
				{
					if (index-- == 0)
						return item;
				}
			}
			throw new ArgumentOutOfRangeException(nameof(index));
		}

		public static ILinkedList<T> AsLinkedList<T>(this ICountable<T> source, int offset)
			=> new CountableLinkedList<T>(source, offset);
	}
}
