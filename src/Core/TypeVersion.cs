/*
 * Describes a type as a base name plus a list of sizes, one per layer of composite nesting, and
 * converts between that form and a MetaType. GenerateType builds nested composites whose first
 * member is the next layer inward and whose remaining members are fresh type variables. FromType
 * walks a resolved type back down the first members, recording each composite's member count minus
 * one. Equality and hashing use the name and the size sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TreeLanguage.Core.TypeChecking;
using Utilities;

namespace TreeLanguage.Core
{
    public class TypeVersion
    {
        public readonly string Name;
        public readonly ILinkedList<int> Sizes;

        public string Code => GetCode();

        public TypeVersion(string name, ILinkedList<int> sizes)
        {
            if (name == null) {
                throw new ArgumentNullException(nameof(name));
            } else if (sizes == null) {
                throw new ArgumentNullException(nameof(sizes));
            }
            Name = name;
            Sizes = sizes;
        }

        private string GetCode()
        {
            return GenerateType().ToString(Substitutions.Empty, false, false);
        }

        private static CompositeType MakeComposite(ICountable<MetaType> members)
        {
            // The origin records the number of members after the first, which is the size this
            // layer was built from.
            return new CompositeType(members, new ExplicitOrigin("ConstrainedType", members.Count - 1));
        }

        private static MetaType GenerateType(string name, ILinkedList<int> constraints, Func<string, MetaType> makeNamed)
        {
            // The head size wraps the tail: for name List with sizes [2], the result is a
            // composite of NamedType List and two new variables; sizes [1, 2] put that composite
            // inside another with one variable.
            return constraints.Read((head, tail) =>
            {
                return MakeComposite(
                    Countable.Unit(GenerateType(name, tail, makeNamed))
                    .Concat(Enumerable.Range(0, head).Select(i => new TypeVariable()))
                    .ToCountable());
            }, () => makeNamed(name));
        }

        public MetaType GenerateType()
        {
            return GenerateType(Name, Sizes, name => new NamedType(name));
        }

        public override string ToString()
        {
            return $"Type Version of '{Name}'";
        }

        private static IMaybe<TypeVersion> _FromType(Substitutions substitutions, MetaType type)
        {
            switch (type.TypeKind) {
                case TypeKind.Named:
                    return Maybe.Just(new TypeVersion(((NamedType)type).Name, LinkedList.Empty<int>()));
                case TypeKind.Composite:
                    var composite = (CompositeType)type;
                    // The first member is resolved through the substitutions before recursing; a
                    // variable or any other kind at the base yields Nothing.
                    return _FromType(substitutions, composite.Members[0].Val(substitutions))
                        .Select(tv => new TypeVersion(tv.Name, LinkedList.Cons(composite.Members.Count - 1, tv.Sizes)));
                default:
                    return Maybe.Nothing<TypeVersion>();
            }
        }

        public static IMaybe<TypeVersion> FromType(Substitutions substitutions, MetaType type)
        {
            return _FromType(substitutions, type.Val(substitutions));
        }

        public bool Equals(TypeVersion other)
        {
            if (other == null) {
                return false;
            }
            return Name.Equals(other.Name) && Sizes.SequenceEqual(other.Sizes);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TypeVersion);
        }

        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 31 + Name.GetHashCode();
            foreach (var size in Sizes) {
                hash = hash * 31 + size.GetHashCode();
            }
            return hash;
        }
    }
}
