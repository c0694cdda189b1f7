using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Utilities
{
	/// <summary>
	/// One change to a set: an added item, a removed item, or an item replaced by another.
	/// </summary>
	public interface ISetChangeInfo<out T>
	{
		R Read<R>(Func<T, R> onAdd, Func<T, R> onRemove, Func<T, T, R> onReplace);
	}

	public static class SetChangeInfo
	{
		public static ISetChangeInfo<T> Add<T>(T item)
		{
			return new AddInfo<T>(item);
		}

		public static ISetChangeInfo<T> Remove<T>(T item)
		{
			return new RemoveInfo<T>(item);
		}

		public static ISetChangeInfo<T> Replace<T>(T oldItem, T newItem)
		{
			return new ReplaceInfo<T>(oldItem, newItem);
		}

		/// <summary>
		/// Maps the item, or both items of a replace, keeping the kind of change.
		/// </summary>
		public static ISetChangeInfo<R> Select<T, R>(this ISetChangeInfo<T> change, Func<T, R> selector)
		{
			return change.Read(
				newItem => Add(selector(newItem)),
				oldItem => Remove(selector(oldItem)),
				(oldItem, newItem) => Replace(selector(oldItem), selector(newItem)));
		}

		private sealed class AddInfo<T> : ISetChangeInfo<T>
		{
			private readonly T _Item;

			public AddInfo(T item)
			{
				_Item = item;
			}

			public R Read<R>(Func<T, R> onAdd, Func<T, R> onRemove, Func<T, T, R> onReplace)
			{
				return onAdd(_Item);
			}
		}

		private sealed class RemoveInfo<T> : ISetChangeInfo<T>
		{
			private readonly T _Item;

			public RemoveInfo(T item)
			{
				_Item = item;
			}

			public R Read<R>(Func<T, R> onAdd, Func<T, R> onRemove, Func<T, T, R> onReplace)
			{
				return onRemove(_Item);
			}
		}

		private sealed class ReplaceInfo<T> : ISetChangeInfo<T>
		{
			private readonly T _OldItem;
			private readonly T _NewItem;

			public ReplaceInfo(T oldItem, T newItem)
			{
				_OldItem = oldItem;
				_NewItem = newItem;
			}

			public R Read<R>(Func<T, R> onAdd, Func<T, R> onRemove, Func<T, T, R> onReplace)
			{
				return onReplace(_OldItem, _NewItem);
			}
		}
	}

	public interface IImmutableCollection<out T> : IReadOnlyCollection<T>
	{
	}

	public static class ImmutableCollection
	{
		public static IImmutableCollection<T> AsCollection<T>(this IImmutableSet<T> set)
		{
			return new CollectionView<T>(set, set.Count);
		}

		public static IImmutableCollection<T> AsCollection<T>(this IImmutableList<T> list)
		{
			return new CollectionView<T>(list, list.Count);
		}

		public static IImmutableCollection<K> KeyCollection<K, V>(this IImmutableDictionary<K, V> dictionary)
		{
			return new CollectionView<K>(dictionary.Keys, dictionary.Count);
		}

		/// <summary>
		/// Copies the items, so later changes to the source are not seen.
		/// </summary>
		public static IImmutableCollection<T> ToImmutableCollection<T>(this IEnumerable<T> source)
		{
			return source.ToImmutableList().AsCollection();
		}

		/// <summary>
		/// The items are mapped once, here, and the result is kept.
		/// </summary>
		public static IImmutableCollection<R> Select<T, R>(this IImmutableCollection<T> collection, Func<T, R> selector)
		{
			return Enumerable.Select(collection, selector).ToImmutableCollection();
		}

		/// <summary>
		/// Only immutable sources are wrapped, so the view never changes.
		/// </summary>
		private sealed class CollectionView<T> : IImmutableCollection<T>
		{
			private readonly IEnumerable<T> _Items;

			public int Count { get; }

			public CollectionView(IEnumerable<T> items, int count)
			{
				_Items = items;
				Count = count;
			}

			public IEnumerator<T> GetEnumerator()
			{
				return _Items.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}
	}

	public interface IObservableSet<out T> : IReadOnlyCollection<T>
	{
		event SetChangedEventHandler SetChanged;
		bool Contains(object item);
		IImmutableCollection<T> ToImmutable();
	}

	public interface IReplacer<in T>
	{
		void Replace(T oldItem, T newItem);
	}

	public interface IEditable<in T> : IReplacer<T>
	{
		void Add(T item);
		void Remove(T item);
	}

	public interface IEditableSet<T> : IObservableSet<T>, IEditable<T>
	{
	}

	/// <summary>
	/// Raised with the arguments of any element type; read them as an ISetChangedEventArgs of the
	/// set's element type, or of object.
	/// </summary>
	public delegate void SetChangedEventHandler(object sender, ISetChangedEventArgs<object> e);

	public interface ISetChangedEventArgs<out T>
	{
		IImmutableCollection<T> OldSet { get; }
		IImmutableCollection<ISetChangeInfo<T>> Changes { get; }
	}

	/// <summary>
	/// Carries the set as it was before a batch of changes, together with the changes in order.
	/// </summary>
	public class SetChangedEventArgs<T> : EventArgs, ISetChangedEventArgs<T>
	{
		public IImmutableCollection<T> OldSet { get; }
		public IImmutableCollection<ISetChangeInfo<T>> Changes { get; }

		public SetChangedEventArgs(IImmutableCollection<T> oldSet, IImmutableCollection<ISetChangeInfo<T>> changes)
		{
			OldSet = oldSet;
			Changes = changes;
		}
	}
}
