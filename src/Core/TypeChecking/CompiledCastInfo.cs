/*
 * Turns an equivalence type written as a string into two caster function types, one for each
 * direction, and records which type variables appear only on the right side. FromEquivalenceType
 * compiles the string and expects an equivalence composite with exactly three members, of which
 * members 1 and 2 are the left and right sides. TypeOf then picks the getter type for CastMode.Get
 * and the setter type for every other mode. CastInfo holds an equivalence string with its checks,
 * and TypeCheckResult pairs substitutions with a type.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
    public class CompiledCastInfo
    {
        readonly IValue<IImmutableBijection<TypeVariable, String>> _LazyTypeVarNames;
        public IImmutableBijection<TypeVariable, String> TypeVarNames { get { return _LazyTypeVarNames.Value; } }
        public readonly ClosedType GetterType, SetterType;
        public readonly IImmutableSet<TypeVariable> RightOnlyVariables;
        public readonly List<Func<Substitutions, IErrorMonad>> AdditionalChecks;

        public CompiledCastInfo(
            Dictionary<String, TypeVariable> typeVarNames,
            ClosedType getterType, ClosedType setterType,
            IImmutableSet<TypeVariable> rightOnlyVariables,
            List<Func<Substitutions, IErrorMonad>> additionalChecks)
        {
            GetterType = getterType;
            SetterType = setterType;
            RightOnlyVariables = rightOnlyVariables;
            // The name-to-variable map is mirrored into a bijection from variable to name, and the
            // mirror is built only when TypeVarNames is first read.
            _LazyTypeVarNames = Value.Lazy(() => typeVarNames.ToImmutableBijection().Mirror());
            AdditionalChecks = additionalChecks;
        }

        static ClosedType MakeCaster(MetaType from, MetaType to, LambdaEnvironment.ExtraInfoBuilder extraInfo)
        { return OpenType.Closed(CompositeType.Function(from, to, "Caster")); }

        public ClosedType TypeOf(CastMode castMode)
        {
            // Any mode other than Get, not only a set mode, falls through to the setter type.
            switch (castMode)
            {
                case CastMode.Get: return GetterType;
                default: return SetterType;
            }
        }

        public static CompiledCastInfo FromEquivalenceType(
            String equivalenceType,
            LambdaEnvironment.ExtraInfoBuilder extraInfo,
            List<Func<Substitutions, IErrorMonad>> additionalChecks)
        {
            var typeVars = new Dictionary<String, TypeVariable>();
            // A string that compiles to something other than an equivalence composite, or to one
            // without exactly three members, ends in ArgumentException. Member 0 is never read.
            var typeSides = Maybe
                .Select(
                    Maybe.If(TypeCompiler.CompileEquivalence(equivalenceType, CompileTypeInfo.Empty, typeVars).ContainedType.WhenCompositeNamed(Substitutions.Empty, BuiltInTypes.EQUIVALENCE), composite => composite.Members.Count == 3),
                    composite => (Left: composite.Members[1].Val(Substitutions.Empty), Right: composite.Members[2].Val(Substitutions.Empty)))
                .ElseThrow(() => new ArgumentException("Not a valid equivalence type."));
            var leftVars = typeSides.Left.InnerTypeVariables(Substitutions.Empty);
            // Example: if the left side uses a and the right side uses a and b, only b is
            // right-only.
            var rightOnlyVars = typeSides.Right.InnerTypeVariables(Substitutions.Empty).Except(leftVars);
            // The getter casts left to right and the setter casts right to left.
            return new CompiledCastInfo(typeVars, MakeCaster(typeSides.Left, typeSides.Right, extraInfo), MakeCaster(typeSides.Right, typeSides.Left, extraInfo), rightOnlyVars, additionalChecks);
        }
    }
    public class TypeCheckResult
    {
        public readonly Substitutions Substitutions;
        public readonly MetaType Type;

        public TypeCheckResult(Substitutions substitutions, MetaType type)
        { this.Substitutions = substitutions; this.Type = type; }

    }
    public class CastInfo
    {
        public readonly String EquivalenceType;
        public readonly List<Func<Substitutions, IErrorMonad>> AdditionalChecks;

        public CastInfo(String equivalenceType, List<Func<Substitutions, IErrorMonad>> additionalChecks)
        { this.EquivalenceType = equivalenceType; this.AdditionalChecks = additionalChecks; }
    }
}
