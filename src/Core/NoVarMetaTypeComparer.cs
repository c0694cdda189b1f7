/*
 * Compares fully concrete meta types by structure: named types by name, and composite types by
 * their ordered members, recursing through the same singleton. Any type variable reached by Equals
 * or GetHashCode raises ArgumentException, so variables must be resolved before these types are
 * compared or hashed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Core
{
    public class NoVarMetaTypeComparer : IEqualityComparer<MetaType>
    {
        public static readonly NoVarMetaTypeComparer Instance = new NoVarMetaTypeComparer();

        private NoVarMetaTypeComparer() { }

        public bool Equals(MetaType x, MetaType y)
        {
            if (x == null) {
                return y == null;
            } else if (y == null) {
                return false;
            }
            // The variable check runs before the kind check, so comparing a variable with a named
            // type throws instead of returning false.
            if (x.TypeKind == TypeKind.Variable || y.TypeKind == TypeKind.Variable) {
                throw new ArgumentException("Cannot compare type variables.");
            } else if (x.TypeKind != y.TypeKind) {
                return false;
            }
            switch (x.TypeKind) {
                case TypeKind.Named:
                    return ((NamedType)x).Name.Equals(((NamedType)y).Name);
                case TypeKind.Composite:
                    // Passing Instance makes SequenceEqual recurse with this comparer, so
                    // variables nested inside members are rejected too whenever they are reached.
                    return ((CompositeType)x).Members.SequenceEqual(((CompositeType)y).Members, Instance);
                default:
                    throw new NotSupportedException($"Type kind not supported: '{x.TypeKind}'");
            }
        }

        public int GetHashCode(MetaType obj)
        {
            if (obj == null) {
                return 0;
            }
            switch (obj.TypeKind) {
                case TypeKind.Variable:
                    throw new ArgumentException("Cannot compare type variables.");
                case TypeKind.Named:
                    return ((NamedType)obj).Name.GetHashCode();
                case TypeKind.Composite:
                    int hash = 17;
                    foreach (var member in ((CompositeType)obj).Members) {
                        hash = hash * 31 + Instance.GetHashCode(member);
                    }
                    return hash;
                default:
                    throw new NotSupportedException($"Type kind not supported: '{obj.TypeKind}'");
            }
        }
    }
}
