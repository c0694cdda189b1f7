/*
 * Two equality comparers for inferred types. GlobalTypeComparer treats two closed global types as
 * equal when their resolved structures match up to a consistent one-to-one renaming of type
 * variables. Each side is resolved through its own substitutions, and one variable map is threaded
 * through the whole recursive walk. SingleVarMetaTypeComparer compares bare meta types under empty
 * substitutions and treats any two variables with the same constraint set as equal, without
 * tracking which variable pairs with which. Both hash only coarse features, such as a name or a
 * count, that equal types share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TreeLanguage.Core.LambdaEnvironment;
using TreeLanguage.Core.TypeChecking;
using Utilities;

namespace TreeLanguage.Core
{
    public class GlobalTypeComparer : IEqualityComparer<IGlobalType>
    {
        public GlobalTypeComparer() { }
        
        public static readonly GlobalTypeComparer Instance = new GlobalTypeComparer();

        /// <summary>
        /// Walks a and b in parallel. typeVarMap records which variable of b each variable of a was
        /// paired with on first sight, so later occurrences must pair the same way. For example,
        /// (x, x) matches (y, y) but not (y, z), because x is already paired with y when z is
        /// reached.
        /// </summary>
        private static bool Compare(
            Substitutions aSubs,
            Substitutions bSubs,
            MetaType a,
            MetaType b,
            Dictionary<TypeVariable, TypeVariable> typeVarMap)
        {
            // Kinds must match first, which also makes the casts below valid for both sides.
            if (a.TypeKind != b.TypeKind)
            {
                return false;
            }

            switch (a.TypeKind)
            {
                case TypeKind.Variable:
                    TypeVariable aVar = (TypeVariable)a;
                    // On the first sighting of aVar, b may be paired with it only if its
                    // constraint set equals aVar's.
                    if (!typeVarMap.TryGetValue(aVar, out var bVar))
                    {
                        // A variable of b already paired with another variable of a is refused, so
                        // the renaming stays one-to-one.
                        bVar = (TypeVariable) b;

                        if (typeVarMap.ContainsValue(bVar) || !aVar.Constraints.SetEquals(bVar.Constraints))
                        {
                            return false;
                        }
                        typeVarMap[aVar] = bVar;
                        return true;
                    }
                    // aVar was seen before, so b must be exactly the variable it was paired with
                    // then.
                    return b == bVar;
                
                case TypeKind.Named:
                    return ((NamedType)a).Name.Equals(((NamedType)b).Name);
                
                case TypeKind.Composite:
                    CompositeType aComp = (CompositeType)a, bComp = (CompositeType)b;
                    if (aComp.Members.Count != bComp.Members.Count)
                    {
                        return false;
                    }

                    if (!aComp.Constraints.SetEquals(bComp.Constraints))
                    {
                        return false;
                    }

                    for (int i = 0; i < aComp.Members.Count; i++)
                    {
                        // Members are resolved through their own side's substitutions before
                        // recursing, so a bound variable is compared by what it stands for.
                        MetaType aMem = aComp.Members[i].Val(aSubs)
                            , bMem = bComp.Members[i].Val(bSubs);

                        if (!Compare(aSubs, bSubs, aMem, bMem, typeVarMap))
                        {
                            return false;
                        }
                    }

                    return true;

                default:
                    throw new NotSupportedException();
            }
        }

        public bool Equals(IGlobalType x, IGlobalType y)
        {
            if (x == null)
            {
                return y == null;
            }
            if (y == null)
            {
                return false;
            }
            
            // Only closed types are compared; an open one makes both Equals and GetHashCode throw.
            if (!x.IsClosed || !y.IsClosed)
            {
                throw new InvalidOperationException("Can only compare closed types.");
            }
            
            // A fresh map is made per call, so pairings from one comparison never carry into
            // another.
            return Compare(x.Substitutions, y.Substitutions, x.ContainedType.Val(x.Substitutions), y.ContainedType.Val(y.Substitutions), new Dictionary<TypeVariable, TypeVariable>());
        }

        /// <summary>
        /// Hashes only the outer shape: a variable's constraint count, a name's hash, or a
        /// composite's member count. Equal types share these, since Compare needs matching kinds,
        /// equal constraint sets, equal names and equal member counts. Renamed variables therefore
        /// hash alike, as they must.
        /// </summary>
        public int GetHashCode(IGlobalType obj)
        {
            if (!obj.IsClosed)
            {
                throw new InvalidOperationException("Can only compare closed types.");
            }
            
            MetaType metaType = obj.ContainedType.Val(obj.Substitutions);

            switch (metaType.TypeKind)
            {
                case TypeKind.Variable:
                    return ((TypeVariable)metaType).Constraints.Count;
                
                case TypeKind.Named:
                    return ((NamedType) metaType).Name.GetHashCode();
                
                case TypeKind.Composite:
                    return ((CompositeType)metaType).Members.Count;
                
                default:
                    throw new NotSupportedException();
            }
        }
    }
    
    public class SingleVarMetaTypeComparer : IEqualityComparer<MetaType>
    {
        private SingleVarMetaTypeComparer() {}

        public static readonly SingleVarMetaTypeComparer Instance = new SingleVarMetaTypeComparer();

        public bool Equals(MetaType x, MetaType y)
        {
            if (x == null)
            {
                return y == null;
            }
            if (y == null)
            {
                return false;
            }

            // Each side is resolved against empty substitutions before kinds are compared.
            MetaType xVal = x.Val(Substitutions.Empty), yVal = y.Val(Substitutions.Empty);

            if (xVal.TypeKind != yVal.TypeKind)
            {
                return false;
            }

            switch (xVal.TypeKind)
            {
                case TypeKind.Variable:
                    // Any two variables with the same constraint set are equal here. A composite
                    // can thus match a different variable pattern, e.g. (x, y) equals (x, x) when
                    // x and y have the same constraints.
                    return yVal.TypeKind == TypeKind.Variable && ((TypeVariable) yVal).Constraints.SetEquals(((TypeVariable)xVal).Constraints);
                
                case TypeKind.Named:
                    return ((NamedType) xVal).Name.Equals(((NamedType) yVal).Name);
                
                case TypeKind.Composite:
                    // Members are compared pairwise with this same comparer; SequenceEqual also
                    // requires equal lengths.
                    return ((CompositeType) xVal).Members.SequenceEqual(((CompositeType) yVal).Members, Instance);
                
                default:
                    throw new NotSupportedException($"Type kind not supported: '{xVal.TypeKind}'");
            }
        }

        public int GetHashCode(MetaType obj)
        {
            // Null hashes to 0, in line with Equals treating two nulls as equal.
            if (obj == null)
            {
                return 0;
            }
            
            MetaType objVal = obj.Val(Substitutions.Empty);
            
            switch (objVal.TypeKind)
            {
                case TypeKind.Named:
                    return ((NamedType) objVal).Name.GetHashCode();
                case TypeKind.Variable:
                    return ((TypeVariable) objVal).Constraints.Count;
                case TypeKind.Composite:
                    // Folds member hashes in order; unchecked lets the multiplication wrap on
                    // overflow. For two members with hashes h1 and h2, the result is (17*31 +
                    // h1)*31 + h2.
                    unchecked
                    {
                        int hash = 17;
                        foreach (var member in ((CompositeType)objVal).Members)
                        {
                            hash = hash * 31 + Instance.GetHashCode(member);
                        }

                        return hash;
                    }
            }

            // Kinds not handled by the switch fall through to here.
            throw new NotSupportedException($"Type kind not supported: '{objVal.TypeKind}'");
        }
    }
}
