/*
 * Pairs a value with a string name and offers helpers over sequences of pairs: building them from
 * key-value pairs, listing their names, and collecting them into a dictionary. ToNamedPairs and
 * Names are lazy, because they only wrap Select.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilities
{
	public interface INamedPair<out T>
	{
		string Name { get; }
		T Value { get; }
	}

	public class NamedPair<T> : INamedPair<T>
	{
		public string Name { get; }
		public T Value { get; }

		public NamedPair(string name, T value)
		{
			Name = name;
			Value = value;
		}
	}

	public interface INamedPairs<out T> : IEnumerable<INamedPair<T>>
	{
		T this[string name] { get; }
		IMaybe<T> TryGetValue(string name);
	}

	public static class NamedPair
	{
		public static INamedPair<T> Create<T>(string name, T value)
		{
			return new NamedPair<T>(name, value);
		}

		public static IEnumerable<INamedPair<V>> ToNamedPairs<V>(this IEnumerable<KeyValuePair<string, V>> source)
		{
			return source.Select(kvp => Create(kvp.Key, kvp.Value));
		}

		public static IEnumerable<string> Names<T>(this IEnumerable<INamedPair<T>> pairs)
		{
			return pairs.Select(pair => pair.Name);
		}

		/// <summary>
		/// A later pair overrides an earlier one with the same name, as an inner binding shadows an
		/// outer one.
		/// </summary>
		public static Dictionary<string, T> ToDictionary<T>(this IEnumerable<INamedPair<T>> pairs)
		{
			var result = new Dictionary<string, T>();
			foreach (var pair in pairs)
			{
				// The indexer is used rather than Add, so a repeated name replaces the value
				// instead of throwing. A null name still throws ArgumentNullException.
				result[pair.Name] = pair.Value;
			}
			return result;
		}
	}
}
