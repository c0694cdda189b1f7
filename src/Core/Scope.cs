/*
 * Provides name-to-value scopes and helpers that read, map and extend them. Extending never
 * changes a scope: InnerScope and RecursiveScope copy every parent entry into a new dictionary and
 * then add or replace child entries. The map helpers differ in when the mapping runs: EagerMap
 * applies it to every entry once up front, LazyMap on each read, and MemoizingMap on each read but
 * caching by source value. The read-only scopes forward every member to one dictionary, which
 * ReadOnlyScope builds itself and ExplicitUnsafeScope only references.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Utilities;

namespace TreeLanguage.Core
{
    public static class Scope
    {
        /// <summary>
        /// Runs reader on the value when the key is found, otherwise runs alt; only one of the two
        /// is called.
        /// </summary>
        public static R Read<T, R>(this IScope<T> scope, string key, Func<T, R> reader, Func<R> alt)
        {
            if (scope.TryGetValue(key, out var value))
            {
                return reader(value);
            }
            else
            {
                return alt();
            }
        }

        /// <summary>
        /// Returns true after running reader when the key is present, and false without calling it
        /// when the key is absent.
        /// </summary>
        public static bool Read<T>(this IScope<T> scope, string key, Action<T> reader)
        {
            return Scope.Read<T, bool>(scope, key, delegate (T value)
            {
                reader(value);
                return true;
            }, () => false);
        }

        public static IScope<R> MemoizingMap<T, R>(this IScope<T> source, Func<T, R> map)
        {
            return new MemoizingScopeMap<T, R>(source, map);
        }
        
        public static IScope<R> LazyMap<T, R>(this IScope<T> source, Func<T, R> map)
        {
            return new LazyScopeMap<T, R>(source, map);
        }
        
        /// <summary>
        /// Maps every entry immediately and stores the results, so map runs once per entry even if
        /// no entry is ever read.
        /// </summary>
        public static IScope<R> EagerMap<T, R>(this IScope<T> source, Func<T, R> map)
        {
            return new ReadOnlyScope<R>(from pair in source
                        select new NamedPair<R>(pair.Name, map(pair.Value)));
        }

        public static IScope<T> InnerScope<T>(this IScope<T> parent, Dictionary<string, T> child)
        {
            return new InnerScope<T>(parent, child);
        }

        public static IScope<T> InnerScope<T>(this IScope<T> parent, IEnumerable<INamedPair<T>> child)
        {
            return new InnerScope<T>(parent, child);
        }

        /// <summary>
        /// Builds a one-entry child; if the parent already has childKey, the new value replaces it.
        /// </summary>
        public static IScope<T> InnerScope<T>(this IScope<T> parent, string childKey, T childValue) {
            return parent.InnerScope(new[] { NamedPair.Create(childKey, childValue) });
        }

        /// <summary>
        /// Wraps the lookup in a Maybe: Just the value when the key exists, Nothing otherwise.
        /// </summary>
        public static IMaybe<T> TryGetValue<T>(this IScope<T> scope, string key)
        {
            return scope.Read<T, IMaybe<T>>(key, Maybe.Just, Maybe.Nothing<T>);
        }
        
        public static IScope<T> Empty<T>()
        {
            return EmptyScope<T>.Instance;
        }

        public static IScope<T> Unit<T>(string key, T value)
        {
            return new ReadOnlyScope<T>(new Dictionary<string, T>
            {
                [key] = value
            });
        }
    }

    // Empty dictionary. Can't add or read anything.
    public class EmptyScope<T> : IScope<T>
    {
        private EmptyScope() { }

        public static readonly EmptyScope<T> Instance = new EmptyScope<T>();

        /// <summary>
        /// Every key read throws; use TryGetValue or ContainsKey to probe without an exception.
        /// </summary>
        public T this[string key] => throw new KeyNotFoundException("Cannot read an empty scope.");

        public IEnumerable<string> Keys => Enumerable.Empty<string>();

        public bool ContainsKey(string key)
        {
            return false;
        }

        public IEnumerator<INamedPair<T>> GetEnumerator()
        {
            return Enumerable.Empty<INamedPair<T>>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Enumerable.Empty<INamedPair<T>>().GetEnumerator();
        }

        public bool TryGetValue(string key, out T value)
        {
            value = default;
            return false;
        }
    }

    // Stores all entries in a hash table, but can only add new keys to construct a new dictionary.
    public class InnerScope<T> : IScope<T>
    {
        private readonly Dictionary<string, T> _Dictionary;

        public InnerScope(IScope<T> parent, Dictionary<string, T> nameValuePairs)
        {
            // Copies the parent at construction, so the new scope does not follow later changes to
            // a parent that reads a live dictionary. The copy is built with LINQ ToDictionary,
            // which throws if the parent enumerates the same name twice.
            _Dictionary = parent.ToDictionary(pair => pair.Name, pair => pair.Value);

            foreach (KeyValuePair<string, T> child in nameValuePairs)
            {
                // Assigned through the indexer, so a child key already in the parent overrides the
                // parent's value; for example, parent {x: 1} with child {x: 2} reads x as 2.
                _Dictionary[child.Key] = child.Value;
            }
        }

        public InnerScope(IScope<T> parent, IEnumerable<INamedPair<T>> namedPairs)
            : this(parent, namedPairs.ToDictionary())
        {
        }

        public InnerScope(IScope<T> parent, IScope<T> child)
        {
            _Dictionary = parent.ToDictionary(pair => pair.Name, pair => pair.Value);

            // Should have a better performance over the NamedPair version since it's specialized for IScope
            foreach (var namedPair in child)
            {
                _Dictionary[namedPair.Name] = namedPair.Value;
            }
        }

        public InnerScope(IScope<T> parent, string newKey, T newValue)
        {
            _Dictionary = parent.ToDictionary(pair => pair.Name, pair => pair.Value);
            _Dictionary[newKey] = newValue;
        }

        public T this[string key] => _Dictionary[key];

        public IEnumerable<string> Keys => _Dictionary.Keys;

        public bool ContainsKey(string key)
        {
            return _Dictionary.ContainsKey(key);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Dictionary.Select(kvp => new NamedPair<T>(kvp.Key, kvp.Value)).GetEnumerator();
        }

        public IEnumerator<INamedPair<T>> GetEnumerator()
        {
            return _Dictionary.Select(kvp => new NamedPair<T>(kvp.Key, kvp.Value)).GetEnumerator();
        }

        public bool TryGetValue(string key, out T value)
        {
            return _Dictionary.TryGetValue(key, out value);
        }
    }

    // Similar to InnerScope, except also grants access to the scope it will be used to construct.
    public class RecursiveScope<T> : IScope<T>
    {
        private readonly Dictionary<string, T> _Dictionary;

        public RecursiveScope(IScope<T> parent, Dictionary<string, Func<RecursiveScope<T>, T>> valueGetters)
        {
            _Dictionary = parent.ToDictionary(pair => pair.Name, pair => pair.Value);

            // Each getter receives this scope while it is still being filled, so it can read
            // parent entries and entries added by getters that ran before it, in the dictionary's
            // enumeration order; a key whose getter has not run yet is absent. A getter that keeps
            // the scope and reads it later sees every entry.
            foreach (var child in valueGetters)
            {
                T value = child.Value(this);
                _Dictionary[child.Key] = value;
            }
        }

        public RecursiveScope(IScope<T> parent, IEnumerable<INamedPair<Func<RecursiveScope<T>, T>>> valueGetters)
            : this(parent, valueGetters.ToDictionary())
        {
        }

        public T this[string key] => _Dictionary[key];

        public IEnumerable<string> Keys => _Dictionary.Keys;

        public bool ContainsKey(string key)
        {
            return _Dictionary.ContainsKey(key);
        }

        public IEnumerator<INamedPair<T>> GetEnumerator()
        {
            return _Dictionary.Select(kvp => new NamedPair<T>(kvp.Key, kvp.Value)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Dictionary.Select(kvp => new NamedPair<T>(kvp.Key, kvp.Value)).GetEnumerator();
        }

        public bool TryGetValue(string key, out T value)
        {
            return _Dictionary.TryGetValue(key, out value);
        }
    }

    // Simple read-only dictionary. Doesn't extend or cache any values.
    public abstract class UnsafeScope<T> : IScope<T>
    {
        protected UnsafeScope() { }

        /// <summary>
        /// Every member below forwards to this dictionary, so its lookup rules apply, including how
        /// its indexer handles a missing key.
        /// </summary>
        protected abstract IReadOnlyDictionary<string, T> Dictionary { get; }

        public T this[string key] => Dictionary[key];

        public IEnumerable<string> Keys => Dictionary.Keys;

        public bool ContainsKey(string key)
        {
            return Dictionary.ContainsKey(key);
        }

        public IEnumerator<INamedPair<T>> GetEnumerator()
        {
            return Dictionary.Select(kvp => new NamedPair<T>(kvp.Key, kvp.Value)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Dictionary.Select(kvp => new NamedPair<T>(kvp.Key, kvp.Value)).GetEnumerator();
        }

        public bool TryGetValue(string key, out T value)
        {
            return Dictionary.TryGetValue(key, out value);
        }
    }

    // UnsafeScope implementation that uses the given dictionary for the source of values without copying or memoizing the data.
    public class ExplicitUnsafeScope<T> : UnsafeScope<T>
    {
        /// <summary>
        /// Kept by reference, so later changes made to the dictionary through other references show
        /// up in this scope.
        /// </summary>
        private readonly IReadOnlyDictionary<string, T> _Dictionary;

        protected override IReadOnlyDictionary<string, T> Dictionary => _Dictionary;

        public ExplicitUnsafeScope(IReadOnlyDictionary<string, T> dictionary)
        {
            _Dictionary = dictionary;
        }
    }

    // UnsafeScope implementation that constructs its own dictionary.
    public class ReadOnlyScope<T> : UnsafeScope<T>
    {
        private readonly IReadOnlyDictionary<string, T> _Dictionary;

        protected override IReadOnlyDictionary<string, T> Dictionary => _Dictionary;

        public ReadOnlyScope(IEnumerable<INamedPair<T>> namedPairs)
        {
            _Dictionary = namedPairs.ToDictionary();
        }

        public ReadOnlyScope(Dictionary<string, T> dictionary)
        {
            // Copied into a new dictionary, so later changes to the caller's dictionary do not
            // reach this scope.
            _Dictionary = new Dictionary<string, T>(dictionary);
        }
    }

    /// <summary>
    /// Applies the map on every read and on every enumeration rather than storing results, so
    /// reading the same key twice runs map twice.
    /// </summary>
    public class LazyScopeMap<TSource, TResult> : IScope<TResult>
    {
        private readonly IScope<TSource> _Source;
        private readonly Func<TSource, TResult> _Map;

        public LazyScopeMap(IScope<TSource> source, Func<TSource, TResult> map)
        {
            this._Source = source;
            this._Map = map;
        }

        public bool ContainsKey(string key)
        {
            return _Source.ContainsKey(key);
        }

        /// <summary>
        /// A missing key fails in the source indexer before map is called.
        /// </summary>
        public TResult this[string key] => _Map(_Source[key]);

        public IEnumerable<string> Keys => _Source.Keys;

        public IEnumerator<INamedPair<TResult>> GetEnumerator()
        {
            return _Source.Select(pair => new NamedPair<TResult>(pair.Name, _Map(pair.Value))).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool TryGetValue(string key, out TResult value)
        {
            if (_Source.TryGetValue(key, out var valueSource))
            {
                value = _Map(valueSource);
                return true;
            }
            else
            {
                // On a miss the out value is the default of TResult and map is not called.
                value = default;
                return false;
            }
        }
    }

    /// <summary>
    /// Works like LazyScopeMap, but each instance owns one cache keyed by source value, not by
    /// name, so map runs once per distinct value.
    /// </summary>
    public class MemoizingScopeMap<TSource, TResult> : LazyScopeMap<TSource, TResult>
    {
        public MemoizingScopeMap(IScope<TSource> source, Func<TSource, TResult> map)
            : base(source, MapAndMemoize(new Dictionary<TSource, TResult>(), map))
        {
        }

        private static Func<TSource, TResult> MapAndMemoize(
            Dictionary<TSource, TResult> cache,
            Func<TSource, TResult> map
        )
        {
            return delegate(TSource source)
            {
                // Cache hits use TSource equality: if names a and b both hold the value 5, map(5)
                // runs on the first read and the second read returns the cached result.
                if (!cache.TryGetValue(source, out var result))
                {
                    result = map(source);
                    cache[source] = result;
                }

                return result;
            };
        }
    }
}
