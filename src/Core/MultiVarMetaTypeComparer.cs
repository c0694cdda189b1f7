/*
 * Compares meta types by structure while treating type variables as equal up to a consistent
 * one-to-one renaming. Equals threads two dictionaries through the recursion so that each variable
 * on one side stays bound to exactly one variable on the other. Named types match by name, and
 * composites match member by member in order. GetHashCode gives every variable the same constant,
 * and TypeContains applies this equality to each nested composite member.
 */
using System;
using System.Collections.Generic;
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Core
{
    public class MultiVarMetaTypeComparer : IEqualityComparer<MetaType>
    {
        public static readonly MultiVarMetaTypeComparer Instance = new MultiVarMetaTypeComparer();

        private MultiVarMetaTypeComparer() { }

        /// <summary>
        /// Walks both sequences in lockstep and returns false on the first mismatched pair or when
        /// one runs out before the other, so two empty sequences count as equal.
        /// </summary>
        private static bool CompareEach<T>(IEnumerable<T> left, IEnumerable<T> right, Func<T, T, bool> comparer)
        {
            using (var leftEnumerator = left.GetEnumerator())
            using (var rightEnumerator = right.GetEnumerator()) {
                while (leftEnumerator.MoveNext()) {
                    if (!rightEnumerator.MoveNext()) {
                        return false;
                    }
                    if (!comparer(leftEnumerator.Current, rightEnumerator.Current)) {
                        return false;
                    }
                }
                return !rightEnumerator.MoveNext();
            }
        }

        public bool Equals(MetaType x, MetaType y)
        {
            return Equals(x, y, new Dictionary<TypeVariable, TypeVariable>(), new Dictionary<TypeVariable, TypeVariable>());
        }

        private bool Equals(MetaType x, MetaType y, Dictionary<TypeVariable, TypeVariable> xyMap, Dictionary<TypeVariable, TypeVariable> yxMap)
        {
            if (x == null) {
                return y == null;
            } else if (y == null) {
                return false;
            }
            if (x.TypeKind != y.TypeKind) {
                return false;
            }
            switch (x.TypeKind) {
                case TypeKind.Variable:
                    var xVar = (TypeVariable)x;
                    var yVar = (TypeVariable)y;
                    TypeVariable xmapped;
                    // Example: comparing (a, a) with (b, c), the first pair binds a to b, then the
                    // second pair finds a already mapped to b and fails because c is not b.
                    if (xyMap.TryGetValue(xVar, out xmapped)) {
                        return yVar == xmapped;
                    }
                    TypeVariable ymapped;
                    if (yxMap.TryGetValue(yVar, out ymapped)) {
                        return xVar == ymapped;
                    }
                    // Both directions are recorded so the renaming stays one-to-one; without
                    // yxMap, (a, b) would match (c, c).
                    xyMap[xVar] = yVar;
                    yxMap[yVar] = xVar;
                    return true;
                case TypeKind.Named:
                    return ((NamedType)x).Name.Equals(((NamedType)y).Name);
                case TypeKind.Composite:
                    // The maps are shared across members, so a binding made while comparing one
                    // member constrains the later ones.
                    return CompareEach(((CompositeType)x).Members, ((CompositeType)y).Members, (l, r) => Equals(l, r, xyMap, yxMap));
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
                    // A constant, because equal types may use different variables; every variable
                    // therefore lands in the same hash bucket.
                    return 1;
                case TypeKind.Named:
                    return ((NamedType)obj).Name.GetHashCode();
                case TypeKind.Composite:
                    int hash = 17;
                    foreach (var member in ((CompositeType)obj).Members) {
                        hash = hash * 31 + GetHashCode(member);
                    }
                    return hash;
                default:
                    throw new NotSupportedException($"Type kind not supported: '{obj.TypeKind}'");
            }
        }

        public static bool TypeContains(MetaType container, MetaType content)
        {
            // Each check goes through the public Equals and starts with fresh maps, so a subterm
            // matches when it has the same shape up to renaming; any type variable container
            // matches any variable content.
            if (Instance.Equals(container, content)) {
                return true;
            }
            switch (container.TypeKind) {
                case TypeKind.Variable:
                    return false;
                case TypeKind.Named:
                    return false;
                case TypeKind.Composite:
                    foreach (var member in ((CompositeType)container).Members) {
                        if (TypeContains(member, content)) {
                            return true;
                        }
                    }
                    return false;
                default:
                    throw new NotSupportedException($"Type kind not supported: '{container.TypeKind}'");
            }
        }
    }

}
