/*
 * Models a small structural type language for stored data: simple string, number and boolean
 * types, lists of one item type, objects with ordered named members, and trees. A tree is an
 * object with a value member and a list of child trees of the same item type. Each type carries a
 * kind whose high bits pick the variant, and Switch dispatches on those bits to one of four
 * handlers. IsSameAs compares types structurally and can ignore member names, so two objects then
 * match by member order and types alone. FromJsonSchema converts a JSON schema into these types,
 * rejecting untyped or self-containing schemas and optionally wrapping non-required properties in
 * lists.
 */
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;
using System;
using System.Linq;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Core.Runtime;
using Utilities;

namespace TreeLanguage.Core.Cache
{
    public abstract class UniversalType
    {
        /// <summary>
        /// Switch compares only this masked value, while UniversalSimpleType.Switch compares the
        /// full Kind.
        /// </summary>
        public UniversalTypeKind HighKind
        {
            get { return Kind & UniversalTypeKind.HighBits; }
        }

        public readonly UniversalTypeKind Kind;

        protected UniversalType(UniversalTypeKind kind)
        {
            Kind = kind;
        }

        public abstract bool IsSameAs(UniversalType other, bool ignoreNames);

        /// <summary>
        /// A kind whose high bits match none of the four cases throws; the cast in each branch
        /// relies on the kind agreeing with the runtime class.
        /// </summary>
        public T Switch<T>(Func<UniversalSimpleType, T> takeSimple, Func<UniversalListType, T> takeList, Func<UniversalObjectType, T> takeObject, Func<UniversalTreeType, T> takeTree)
        {
            switch (HighKind)
            {
                case UniversalTypeKind.Simple:
                    return takeSimple((UniversalSimpleType)this);
                case UniversalTypeKind.List:
                    return takeList((UniversalListType)this);
                case UniversalTypeKind.Object:
                    return takeObject((UniversalObjectType)this);
                case UniversalTypeKind.Tree:
                    return takeTree((UniversalTreeType)this);
                default:
                    throw new System.Exception(string.Format("Unsupported dump type kind: '{0}'.", Kind));
            }
        }

        public void Switch(Action<UniversalSimpleType> takeSimple, Action<UniversalListType> takeList, Action<UniversalObjectType> takeObject, Action<UniversalTreeType> takeTree)
        {
            Switch(takeSimple.MakeVoidFunc(), takeList.MakeVoidFunc(), takeObject.MakeVoidFunc(), takeTree.MakeVoidFunc());
        }

        public const string JSON_VALUE_NAME = "value";

        /// <summary>
        /// Returns the named extension value when it is a JSON string, and null when the extension
        /// is absent, not a plain value, or not a string.
        /// </summary>
        private static string GetExtensionString(JSchema schema, string name)
        {
            JToken schemaToken;
            return schema.ExtensionData != null && schema.ExtensionData.TryGetValue(name, out schemaToken) && schemaToken is JValue value ? value.Value as string : null;
        }

        /// <summary>
        /// ancestors holds the schemas on the path from the root to here; meeting this schema again
        /// means it contains itself, which throws instead of recursing forever. Only array and
        /// object schemas add themselves, since only they recurse.
        /// </summary>
        public static UniversalType FromJsonSchema(JSchema schema, bool requireAll, IImmutableSet<JSchema> ancestors)
        {
            if (!schema.Type.HasValue)
                throw new System.InvalidOperationException("Json schema must have a type.");
            if (ancestors.Contains(schema))
                throw new ArgumentException("Recursive JSON shema is not supported.");
            switch (schema.Type.Value)
            {
                // Untyped and null schemas fall back to string.
                case JSchemaType.String:
                case JSchemaType.None:
                case JSchemaType.Null:
                    return UniversalSimpleType.String;
                // Integers and fractional numbers share one number type.
                case JSchemaType.Integer:
                case JSchemaType.Number:
                    return UniversalSimpleType.Number;
                case JSchemaType.Boolean:
                    return UniversalSimpleType.Bool;
                case JSchemaType.Array:
                    {
                        // Exactly one item schema is accepted; arrays with several item schemas,
                        // or none, throw.
                        if (schema.Items.Count != 1)
                            throw new ArgumentException("Array must have a single item", nameof(schema));
                        var item = FromJsonSchema(schema.Items[0], requireAll, ancestors.Add(schema));
                        return new UniversalListType(item);
                    }
                case JSchemaType.Object:
                    {
                        var required = ImmutableHashSet.ToImmutableHashSet(schema.Required);
                        var newAncestors = ancestors.Add(schema);
                        return new UniversalObjectType
                        (
                            schema.Properties.Select(kvp =>
                            {
                                var typeItem = FromJsonSchema(kvp.Value, requireAll, newAncestors);
                                // A property keeps its own type when requireAll is set, when it is
                                // already a list, or when the schema marks it required; otherwise
                                // it is wrapped in a list. With requireAll false and required
                                // ["a"]: a: string stays String, b: number becomes [ Number ], and
                                // c: array of string stays [ String ] instead of nesting.
                                var type = requireAll || typeItem.Kind == UniversalTypeKind.List || required.Contains(kvp.Key) ? typeItem : new UniversalListType(typeItem);
                                return new UniversalObjectMember(kvp.Key, type);
                            }).ToArray()
                        );
                    }
            }
            // Reached by schema types no case above lists, such as combined flag values.
            throw new ArgumentException(string.Format("Cannot convert json type '{0}' to universal type.", schema.Type));
        }

        public static UniversalType FromJsonSchema(JSchema schema)
        {
            // Every property counts as required unless the root schema's "optionals" extension is
            // the string "list". Traversal starts with no ancestors.
            return FromJsonSchema(schema, GetExtensionString(schema, "optionals") != "list", ImmutableHashSet.Create<JSchema>());
        }

        public static UniversalType FromJsonSchema(string json)
        {
            return FromJsonSchema(JSchema.Parse(json));
        }
    }

    public sealed class UniversalSimpleType : UniversalType
    {
        public UniversalSimpleType(UniversalTypeKind kind)
            : base(kind)
        {
        }

        /// <summary>
        /// Shared instances for the three simple kinds; comparison goes by Kind, so separately
        /// built simple types of the same kind also match.
        /// </summary>
        public readonly static UniversalSimpleType String = new UniversalSimpleType(UniversalTypeKind.String);
        public readonly static UniversalSimpleType Number = new UniversalSimpleType(UniversalTypeKind.Number);
        public readonly static UniversalSimpleType Bool = new UniversalSimpleType(UniversalTypeKind.Boolean);

        public override string ToString()
        {
            return Kind.ToString();
        }

        /// <summary>
        /// Compares the full Kind, so it tells the three simple kinds apart; any other kind throws.
        /// </summary>
        public T Switch<T>(Func<T> takeString, Func<T> takeNumber, Func<T> takeBool)
        {
            switch (Kind)
            {
                case UniversalTypeKind.String:
                    return takeString();
                case UniversalTypeKind.Number:
                    return takeNumber();
                case UniversalTypeKind.Boolean:
                    return takeBool();
                default:
                    throw new System.Exception(string.Format("Unsupported dump type kind: '{0}'.", Kind));
            }
        }

        public void Switch(Action takeString, Action takeNumber, Action takeBool)
        {
            Switch(takeString.MakeVoidFunc(), takeNumber.MakeVoidFunc(), takeBool.MakeVoidFunc());
        }

        /// <summary>
        /// ignoreNames has no effect here, since simple types carry no names.
        /// </summary>
        public bool IsSameAs(UniversalSimpleType other, bool ignoreNames)
        {
            return other != null && Kind == other.Kind;
        }

        public override bool IsSameAs(UniversalType other, bool ignoreNames)
        {
            return IsSameAs(other as UniversalSimpleType, ignoreNames);
        }

    }

    public sealed class UniversalListType : UniversalType
    {
        public readonly UniversalType ItemType;

        public UniversalListType(UniversalType itemType)
            : base(UniversalTypeKind.List)
        {
            ItemType = itemType;
        }

        public override string ToString()
        {
            return string.Format("[ {0} ]", ItemType.ToString());
        }

        /// <summary>
        /// Lists match when their item types match, compared recursively.
        /// </summary>
        public bool IsSameAs(UniversalListType other, bool ignoreNames)
        {
            return other != null && ItemType.IsSameAs(other.ItemType, ignoreNames);
        }

        public override bool IsSameAs(UniversalType other, bool ignoreNames)
        {
            return IsSameAs(other as UniversalListType, ignoreNames);
        }
    }

    public sealed class UniversalTreeType : UniversalObjectType
    {
        public const string ValueName = JSON_VALUE_NAME;
        public const string ChildrenName = "children";

        public readonly UniversalType ItemType;
        private readonly Lazy<UniversalObjectType> _Decompose;
        public UniversalObjectType Decompose { get { return _Decompose.Value; } }

        /// <summary>
        /// Members are built lazily through CreateMembers because the children member holds another
        /// tree of the same item type; building them eagerly would construct trees without end.
        /// </summary>
        public UniversalTreeType(UniversalType itemType)
            : base(UniversalTypeKind.Tree, new Lazy<ICountable<UniversalObjectMember>>(CreateMembers(itemType)))
        {
            ItemType = itemType;
            // Decompose has the same members but Object kind, so Switch sends it to the object
            // handler rather than the tree handler.
            _Decompose = new Lazy<UniversalObjectType>(() => new UniversalObjectType(Members));
        }

        private static Func<ICountable<UniversalObjectMember>> CreateMembers(UniversalType itemType)
        {
            return () => Countable.Units(new UniversalObjectMember(ValueName, itemType), new UniversalObjectMember(ChildrenName, new UniversalListType(new UniversalTreeType(itemType))));
        }

        public override string ToString()
        {
            return "<" + ItemType.ToString() + ">";
        }

        /// <summary>
        /// Trees compare only by item type and only with other trees, so a tree does not match a
        /// plain object even when the members agree.
        /// </summary>
        public bool IsSameAs(UniversalTreeType other, bool ignoreNames)
        {
            return other != null && ItemType.IsSameAs(other.ItemType, ignoreNames);
        }

        public override bool IsSameAs(UniversalType obj, bool ignoreNames)
        {
            return IsSameAs(obj as UniversalTreeType, ignoreNames);
        }
    }

    public class UniversalObjectType : UniversalType
    {
        /// <summary>
        /// Name-to-position map built on first use; with duplicate member names the later position
        /// wins.
        /// </summary>
        private readonly Lazy<Dictionary<string, int>> _MemberIndexes;
        private readonly Lazy<ICountable<UniversalObjectMember>> _Members;

        /// <summary>
        /// Finds the position by name, then the member; an unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        public UniversalObjectMember this[string name]
        {
            get
            {
                return _Members.Value[_MemberIndexes.Value[name]];
            }
        }

        public UniversalObjectMember this[int index]
        {
            get
            {
                return Members[index];
            }
        }

        public ICountable<UniversalObjectMember> Members
        {
            get
            {
                return _Members.Value;
            }
        }

        public IReadOnlyDictionary<string, int> MemberIndexes
        {
            get
            {
                return _MemberIndexes.Value;
            }
        }

        protected UniversalObjectType(UniversalTypeKind typeKind, Lazy<ICountable<UniversalObjectMember>> members)
            : base(typeKind)
        {
            _Members = members;
            // Reads Members, so for a tree, building the index also forces the lazy member list.
            _MemberIndexes = new Lazy<Dictionary<string, int>>(() =>
            {
                var result = new Dictionary<string, int>();
                for (var i = 0; i < Members.Count; i++)
                    result[Members[i].Name] = i;
                return result;
            });
        }

        public UniversalObjectType(ICountable<UniversalObjectMember> members)
            : this(UniversalTypeKind.Object, new Lazy<ICountable<UniversalObjectMember>>(() => members))
        {
        }

        public UniversalObjectType(params UniversalObjectMember[] members)
            : this(members.AsCountable())
        {
        }

        public bool ContainsMember(string name)
        {
            return _MemberIndexes.Value.ContainsKey(name);
        }

        public override string ToString()
        {
            // Members a: String and b: Number give "{ a: String, b: Number }".
            return string.Format("{{{0} }}", string.Join(",", Members.SelectLazy(member => " " + member.ToString())));
        }

        /// <summary>
        /// After the count check, members are compared pairwise in order, so the same members in
        /// another order do not match.
        /// </summary>
        private bool MembersEqual(ICountable<UniversalObjectMember> others, bool ignoreNames)
        {
            if (Members.Count != others.Count)
                return false;
            return Members.Zip(others, (a, b) => new { A = a, B = b }).All(i => i.A.IsSameAs(i.B, ignoreNames));
        }

        public bool IsSameAs(UniversalObjectType other, bool ignoreNames)
        {
            return other != null && MembersEqual(other.Members, ignoreNames);
        }

        public override bool IsSameAs(UniversalType other, bool ignoreNames)
        {
            return IsSameAs(other as UniversalObjectType, ignoreNames);
        }
    }

    public sealed class UniversalObjectMember
    {
        public readonly string Name;
        public readonly UniversalType Type;

        public UniversalObjectMember(string name, UniversalType type)
        {
            Name = name;
            Type = type;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Name, Type);
        }

        public bool IsSameAs(UniversalObjectMember other, bool ignoreNames)
        {
            // Names are compared with string.Equals, which is ordinal and case-sensitive; with
            // ignoreNames only the types must match.
            return other != null && Type.IsSameAs(other.Type, ignoreNames) && (ignoreNames || Name.Equals(other.Name));
        }
    }
}
