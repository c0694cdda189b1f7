/*
 * A collection of stored items addressed by name. Add and Set each give an item of a given
 * UniversalType, and Remove reports through its Boolean whether anything was removed.
 */
using System;
using Utilities;

namespace TreeLanguage.Core.Cache
{
    public interface IUniversalDatabase<out TItem> : INamedPairs<TItem>
        where TItem : IUniversalDatabaseItem
    {
        TItem Add(String name, UniversalType type);
        TItem Set(String name, UniversalType type);
        Boolean Remove(String name);
    }
}
