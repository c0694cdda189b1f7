using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;

namespace Utilities
{
	public static class Extensions
	{
		public static IMaybe<V> TryGetValue<K, V>(this IReadOnlyDictionary<K, V> dictionary, K key)
		{
			return dictionary.TryGetValue(key, out var value) ? Maybe.Just(value) : Maybe.Nothing<V>();
		}

		/// <summary>
		/// Returns the value stored under key, first storing create() there if there is none.
		/// </summary>
		public static V GetOrSet<K, V>(this IDictionary<K, V> dictionary, K key, Func<V> create)
		{
			if (!dictionary.TryGetValue(key, out var value))
			{
				value = create();
				dictionary.Add(key, value);
			}
			return value;
		}

		/// <summary>
		/// Moves the item at oldIndex so that it ends up at newIndex.
		/// </summary>
		public static void Move<T>(this IList<T> list, int oldIndex, int newIndex)
		{
			var item = list[oldIndex];
			list.RemoveAt(oldIndex);
			list.Insert(newIndex, item);
		}

		public static IImmutableDictionary<K, V> AddOrThrow<K, V>(this IImmutableDictionary<K, V> dictionary, K key, V value)
		{
			if (dictionary.ContainsKey(key))
			{
				throw new ArgumentException($"The key '{key}' is already present.", nameof(key));
			}
			return dictionary.Add(key, value);
		}

		public static IImmutableDictionary<K, V> RemoveOrThrow<K, V>(this IImmutableDictionary<K, V> dictionary, K key)
		{
			if (!dictionary.ContainsKey(key))
			{
				throw new KeyNotFoundException($"The key '{key}' is not present.");
			}
			return dictionary.Remove(key);
		}

		/// <summary>
		/// Moves the value stored under oldKey to newKey.
		/// </summary>
		public static IImmutableDictionary<K, V> ReplaceOrThrow<K, V>(this IImmutableDictionary<K, V> dictionary, K oldKey, K newKey)
		{
			if (!dictionary.TryGetValue(oldKey, out var value))
			{
				throw new KeyNotFoundException($"The key '{oldKey}' is not present.");
			}
			var removed = dictionary.Remove(oldKey);
			if (removed.ContainsKey(newKey))
			{
				throw new ArgumentException($"The key '{newKey}' is already present.", nameof(newKey));
			}
			return removed.Add(newKey, value);
		}

		public static IImmutableSet<T> AddOrThrow<T>(this IImmutableSet<T> set, T item)
		{
			if (set.Contains(item))
			{
				throw new ArgumentException($"The item '{item}' is already present.", nameof(item));
			}
			return set.Add(item);
		}

		public static IImmutableSet<T> RemoveOrThrow<T>(this IImmutableSet<T> set, T item)
		{
			if (!set.Contains(item))
			{
				throw new KeyNotFoundException($"The item '{item}' is not present.");
			}
			return set.Remove(item);
		}

		public static IImmutableSet<T> ReplaceOrThrow<T>(this IImmutableSet<T> set, T oldItem, T newItem)
		{
			var removed = set.RemoveOrThrow(oldItem);
			if (removed.Contains(newItem))
			{
				throw new ArgumentException($"The item '{newItem}' is already present.", nameof(newItem));
			}
			return removed.Add(newItem);
		}

		public static Func<Void> MakeVoidFunc(this Action action)
		{
			return () =>
			{
				action();
				return Void.Instance;
			};
		}

		public static Func<T, Void> MakeVoidFunc<T>(this Action<T> action)
		{
			return value =>
			{
				action(value);
				return Void.Instance;
			};
		}

		/// <summary>
		/// Enum.HasFlag without boxing: true when every bit of flag is set in value.
		/// </summary>
		public static bool HasFlagUnsafe<T>(this T value, T flag) where T : struct, Enum
		{
			var bits = ToBits(value);
			var flagBits = ToBits(flag);
			return (bits & flagBits) == flagBits;
		}

		private static ulong ToBits<T>(T value) where T : struct, Enum
		{
			switch (Unsafe.SizeOf<T>())
			{
				case 1:
					return Unsafe.As<T, byte>(ref value);
				case 2:
					return Unsafe.As<T, ushort>(ref value);
				case 4:
					return Unsafe.As<T, uint>(ref value);
				default:
					return Unsafe.As<T, ulong>(ref value);
			}
		}

		/// <summary>
		/// Gives value the static type T, for example to upcast it where the type is not inferred.
		/// </summary>
		public static T As<T>(this T value)
		{
			return value;
		}

		public static T AlsoDo<T>(this T value, Action<T> action)
		{
			action(value);
			return value;
		}

		/// <summary>
		/// All descendants of root, depth first with each node before its own children; root
		/// itself is not included.
		/// </summary>
		public static IEnumerable<T> AllChildNodes<T>(this T root, Func<T, IEnumerable<T>> children)
		{
			var stack = new Stack<IEnumerator<T>>();
			stack.Push(children(root).GetEnumerator());
			try
			{
				while (stack.Count > 0)
				{
					var siblings = stack.Peek();
					if (siblings.MoveNext())
					{
						var child = siblings.Current;
						yield return child;
						stack.Push(children(child).GetEnumerator());
					}
					else
					{
						stack.Pop().Dispose();
					}
				}
			}
			finally
			{
				while (stack.Count > 0)
				{
					stack.Pop().Dispose();
				}
			}
		}

		public static bool AreDistinct<T>(this IEnumerable<T> source)
		{
			var seen = new HashSet<T>();
			foreach (var item in source)
			{
				if (!seen.Add(item))
				{
					return false;
				}
			}
			return true;
		}
	}
}
