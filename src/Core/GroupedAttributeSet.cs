/*
 * Read side of AttributeSet.GroupAttributes: maps each attribute type to the list of all values
 * gathered for it. Lookups go by typeof(T) and cast each list element to T. GetOrEmpty turns a
 * missing key into an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public class GroupedAttributeSet
    {
        public static readonly GroupedAttributeSet Empty = new GroupedAttributeSet(ImmutableDictionary<Type, ILinkedList<ITypeAttribute>>.Empty);

        /// <summary>
        /// Returned by GetFirstName when no NameAttribute list exists or it is empty.
        /// </summary>
        public const string DefaultName = "param";

        public readonly IImmutableDictionary<Type, ILinkedList<ITypeAttribute>> Source;

        public GroupedAttributeSet(IImmutableDictionary<Type, ILinkedList<ITypeAttribute>> source)
        {
            Source = source;
        }

        public IMaybe<ILinkedList<T>> GetOrNothing<T>()
            where T : ITypeAttribute
        {
            return
                Source.TryGetValue(typeof(T)).Select(
                    list => list.Cast<T>()
                    );
        }

        public ILinkedList<T> GetOrEmpty<T>()
            where T : ITypeAttribute
        {
            return
                GetOrNothing<T>().Else(
                    () => LinkedList.Empty<T>()
                );
        }

        public string GetFirstName()
        {
            // The If guard keeps First from running on an empty list. The head of the list is the
            // name from the last set grouped.
            return
                GetOrNothing<NameAttribute>().If(
                    names => names.Any()
                ).Select(names => names.Select(name => name.Value).First()).Else(DefaultName);
        }
    }
}
