/*
 * Holds an immutable map from a type key to a single attribute value, filled either by
 * constructors that key each attribute by its runtime type or by Add/Single, which take the key
 * explicitly. Lookups use typeof(T) as the key, so an attribute is found only under exactly the
 * type it was stored with. Code turns the values back into array source text by joining each
 * attribute's own Code through LambdaTerm.GetArrayCode. GroupAttributes merges several sets into a
 * GroupedAttributeSet that keeps every value seen for each key.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    /// <summary>
    /// Stores a mapping from TypeAttribute types to their respective data,
    /// and can be used to recreate the source.
    /// </summary>
    public class AttributeSet
    {
        public static readonly AttributeSet Empty = new AttributeSet(ImmutableDictionary.Create<Type, ITypeAttribute>());

        public static AttributeSet Single(Type type, ITypeAttribute value)
        {
            return Empty.Add(type, value);
        }

        public AttributeSet Add(Type type, ITypeAttribute value)
        {
            // Each call returns a new set and leaves this one unchanged, so sets can be shared
            // freely. With the ImmutableDictionary behind Empty, adding a key already present with
            // a different value throws.
            return new AttributeSet(
                Source.Add(type, value)
                );
        }

        public static AttributeSet Single<T>(T value)
            where T : ITypeAttribute
        {
            // The key is the static type T, not the value's runtime type, so
            // Single<ITypeAttribute>(x) files x under the interface and GetOrNull<NameAttribute>
            // will not find it.
            return Single(typeof(T), value);
        }

        public readonly IImmutableDictionary<Type, ITypeAttribute> Source;

        public string Code
        {
            get { return GetCode(); }
        }

        private string GetCode()
        {
            // Values appear in whatever order the dictionary enumerates them, which need not match
            // the order they were added.
            return LambdaTerm.GetArrayCode(
                Source.Values.Select(attr => attr.Code)
                );
        }

        public AttributeSet(IImmutableDictionary<Type, ITypeAttribute> source)
        {
            Source = source;
        }

        public AttributeSet(IEnumerable<ITypeAttribute> attributes)
            : this(
                attributes.ToImmutableDictionary(attr => attr.GetType(), attr => attr)
                )
        { }

        public AttributeSet(params ITypeAttribute[] attributes)
            : this(attributes.AsEnumerable())
        { }

        /// <summary>
        /// Gets the value of the attribute, or nothing if it is not present in this set.
        /// </summary>
        public IMaybe<T> GetOrNothing<T>()
            where T : ITypeAttribute
        {
            return Source.TryGetValue(typeof(T)).Cast<T>();
        }

        /// <summary>
        /// Gets the value of the attribute, or null if it is not present in this set.
        /// </summary>
        public T GetOrNull<T>()
            where T : class, ITypeAttribute
        {
            ITypeAttribute result;

            if (Source.TryGetValue(typeof(T), out result))
            {
                // This only succeeds if the value filed under typeof(T) really is a T, which holds
                // for the constructors but is not checked by Add.
                return (T)result;
            }
            else
            {
                return null;
            }
        }

        public static GroupedAttributeSet GroupAttributes(IEnumerable<AttributeSet> sets)
        {
            // One list per attribute type, spanning all the given sets; types absent from every
            // set get no entry.
            var builder = ImmutableDictionary.CreateBuilder<Type, ILinkedList<ITypeAttribute>>();

            foreach (var set in sets)
            {
                foreach (var attr in set.Source)
                {
                    ILinkedList<ITypeAttribute> others;

                    if (!builder.TryGetValue(attr.Key, out others))
                    {
                        others = LinkedList.Empty<ITypeAttribute>();
                    }

                    // Cons puts the newest value at the head, so the value from the last set comes
                    // first. For example, sets with names x then y give Name -> [y, x], and
                    // GroupedAttributeSet.GetFirstName returns y.
                    builder[attr.Key] = others.Cons(attr.Value);
                }
            }

            return new GroupedAttributeSet(builder.ToImmutable());
        }
    }
}
