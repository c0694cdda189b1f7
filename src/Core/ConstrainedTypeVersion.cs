/*
 * Describes a type as a named type wrapped in layers of type arguments, where each argument is a
 * type variable with a set of constraint names. GenerateType turns the description into a
 * MetaType. FromType reads one back from a MetaType, and ConstraintsPerType matches a concrete
 * type against it. Both walk the type and the Constraints list together, one layer per list node.
 * The two directions mirror each other: a type built by GenerateType has the shape that FromType
 * accepts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using TreeLanguage.Core.TypeChecking;
using Utilities;

namespace TreeLanguage.Core
{
    /// <summary>
    /// The head of Constraints is the outermost layer of type arguments, and the empty list stands
    /// for the bare named type. Each set in a layer holds the constraint names of one type
    /// variable.
    /// </summary>
    public class ConstrainedTypeVersion
    {
        public readonly string Name;
        public readonly ILinkedList<IImmutableList<IImmutableSet<string>>> Constraints;

        /// <summary>
        /// Rendered with empty substitutions, so the generated type variables appear unresolved.
        /// </summary>
        public string Code { get { return GetCode(); } }

        public ConstrainedTypeVersion(string name, ILinkedList<IImmutableList<IImmutableSet<string>>> constraints)
        {
            Name = name;
            Constraints = constraints;
        }

        private string GetCode()
        {
            return GenerateType().ToString(Substitutions.Empty);
        }

        public TypeVersion ToTypeVersion()
        {
            // Keeps only the shape, one argument count per layer with the outermost first; for
            // example [[{Eq},{}],[{}]] gives the counts 2 and 1.
            return new TypeVersion(Name, Constraints.Select(c => c.Count));
        }

        private static CompositeType MakeComposite(ICountable<MetaType> members)
        {
            // Member 0 is always the inner type, so the origin records members.Count - 1, the
            // number of type arguments in this layer.
            return new CompositeType(members, new ExplicitOrigin("ConstrainedType", members.Count - 1));
        }

        private static MetaType GenerateType(string name, ILinkedList<IImmutableList<IImmutableSet<string>>> constraints, Func<string, MetaType> makeNamed)
        {
            // Example: Name "Map" with Constraints [[{Eq},{}]] becomes Composite(Named Map,
            // TypeVariable{Eq}, TypeVariable{}); a second list node would nest one more composite
            // as member 0.
            return constraints.Read(
                (head, tail) => MakeComposite(GenerateType(name, tail, makeNamed).Unit().Concat(head.Select(cs => (MetaType)new TypeVariable(cs))).ToCountable()),
                () => makeNamed(name));
        }

        public MetaType GenerateType()
        {
            return GenerateType(Name, Constraints, name => new NamedType(name));
        }

        private static IEnumerable<Tuple<IImmutableSet<string>, MetaType>> ConstraintsPerType(Substitutions substitutions, MetaType typeValue, string name, ILinkedList<IImmutableList<IImmutableSet<string>>> constraints)
        {
            return constraints.Read(
                (head, tail) =>
                {
                    var c = typeValue as CompositeType;

                    if (c == null)
                    {
                        throw new InvalidOperationException("Type must be composite.");
                    }

                    // Member 0 holds the inner layers and is resolved through the substitutions
                    // before the recursion, which needs a concrete CompositeType or NamedType to
                    // match against.
                    var inner = ConstraintsPerType(substitutions, c.Members[0].Val(substitutions), name, tail);

                    // A layer must have exactly one member per constraint set plus the inner type;
                    // otherwise Zip would silently drop the extra members or sets.
                    if (c.Members.Count != head.Count + 1)
                    {
                        throw new InvalidOperationException("Member types count and constraints count don't match.");
                    }

                    var curr = head.Zip(c.Members.Skip(1), (varConstraints, member) => Tuple.Create(varConstraints, member.Val(substitutions)));
                    // Pairs from inner layers come before those of this layer, so the result runs
                    // from the innermost argument outwards.
                    return inner.Concat(curr);
                }, () => Enumerable.Empty<Tuple<IImmutableSet<string>, MetaType>>());
        }

        public IEnumerable<Tuple<IImmutableSet<string>, MetaType>> ConstraintsPerType(Substitutions substitutions, MetaType type)
        {
            return ConstraintsPerType(substitutions, type.Val(substitutions), Name, Constraints);
        }

        public IEnumerable<Tuple<string, MetaType>> ConstraintPerType(Substitutions substitutions, MetaType type)
        {
            // Gives one pair per constraint name, so a variable with two constraints yields two
            // pairs and one with an empty set yields none.
            return ConstraintsPerType(substitutions, type).SelectMany(tuple => tuple.Item1.Select(constraint => Tuple.Create(constraint, tuple.Item2)));
        }

        private static IMaybe<ConstrainedTypeVersion> _FromType(Substitutions substitutions, MetaType type, HashSet<TypeVariable> usedVariables)
        {
            switch (type.TypeKind)
            {
                case TypeKind.Named:
                    // A bare named type has no argument layers, which ends the recursion.
                    return Maybe.Just(new ConstrainedTypeVersion(((NamedType)type).Name, LinkedList.Empty<ImmutableList<IImmutableSet<string>>>()));
                case TypeKind.Composite:
                    var composite = (CompositeType)type;
                    // Every member after the first must resolve to a TypeVariable not already in
                    // usedVariables, otherwise Sequence gives Nothing. Only then is member 0 read
                    // recursively and this layer's sets consed in front of the inner Constraints.
                    return composite.Members.Skip(1).Select(memberType => Maybe.WhenAs<TypeVariable>(memberType.Val(substitutions)).And(typeVar => usedVariables.Add(typeVar) ? Maybe.Just(typeVar.Constraints) : Maybe.Nothing<IImmutableSet<string>>())).Sequence().And(constraints => _FromType(substitutions, composite.Members[0].Val(substitutions), usedVariables).Select(inner => new ConstrainedTypeVersion(inner.Name, LinkedList.Cons(constraints.ToImmutableList(), inner.Constraints))));
                default:
                    // Any other kind of type cannot be described this way, so there is no result.
                    return Maybe.Nothing<ConstrainedTypeVersion>();
            }
        }

        public static IMaybe<ConstrainedTypeVersion> FromType(Substitutions substitutions, MetaType type)
        {
            // One set is shared by every layer of the recursion, so a variable that appears twice
            // anywhere in the type makes the result Nothing.
            return _FromType(substitutions, type.Val(substitutions), new HashSet<TypeVariable>());
        }

        public override string ToString()
        {
            // Built like GenerateType() but with TempNamedType for the innermost name, so the text
            // can differ from Code.
            return GenerateType(Name, Constraints, name => new TempNamedType(name)).ToString();
        }
    }
}
