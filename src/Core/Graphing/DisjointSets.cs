/*
 * Keeps items partitioned into groups. Map sends each item to the one HashSet holding it, and
 * HashSets holds each distinct group once. Join merges a sequence into one group, adding unseen
 * items as singletons first, and enumerating yields the groups. The indexer throws for an unknown
 * item, while Contains and TryGetSet do not.
 */
using System.Collections;
using System.Collections.Generic;

namespace TreeLanguage.Core.Graphing
{
	public class DisjointSets<T> : IReadOnlyCollection<IReadOnlyCollection<T>>
	{
		private readonly HashSet<HashSet<T>> HashSets = new HashSet<HashSet<T>>();
		private readonly Dictionary<T, HashSet<T>> Map = new Dictionary<T, HashSet<T>>();

		public int Count => HashSets.Count;

		public IEnumerable<T> this[T item] => Map[item];

		private void AddOnly(T item)
		{
			if (!Map.ContainsKey(item))
			{
				var set = new HashSet<T>(new[] { item });
				HashSets.Add(set);
				Map[item] = set;
			}
		}

		private void JoinOnly(T item1, T item2)
		{
			var set1 = Map[item1];
			var set2 = Map[item2];
			// Groups are shared by reference, so the same object means the two items are already
			// joined.
			if (!ReferenceEquals(set1, set2))
			{
				// Merges into set1 and points every former member of set2 at it; set1 stays in
				// HashSets because HashSet hashes by reference, so growing it does not move it.
				set1.UnionWith(set2);
				foreach (T item in set2)
				{
					Map[item] = set1;
				}
				HashSets.Remove(set2);
			}
		}

		public bool Contains(T item) => Map.ContainsKey(item);
		public bool TryGetSet(T item, out IEnumerable<T> set)
		{
			bool result = Map.TryGetValue(item, out HashSet<T> outSet);
			set = outSet;
			return result;
		}

		public void Join(IEnumerable<T> items)
		{
			using (var enumerator = items.GetEnumerator())
			{
				if (enumerator.MoveNext())
				{
					// Consecutive items are joined pairwise: for a, b, c it joins a with b, then b
					// with c. A single item is only added, and an empty sequence changes nothing.
					T last = enumerator.Current;
					AddOnly(last);
					while (enumerator.MoveNext())
					{
						AddOnly(enumerator.Current);
						JoinOnly(last, enumerator.Current);
						last = enumerator.Current;
					}
				}
			}
		}

		public void Join(params T[] items) => Join((IEnumerable<T>)items);

		public IEnumerator<IReadOnlyCollection<T>> GetEnumerator() => HashSets.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => HashSets.GetEnumerator();
	}
}
