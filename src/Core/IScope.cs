/*
 * A read-only lookup by name, with the dictionary shape of ContainsKey, the indexer, Keys and
 * TryGetValue, that can also be enumerated as named pairs.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface IScope<T> : IEnumerable<INamedPair<T>>
    {
        bool ContainsKey(string key);
        T this[string key] { get; }
        IEnumerable<string> Keys { get; }
        bool TryGetValue(string key, out T value);
    }
}
