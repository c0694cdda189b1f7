/*
 * Builds the list of suggested terms for an unfilled placeholder in a lambda term tree.
 * GetCandidates takes the placeholder's type, independized against its parent's substitutions. For
 * each requested CandidateType flag it adds skeleton terms (literals, structs, abstractions,
 * arrays, and variables or applications drawn from the scope) whose holes are blank do-blocks.
 * AreCompatible acts as a quick pre-filter along the way. PlaceholderCandidates then keeps only
 * the candidates that TestCandidate can actually substitute into the placeholder via
 * TypeChecker.SafeReplace. InnerPlaceholderCandidates first performs one replacement and then
 * suggests terms for a placeholder inside it.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Linq;
using Utilities;
using TreeLanguage.Core.LambdaEnvironment;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Parsing;
using Void = Utilities.Void;

namespace TreeLanguage.Core.TypeChecking
{
    public static class Intellisense
    {
        /// <summary>
        /// Two types are compatible when intersecting them with empty substitutions and resolving
        /// constraints produces a value. The builder passed in is made from the environment's extra
        /// info, and only success matters. The Void argument does not affect the result; callers
        /// pass Void.Instance to confirm the two types are meant to be independent.
        /// </summary>
        public static bool AreCompatible(ITypeEnvironment typeEnvironment, MetaType a, MetaType b, Void iKnowTheseAreSupposedToBeIndependentTypes)
        {
            // An unconstrained type variable can unify with anything, so the intersection is
            // skipped. A TypeVariable that has constraints still goes through the full check
            // below.
            if (a is TypeVariable a2 && a2.Constraints.Count == 0) return true;
            if (b is TypeVariable b2 && b2.Constraints.Count == 0) return true;

            return MetaType.IntersectAndResolveConstraints(Substitutions.Empty, typeEnvironment, a, b, typeEnvironment.ExtraInfo.ToBuilder()).HasValue;
        }

        /// <summary>
        /// A placeholder can hold a do-block when its type intersects the type constructor that
        /// DoBlockTypeInfo supplies. An unconstrained type variable therefore always qualifies.
        /// </summary>
        public static bool CanBeMonad(ITypeEnvironment typeEnvironment, MetaType type)
        {
            return AreCompatible(typeEnvironment, type, DoBlockTypeInfo.TypeConstructor("MonadIntellisense"), Void.Instance);
        }

        /// <summary>
        /// Default candidate source: every key in the scope, globals and locals, each turned into a
        /// variable term.
        /// </summary>
        public static IEnumerable<IVariableTerm> DefaultKeyGetter(ILambdaTermGenerator generator, IDoubleScope<IGlobalType, MetaType> typeScope)
        {
            // Globals and locals both become variable terms; the type of each is looked up later,
            // per key, in GetCandidates.
            return typeScope.AllKeys().Select(key => TermGenerator.CreateVariable(generator, key));
        }

        /// <summary>
        /// Builds one struct member per parameter of the struct type, each with a blank do-block as
        /// its value. Names pass through GetDistinctNames with NameFixing.Lambda, so duplicates
        /// come out distinct. SelectEager builds the members immediately rather than lazily.
        /// </summary>
        public static IStructTerm StructFromType(ILambdaTermGenerator generator, StructType structType, IExtraInfo extraInfo)
        {
            return generator.CreateStruct(structType.Parameters.GetDistinctNames(extraInfo, NameFixing.Lambda).SelectEager(name =>
                generator.CreateStructMember(TermGenerator.CreateParameter(generator, name),
                TermGenerator.CreateBlankDoBlockTerm(generator))
            ));
        }

        /// <summary>
        /// Builds an abstraction that is applied to a struct (applyToStruct: true). Its parameters
        /// mirror the struct's distinct parameter names, and its body is a blank do-block.
        /// </summary>
        public static IAbstractionTerm ReaderFromType(ILambdaTermGenerator generator, StructType structType, IExtraInfo extraInfo)
        {
            return generator.CreateAbstraction(applyToStruct: true, parameters: structType.Parameters.GetDistinctNames(extraInfo, NameFixing.Lambda).SelectEager(name => TermGenerator.CreateParameter(generator, name)),
                body: TermGenerator.CreateBlankDoBlockTerm(generator));
        }

        /// <summary>
        /// Fallback struct used when no field names are known: a single member with a default
        /// parameter and a blank do-block value.
        /// </summary>
        public static IStructTerm BlankStruct(ILambdaTermGenerator generator)
        {
            return generator.CreateStruct(generator.CreateStructMember(parameter: TermGenerator.CreateParameter(generator), value: TermGenerator.CreateBlankDoBlockTerm(generator)).Unit());
        }

        /// <summary>
        /// Each flag set in candidateTypes adds its own entries, in the fixed order of the checks
        /// below, and scope variables come last. Only some branches check type compatibility, so
        /// the result is unfiltered; PlaceholderCandidates does the real type test. For example,
        /// with Bool set and a bool placeholder, the method adds false and then true.
        /// </summary>
        static List<ILambdaTerm> GetCandidates(ILambdaTermGenerator generator, ITypeEnvironment typeEnvironment, LambdaTermInfo placeholderInfo, CandidateType candidateTypes,
            Func<ILambdaTermGenerator, IDoubleScope<IGlobalType, MetaType>, IEnumerable<IVariableTerm>> keyGetter = null, IImmutableSet<string> excludedNamespaces = null)
        {
            List<ILambdaTerm> results = new List<ILambdaTerm>();

            // typechecking handled in aggregate method

            MetaType placeholderType = placeholderInfo.Type.Independize(placeholderInfo.Parent.Substitutions);

            // Return
            if (candidateTypes.HasFlagUnsafe(CandidateType.Return))
                results.Add(TermGenerator.App(generator, "@Core.Unit", TermGenerator.CreateBlankDoBlockTerm(generator)));

            // Sum
            if (candidateTypes.HasFlagUnsafe(CandidateType.Sum))
                results.Add(TermGenerator.App(generator, "@List.Sum", generator.CreateArray(Countable.Units<IDoBlockTerm>(TermGenerator.CreateBlankDoBlockTerm(generator), TermGenerator.CreateBlankDoBlockTerm(generator)))));

            // Product
            if (candidateTypes.HasFlagUnsafe(CandidateType.Product))
                results.Add(TermGenerator.App(generator, "@List.Product", generator.CreateArray(Countable.Units<IDoBlockTerm>(TermGenerator.CreateBlankDoBlockTerm(generator), TermGenerator.CreateBlankDoBlockTerm(generator)))));

            // Conjunction
            if (candidateTypes.HasFlagUnsafe(CandidateType.Conjunction))
                results.Add(TermGenerator.App(generator, "@List.Conjunction", generator.CreateArray(Countable.Units<IDoBlockTerm>(TermGenerator.CreateBlankDoBlockTerm(generator), TermGenerator.CreateBlankDoBlockTerm(generator)))));

            // Disjunction
            if (candidateTypes.HasFlagUnsafe(CandidateType.Disjunction))
                results.Add(TermGenerator.App(generator, "@List.Disjunction", generator.CreateArray(Countable.Units<IDoBlockTerm>(TermGenerator.CreateBlankDoBlockTerm(generator), TermGenerator.CreateBlankDoBlockTerm(generator)))));

            // Struct
            if (candidateTypes.HasFlagUnsafe(CandidateType.Struct))
                Maybe.Switch<MetaType, IStructTerm>(Maybe.Just(placeholderType),
                    t => t.WhenAs<TypeVariable>().Select(a => BlankStruct(generator)),
                    t => StructType.FromMetaType(Substitutions.Empty, t).Select(st => StructFromType(generator, st, typeEnvironment.ExtraInfo))
                ).Do(results.Add);

            // Extract
            if (candidateTypes.HasFlagUnsafe(CandidateType.Extract))
            {
                // The Extract case expects a composite of exactly two members and builds the
                // struct from the second member. A composite with three members, or a second
                // member that isn't a struct, falls back to BlankStruct.
                IStructTerm structTerm = (placeholderType.WhenAs<CompositeType>().If(comp => comp.Members.Count == 2)
                    .And(comp => StructType.FromMetaType(Substitutions.Empty, comp.Members[1])
                    .Select(st => StructFromType(generator, st, typeEnvironment.ExtraInfo))))
                    .Else(() => BlankStruct(generator));

                // The struct is wrapped in an @Core.Unit application, the same shape as the Return
                // candidate but with a struct in place of a blank do-block.
                results.Add(TermGenerator.App(generator, "@Core.Unit", structTerm));
            }

            // Abstraction
            if (candidateTypes.HasFlagUnsafe(CandidateType.Abstraction))
            {
                // An unresolved type gets a one-parameter abstraction; a function type gets one
                // parameter per argument, named away from the names in scope.
                if (placeholderType is TypeVariable)
                    results.Add(generator.CreateAbstraction(false, TermGenerator.CreateParameter(generator).Unit(), TermGenerator.CreateBlankDoBlockTerm(generator)));
                else if (placeholderType is CompositeType)
                    placeholderType.WhenFunction(Substitutions.Empty)
                        .Do(ft => results.Add(ft.CreateAbstraction(generator, typeEnvironment.ExtraInfo, TermGenerator.CreateBlankDoBlockTerm(generator), placeholderInfo.Context.AllKeys())));
            }

            // Reader
            if (candidateTypes.HasFlagUnsafe(CandidateType.Reader))
            {
                // An unresolved type gets a one-parameter reader abstraction. A function type
                // qualifies only if it has exactly one parameter and that parameter converts to a
                // struct type; otherwise no reader is added.
                if (placeholderType is TypeVariable)
                    results.Add(generator.CreateAbstraction(true, TermGenerator.CreateParameter(generator).Unit(), TermGenerator.CreateBlankDoBlockTerm(generator)));
                else if (placeholderType is CompositeType)
                    placeholderType.WhenFunction(Substitutions.Empty).If(funcType => funcType.Parameters.Members.Count == 1)
                        .And(funcType => StructType.FromMetaType(Substitutions.Empty, funcType.Parameters.Members[0])
                        .Select(st => ReaderFromType(generator, st, typeEnvironment.ExtraInfo))).Do(results.Add);
            }

            // Array
            if (candidateTypes.HasFlagUnsafe(CandidateType.Array))
            {
                // The placeholder must intersect an array of a fresh type variable, so any element
                // type passes this check.
                if (AreCompatible(typeEnvironment, placeholderType, CompositeType.Array(new TypeVariable(), origin: ExplicitOrigin.Array("ArrayIntellisense")), Void.Instance))
                    results.Add(generator.CreateArray(TermGenerator.CreateBlankDoBlockTerm(generator).Unit()));
            }

            // Number
            if (candidateTypes.HasFlagUnsafe(CandidateType.Number))
            {
                // Literal candidates use the type's default value, leaving the user to edit it
                // after insertion.
                if (AreCompatible(typeEnvironment, placeholderType, StaticEnvironment.BuiltInType(BuiltInTypes.NUM), Void.Instance))
                    results.Add(generator.CreateNumber(NumberValue.DefaultValue));
            }

            // String
            if (candidateTypes.HasFlagUnsafe(CandidateType.String))
            {
                if (AreCompatible(typeEnvironment, placeholderType, StaticEnvironment.BuiltInType(BuiltInTypes.STRING), Void.Instance))
                    results.Add(generator.CreateString(StringValue.DefaultValue));
            }

            // Bool
            if (candidateTypes.HasFlagUnsafe(CandidateType.Bool))
            {
                if (AreCompatible(typeEnvironment, placeholderType, StaticEnvironment.BuiltInType(BuiltInTypes.BOOL), Void.Instance))
                {
                    // Both boolean literals are offered, false first, because neither can be
                    // preferred from the type alone.
                    results.Add(generator.CreateBoolean(false));
                    results.Add(generator.CreateBoolean(true));
                }
            }

            // do
            if (candidateTypes.HasFlagUnsafe(CandidateType.DoBlock))
                if (CanBeMonad(typeEnvironment, placeholderType))
                    results.Add(TermGenerator.CreateBlankDoBlockTerm(generator));

            // placeholder
            if(candidateTypes.HasFlagUnsafe(CandidateType.Invoke))
                results.Add(TermGenerator.App(generator, generator.CreatePlaceholder(), TermGenerator.CreateBlankDoBlockTerm(generator)));

            // Globals
            foreach (IVariableTerm variable in (keyGetter ?? DefaultKeyGetter)(generator, placeholderInfo.Context))
            {
                // Marks a "@" wrapper that survived the filter; wrappers are later kept out of
                // nested applications and out of the plain variable candidate.
                bool isWrap = false;
                // A full name starting with "@" marks a wrapper function. Only those listed in
                // PlainFunctionWraps are kept, and a variable with no full name counts as not a
                // wrapper.
                if (variable.FullName.Select(gn => gn.Name.StartsWith("@")).Else(false))
                {
                    if (!CuteFunctions.PlainFunctionWraps.Contains(variable.Name))
                        continue; // skip wraps

                    isWrap = true;
                }
                // check to see if this is a function inside of a module that has been defined already and should be skipped.
                else if (excludedNamespaces != null)
                {
                    // Because of the else-if, namespace exclusion applies only to names that don't
                    // start with "@". A variable with a null namespace is never excluded.
                    string varNamespace = LambdaTerm.GetNamespace(variable);
                    if (varNamespace != null && excludedNamespaces.Contains(varNamespace))
                        continue;
                }
                // Global types are independized on their own, while local types also use the
                // parent's substitutions so they agree with placeholderType.
                MetaType type = placeholderInfo.Context.MapValue(variable.Name, variable.IsGlobal, g => g.Independize(), l => l.Independize(placeholderInfo.Parent.Substitutions));

                // When an application of the variable is offered, the bare variable is not offered
                // as well.
                bool addedApplication = false;
                // application
                if (candidateTypes.HasFlagUnsafe(CandidateType.Application) || candidateTypes.HasFlagUnsafe(CandidateType.NestedApplication))
                    type.WhenFunction(Substitutions.Empty).Do(funcType =>
                    {
                        // The lazy value builds the application at most once and shares that one
                        // term between the direct and the nested candidate. If neither branch uses
                        // it, it is never built.
                        IValue<IApplicationTerm> application = Value.Lazy(() => funcType.CreateApplication(generator, variable, () => TermGenerator.CreateBlankDoBlockTerm(generator)));

                        // A direct application fits when the function's result type is compatible
                        // with the placeholder. Example: f : A -> B against a placeholder of type
                        // B gives "f _".
                        if (candidateTypes.HasFlagUnsafe(CandidateType.Application) && AreCompatible(typeEnvironment, placeholderType, funcType.ResultType, Void.Instance))
                        {
                            results.Add(application.Value);
                            addedApplication = true;
                        }

                        // For a curried function whose result is itself a function, the
                        // application is applied once more. Example: f : A -> C -> B against a B
                        // placeholder gives "f _ _". Wrappers are excluded from this.
                        if (candidateTypes.HasFlagUnsafe(CandidateType.NestedApplication) && !isWrap)
                            funcType.ResultType.WhenFunction(Substitutions.Empty).Do(subFuncType =>
                            {
                                if (AreCompatible(typeEnvironment, placeholderType, subFuncType.ResultType, Void.Instance))
                                {
                                    results.Add(subFuncType.CreateApplication(generator, application.Value, () => TermGenerator.CreateBlankDoBlockTerm(generator)));
                                }
                            });

                    });

                // variable
                if (!addedApplication && candidateTypes.HasFlagUnsafe(CandidateType.Variable) && !isWrap)
                    if (AreCompatible(typeEnvironment, placeholderType, type, Void.Instance))
                        results.Add(variable);
            }

            // The list is returned without any type test, so its entries may still fail
            // substitution into the placeholder.
            return results;
        }

        /// <summary>
        /// Only use this to generate placeholder candidates to show the user.
        /// If you are trying to transform terms, use GetCandidates with a IsTypeCompatable test.
        /// </summary>
        public static List<ILambdaTerm> PlaceholderCandidates(this ILambdaTermGenerator generator, ITypeEnvironment typeEnvironment, LambdaTermInfo placeholderInfo, CandidateType candidateType,
            Func<ILambdaTermGenerator, IDoubleScope<IGlobalType, MetaType>, IEnumerable<IVariableTerm>> keyGetter = null, IImmutableSet<string> excludedNamespaces = null)
        {
            // Each candidate is kept only if it can replace the placeholder without a type error.
            List<ILambdaTerm> candidates = GetCandidates(generator, typeEnvironment, placeholderInfo, candidateType, keyGetter, excludedNamespaces).ToList();
            // The loop enumerates a second copy, so removing entries from candidates does not
            // disturb the enumeration.
            foreach(ILambdaTerm candidate in candidates.ToList())
            {
                if (!TestCandidate(typeEnvironment, placeholderInfo, candidate))
                    candidates.Remove(candidate);
            }
            return candidates;
        }

        /// <summary>
        /// Only use this to generate placeholder candidates to show the user.
        /// If you are trying to transform terms, use GetCandidates with a IsTypeCompatable test.
        /// </summary>
        public static List<ILambdaTerm> PlaceholderCandidates(this ILambdaTermGenerator generator, ITypeEnvironment typeEnvironment, IExtraInfo extraInfo, IPlaceholderTerm placeholder, CandidateType candidateType, Func<ILambdaTermGenerator, IDoubleScope<IGlobalType, MetaType>, IEnumerable<IVariableTerm>> keyGetter = null)
        {
            // This overload looks up the placeholder's term info in extraInfo and applies no
            // namespace exclusion.
            return PlaceholderCandidates(generator, typeEnvironment, extraInfo.GetTermInfo(placeholder), candidateType, keyGetter, null);
        }

        /// <summary>
        /// Only use this to generate placeholder candidates to show the user.
        /// If you are trying to transform terms, use GetCandidates with a IsTypeCompatable test.
        /// </summary>
        public static List<ILambdaTerm> InnerPlaceholderCandidates(this ILambdaTermGenerator generator, ITypeEnvironment typeEnvironment, IExtraInfo extraInfo, IPlaceholderTerm placeholder, ILambdaTerm replacement, IPlaceholderTerm innerPlaceholder, CandidateType candidateType, Func<ILambdaTermGenerator, IDoubleScope<IGlobalType, MetaType>, IEnumerable<IVariableTerm>> keyGetter = null)
        {
            // The outer replacement is recorded into this builder, and the inner placeholder is
            // then looked up there. If the replacement fails to type-check, the result is an empty
            // list rather than an error.
            var replacedExtraInfo = extraInfo.ToBuilder();
            return TypeChecker.SafeReplace(typeEnvironment, extraInfo.GetTermInfo(placeholder), replacement, replacedExtraInfo, Maybe.Nothing<CastInfo>()).ToMaybe()
                .Select(() => PlaceholderCandidates(generator, typeEnvironment, replacedExtraInfo, innerPlaceholder, candidateType, keyGetter))
                .Else(() => new List<ILambdaTerm>());
        }

        /// <summary>
        /// Returns the error message encountered when the candidate was tested.
        /// </summary>
        public static Exception GetCandidateError(ITypeEnvironment typeContext, LambdaTermInfo placeholderInfo, ILambdaTerm candidate)
        {
            // Trial substitution uses a fresh builder from the environment's extra info and no
            // cast information.
            var result = TypeChecker.SafeReplace(typeContext, placeholderInfo, candidate, typeContext.ExtraInfo.ToBuilder(), Maybe.Nothing<CastInfo>());

            // The complement holds the failure side, so a successful replacement yields null and a
            // failed one yields its exception.
            return result.Complement().ElseNull();
        }

        /// <summary>
        /// Returns true if the candidate was successfully tested.
        /// </summary>
        public static bool TestCandidate(ITypeEnvironment typeContext, LambdaTermInfo placeholderInfo, ILambdaTerm candidate)
        {
            // A null error means the candidate type-checked in place of the placeholder.
            return GetCandidateError(typeContext, placeholderInfo, candidate) == null;
        }
    }
}
