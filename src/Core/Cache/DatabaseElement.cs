/*
 * Exposes each item of an underlying typed database as a named built-in element of the language
 * environment. It keeps a lookup dictionary, an environment page and the database itself in step
 * as items are added, replaced or removed. A DatabaseElement wraps one item: its name is the
 * prefix joined to the item name, its closed type comes from converting the item's universal type,
 * and its value comes from reading the item through the converter. LambdaDatabase<TItem> builds
 * one element per existing entry inside a single page transaction, then serves lookups from its
 * dictionary. Add, Set and Remove each refuse to run while the page is in a transaction, and each
 * changes the database and the page before the dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Cache
{
    /// <summary>
    /// Abstract base; the generic subclass below only adds a typed view of the stored item.
    /// </summary>
    public abstract class DatabaseElement : BuiltInElement, IUniversalDatabaseItem
    {
        private readonly UniversalType _UniversalType;
        private readonly IUniversalToLambdaConverter _Converter;
        public UniversalType UniversalType { get { return _UniversalType; } }
        public IUniversalToLambdaConverter Converter { get { return _Converter; } }

        public string ItemName { get; }

        private readonly IUniversalDatabaseItem _DatabaseItem;
        public IUniversalDatabaseItem DatabaseItem { get { return _DatabaseItem; } }

        
        /// <summary>
        /// Receives the closed type and thunk already computed, so the public constructor can
        /// derive both from converter and item inside its initializer. The full element name is
        /// prefix + name, while ItemName keeps the bare name: prefix "db." and name "x" give "db.x"
        /// and "x".
        /// </summary>
        private DatabaseElement(string prefix, string name, IUniversalToLambdaConverter converter, UniversalType universalType, IUniversalDatabaseItem databaseItem, ClosedType closedType, IStackAction<ILambdaValue> getThunk)
            : base(prefix + name, closedType, getThunk)
        {
            ItemName = name;
            _Converter = converter;
            _UniversalType = universalType;
            _DatabaseItem = databaseItem;
        }

        /// <summary>
        /// The reader is not created here but inside the lambda handed to StackMonad.Replace, so
        /// the item is read when that action runs rather than when the element is built.
        /// </summary>
        public DatabaseElement(string prefix, string name, IUniversalToLambdaConverter converter, UniversalType universalType, IUniversalDatabaseItem databaseItem)
            : this(prefix, name, converter, universalType, databaseItem, new ClosedType(converter.ConvertType(universalType), AttributeSet.Empty), StackMonad.Replace(() => UniversalToLambdaConverterHelpers.ConvertValue(converter, databaseItem.CreateReader())))
        {
        }

        /// <summary>
        /// Both reader and writer come from the wrapped item; the element holds no data of its own.
        /// </summary>
        public IUniversalDataWriter CreateWriter()
        {
            return DatabaseItem.CreateWriter();
        }

        public IUniversalDataReader CreateReader()
        {
            return DatabaseItem.CreateReader();
        }
    }

    public sealed class DatabaseElement<TItem> : DatabaseElement where TItem : class, IUniversalDatabaseItem
    {
        /// <summary>
        /// Hides the base property with a cast back to TItem; the only constructor takes a TItem,
        /// so the stored item always has that type or is null.
        /// </summary>
        public TItem DatabaseItem { get { return (TItem)base.DatabaseItem; } }
        public DatabaseElement(string prefix, string name, IUniversalToLambdaConverter converter, UniversalType universalType, TItem databaseItem)
            : base(prefix, name, converter, universalType, databaseItem)
        {
        }
    }

    public class LambdaDatabase<TItem> : IUniversalDatabase<DatabaseElement>
        where TItem : class, IUniversalDatabaseItem
    {
        /// <summary>
        /// Name lookup for the elements; every method that changes the page changes this dictionary
        /// too, so both hold the same elements.
        /// </summary>
        private readonly Dictionary<string, DatabaseElement<TItem>> Dictionary = new Dictionary<string, DatabaseElement<TItem>>();
        private readonly EnvironmentManager.Page<DatabaseElement<TItem>> Page;
        private readonly IUniversalDatabase<TItem> Database;
        private readonly IUniversalToLambdaConverter Converter;
        private readonly string Prefix;

        public DatabaseElement<TItem> this[string name] { get { return Dictionary[name]; } }
        DatabaseElement INamedPairs<DatabaseElement>.this[string name] { get { return Dictionary[name]; } }

        public IObservableSet<DatabaseElement<TItem>> Items { get { return Page; } }
        public LambdaDatabase(string prefix, EnvironmentManager envManager, IUniversalToLambdaConverter converter, IUniversalDatabase<TItem> database)
        {
            Prefix = prefix;
            Page = new EnvironmentManager.Page<DatabaseElement<TItem>>(InternalTermSource.Instance, envManager);
            Converter = converter;
            Database = database;
            // Existing entries are added inside one page transaction, and the dictionary is filled
            // alongside so both end with the same elements.
            TransactionManager.PerformTransaction(Page, () =>
            {
                foreach (var i in database)
                {
                    var element = new DatabaseElement<TItem>(Prefix, i.Name, Converter, i.Value.UniversalType, i.Value);
                    Page.Add(element);
                    Dictionary.Add(i.Name, element);
                }
            });
        }

        /// <summary>
        /// Replaces an existing element with one of the new type, or falls back to Add for an
        /// unknown name. For an existing name, a placeholder with no item is first swapped into a
        /// clone of the environment manager. Then the database entry is set to the new type, and
        /// the resulting element replaces the old one in the page and the dictionary.
        /// </summary>
        public DatabaseElement<TItem> Set(string name, UniversalType type)
        {
            if (Page.InTransaction)
                throw new System.InvalidOperationException("Cannot add element while page is in a transaction.");
            DatabaseElement<TItem> old;
            if (Dictionary.TryGetValue(name, out old))
            {
                var tempElement = new DatabaseElement<TItem>(Prefix, name, Converter, type, default(TItem));
                Page.EnvManager.Clone(InternalTermSource.Instance).Replace(old, tempElement);

                var item = Database.Set(name, type);
                var element = new DatabaseElement<TItem>(Prefix, name, Converter, type, item);
                Page.Replace(old, element);
                Dictionary[name] = element;
                return element;
            }
            else
            {
                return Add(name, type);
            }
        }

        /// <summary>
        /// A duplicate name throws before the database is touched. If the page rejects the new
        /// element, the database entry just created is removed again and the exception rethrown, so
        /// neither the database nor the dictionary keeps the name.
        /// </summary>
        public DatabaseElement<TItem> Add(string name, UniversalType type)
        {
            if (Page.InTransaction)
                throw new System.InvalidOperationException("Cannot add element while page is in a transaction.");
            if (Dictionary.ContainsKey(name))
                throw new System.ArgumentException("An element with this name already exists.");
            var item = Database.Add(name, type);
            var element = new DatabaseElement<TItem>(Prefix, name, Converter, type, item);
            try
            {
                Page.Add(element);
            }
            catch
            {
                Database.Remove(name);
                throw;
            }
            Dictionary.Add(name, element);
            return element;
        }

        /// <summary>
        /// An unknown name returns false and changes nothing. The element leaves the page first; if
        /// the database removal then throws, the element is added back to the page and the
        /// dictionary is left untouched, so the name stays known.
        /// </summary>
        public bool Remove(string itemName)
        {
            if (Page.InTransaction)
                throw new System.InvalidOperationException("Cannot remove element while page is in a transaction.");
            DatabaseElement<TItem> element;
            if (Dictionary.TryGetValue(itemName, out element))
            {
                try
                {
                    Page.Remove(element);
                }
                catch
                {
                    throw;
                }
                try
                {
                    Database.Remove(itemName);
                }
                catch
                {
                    Page.Add(element);
                    throw;
                }
                Dictionary.Remove(itemName);
                return true;
            }
            return false;
        }

        public bool ContainsName(string name)
        {
            return Dictionary.ContainsKey(name);
        }

        /// <summary>
        /// Returns an empty maybe for an unknown name, whereas the indexers throw
        /// KeyNotFoundException.
        /// </summary>
        public IMaybe<DatabaseElement<TItem>> TryGetValue(string name)
        {
            return Dictionary.TryGetValue(name);
        }

        /// <summary>
        /// Enumerates name/element pairs from the dictionary, not from the page.
        /// </summary>
        public IEnumerator<INamedPair<DatabaseElement<TItem>>> GetEnumerator()
        {
            return Dictionary.ToNamedPairs().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Explicit interface members forward to the typed methods, so callers through the
        /// non-generic interface get the same checks.
        /// </summary>
        DatabaseElement IUniversalDatabase<DatabaseElement>.Add(string name, UniversalType type)
        {
            return Add(name, type);
        }

        DatabaseElement IUniversalDatabase<DatabaseElement>.Set(string name, UniversalType type)
        {
            return Set(name, type);
        }

        IMaybe<DatabaseElement> INamedPairs<DatabaseElement>.TryGetValue(string name)
        {
            return TryGetValue(name);
        }

        IEnumerator<INamedPair<DatabaseElement>> IEnumerable<INamedPair<DatabaseElement>>.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
