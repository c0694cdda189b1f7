/*
 * Static extension methods on ILambdaTermGenerator that build, copy and edit lambda terms and
 * do-block item chains, always producing new nodes through the generator. Do-block items form a
 * chain in which each item holds an optional Next. Region edits read that chain into a list in
 * which each entry is either a region or a lone item, let a callback change the list, flatten it
 * again and rebuild the chain with Join. ReplaceTerms and Clone walk a term through
 * LambdaTerm.Read and recreate each node kind, and Map does the same for a do-block chain. Many
 * overloads fill in defaults: lazy evaluation mode, no next item, a bind term from
 * DoBlockTypeInfo.MakeBindFunction, or a placeholder term.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
    public static class TermGenerator
    {
        /// <summary>
        /// Builds a region start with no successor, so it ends a chain on its own; Join or Map
        /// attach later items by creating new nodes.
        /// </summary>
        public static IRegionStartDoBlockItem CreateRegionStart(this ILambdaTermGenerator generator, string data)
        {
            return generator.CreateRegionStart(data, Maybe.Nothing<IDoBlockItem>());
        }

        /// <summary>
        /// Region ends carry no data, so the only input is the missing successor.
        /// </summary>
        public static IDoBlockItem CreateRegionEnd(this ILambdaTermGenerator generator)
        {
            return generator.CreateRegionEnd(Maybe.Nothing<IDoBlockItem>());
        }

        /// <summary>
        /// Every shorthand CreateParameter overload fixes the evaluation mode to Lazy; call the
        /// generator's two-argument form directly for any other mode.
        /// </summary>
        public static ParameterElement CreateParameter(this ILambdaTermGenerator generator, IMaybe<string> name)
        {
            return generator.CreateParameter(name, EvaluationMode.Lazy);
        }

        public static ParameterElement CreateParameter(this ILambdaTermGenerator generator, string name)
        {
            return generator.CreateParameter(Maybe.Just(name), EvaluationMode.Lazy);
        }

        public static ParameterElement CreateParameter(this ILambdaTermGenerator generator)
        {
            return generator.CreateParameter(Maybe.Nothing<string>(), EvaluationMode.Lazy);
        }

        /// <summary>
        /// Reads every item reachable from FirstItem and groups them with GetRegions. It hands that
        /// mutable list to modifier, then flattens whatever comes back with GetItems and builds a
        /// fresh do block from the result. The modifier may mutate and return the same list or
        /// return a new sequence. All the region editing methods below are thin callbacks over this
        /// one.
        /// </summary>
        public static IDoBlockTerm ModifyRegions(this ILambdaTermGenerator generator, IDoBlockTerm doBlock, bool assertItems, Func<List<IUnion<DoBlockRegion, ITermDoBlockItem>>, IEnumerable<IUnion<DoBlockRegion, ITermDoBlockItem>>> modifier)
        {
            var regions = doBlock.FirstItem.Items().GetRegions();
            var items = modifier(regions).GetItems().AsLinkedList();
            // CreateDoBlock takes a first item, so an edit that leaves nothing, such as removing
            // the only region, ends here with a TypeCheckingException instead of producing an
            // empty block.
            if (items.IsEmpty)
            {
                throw new TypeCheckingException("Do block must have at least one item.");
            }

            // The check runs on the flat item list before the chain is rebuilt, so callers
            // building intermediate or partial states can pass false to skip it.
            if (assertItems)
            {
                LambdaTerm.AssertDoBlockItems(items);
            }

            // Each item stores its own successor, so after reordering the list every item must be
            // recreated with new Next links; Join does that from the tail upward.
            return generator.CreateDoBlock(generator.Join(items.Head, items.Tail));
        }

        public static IDoBlockTerm MoveRegion(this ILambdaTermGenerator generator, IDoBlockTerm doBlock, int regionIndex, bool forward, bool assertItems)
        {
            // The region list is passed to Step with the index and direction, and the result
            // becomes the new order; the indexes are the ones produced by GetRegions, not item
            // positions.
            return generator.ModifyRegions(doBlock, assertItems, regions => regions.AsCountable().Step(regionIndex, forward).AsLinkedList());
        }

        public static IDoBlockTerm InsertRegion(this ILambdaTermGenerator generator, IDoBlockTerm doBlock, int regionIndex, bool assertItems)
        {
            return generator.ModifyRegions(doBlock, assertItems, regions =>
            {
                // The blank item goes in as the ITermDoBlockItem side of the union, a lone item
                // rather than a DoBlockRegion. List.Insert accepts 0 to Count, so with regions [A,
                // B] index 1 gives [A, blank, B] and index 2 appends; anything else throws
                // ArgumentOutOfRangeException.
                regions.Insert(regionIndex, generator.CreateBlankDoBlockItem().Error<DoBlockRegion, ITermDoBlockItem>());

                return regions;
            });
        }

        public static IDoBlockTerm ReplaceRegion(this ILambdaTermGenerator generator, IDoBlockTerm doBlock, int regionIndex, IUnion<DoBlockRegion, ITermDoBlockItem> region, bool assertItems)
        {
            return generator.ModifyRegions(doBlock, assertItems, regions =>
            {
                // The indexer replaces in place and throws ArgumentOutOfRangeException for an
                // index outside 0 to Count minus 1.
                regions[regionIndex] = region;

                return regions;
            });
        }

        /// <summary>
        /// Unit wraps a DoBlockRegion as the first side of the union before delegating to the union
        /// overload.
        /// </summary>
        public static IDoBlockTerm ReplaceRegion(this ILambdaTermGenerator generator, IDoBlockTerm doBlock, int regionIndex, DoBlockRegion region, bool assertItems)
        {
            return generator.ReplaceRegion(doBlock, regionIndex, region.Unit<DoBlockRegion, ITermDoBlockItem>(), assertItems);
        }

        /// <summary>
        /// Error wraps a term item as the second side of the union, the same shape GetRegions uses
        /// for items outside any region.
        /// </summary>
        public static IDoBlockTerm ReplaceRegion(this ILambdaTermGenerator generator, IDoBlockTerm doBlock, int regionIndex, ITermDoBlockItem termItem, bool assertItems)
        {
            return generator.ReplaceRegion(doBlock, regionIndex, termItem.Error<DoBlockRegion, ITermDoBlockItem>(), assertItems);
        }

        /// <summary>
        /// Swaps one region for however many regions and lone items the given items group into. For
        /// example, with [A, B, C], index 1, and items grouping as [X, Y], the result is [A, X, Y,
        /// C]. An empty items sequence behaves like RemoveRegion.
        /// </summary>
        public static IDoBlockTerm ReplaceRegion(this ILambdaTermGenerator generator, IDoBlockTerm doBlock, int regionIndex, IEnumerable<IDoBlockItem> items, bool assertItems)
        {
            return generator.ModifyRegions(doBlock, assertItems, regions =>
            {
                // Removal happens first so the insert lands at the same index the removed region
                // occupied.
                regions.RemoveAt(regionIndex);
                regions.InsertRange(regionIndex, items.GetRegions());

                return regions;
            });
        }

        /// <summary>
        /// Clearing keeps the region's slot but fills it with a single placeholder item with no
        /// successor.
        /// </summary>
        public static IDoBlockTerm ClearRegion(this ILambdaTermGenerator generator, IDoBlockTerm doBlock, int regionIndex, bool assertItems)
        {
            return generator.ReplaceRegion(doBlock, regionIndex, generator.CreateBlankDoBlockItem(), assertItems);
        }

        /// <summary>
        /// Removing the last remaining region makes ModifyRegions throw, because no items are left.
        /// </summary>
        public static IDoBlockTerm RemoveRegion(this ILambdaTermGenerator generator, IDoBlockTerm doBlock, int regionIndex, bool assertItems)
        {
            return generator.ModifyRegions(doBlock, assertItems, regions =>
            {
                regions.RemoveAt(regionIndex);

                return regions;
            });
        }

        /// <summary>
        /// Returns Nothing for an empty list, which is the form that the Next argument of the
        /// create methods takes for the last item.
        /// </summary>
        public static IMaybe<IDoBlockItem> Join(this ILambdaTermGenerator generator, ILinkedList<IDoBlockItem> items)
        {
            return items.Read((head, tail) => Maybe.Just(generator.Join(head, tail)), () => Maybe.Nothing<IDoBlockItem>());
        }

        /// <summary>
        /// Copies first with the same payload but attaches the rebuilt chain of nexts as its
        /// successor; first's own Next is ignored. The recursive Join call is evaluated before each
        /// create call, so the chain is built tail first and recursion depth equals the item count.
        /// </summary>
        public static IDoBlockItem Join(this ILambdaTermGenerator generator, IDoBlockItem first, ILinkedList<IDoBlockItem> nexts)
        {
            switch (first)
            {
                case INoneDoBlockItem none:
                    return generator.CreateNoneDoBlockItem(none.Bind, none.Term, Join(generator, nexts));

                case ISingleDoBlockItem single:
                    return generator.CreateSingleDoBlockItem(single.Bind, single.Term, single.Parameter, Join(generator, nexts));

                case IManyDoBlockItem many:
                    return generator.CreateManyDoBlockItem(many.Bind, many.Term, many.Parameters, Join(generator, nexts));

                case IRegionStartDoBlockItem regionStart:
                    return generator.CreateRegionStart(regionStart.Data, Join(generator, nexts));

                // Anything that matched none of the four kinds above is rebuilt as a region end.
                default:
                    return generator.CreateRegionEnd(Join(generator, nexts));
            }
        }

        public static IDoBlockItem Join(this ILambdaTermGenerator generator, IDoBlockItem first, params IDoBlockItem[] nexts)
        {
            return generator.Join(first, nexts.AsLinkedList());
        }

        /// <summary>
        /// A term found in replacements is returned as it is and its subterms are not visited. Any
        /// other node is recreated by kind, with ReplaceTerms applied to its children and
        /// parameters copied by name and mode. Literals, variables and placeholders become fresh
        /// nodes even when nothing inside them is replaced.
        /// </summary>
        public static ILambdaTerm ReplaceTerms(this ILambdaTermGenerator generator, ILambdaTerm term, IReadOnlyDictionary<ILambdaTerm, ILambdaTerm> replacements, LambdaEnvironment.ExtraInfoBuilder extraInfo = null)
        {
            var replacement = replacements.TryGetValue(term).Else(() => LambdaTerm.Read<ILambdaTerm>(
                term,
                str => generator.CreateString(str.Value),
                num => generator.CreateNumber(num.Value),
                bol => generator.CreateBoolean(bol.Value),
                @var => generator.CreateVariable(@var.FullName),
                abs =>
                {
                    var args = abs.Parameters.SelectEager(arg => generator.CreateParameter(arg.Name, arg.EvaluationMode));

                    // ApplyToStruct is copied from the source abstraction, unlike Abs, which
                    // always passes false.
                    return generator.CreateAbstraction(abs.ApplyToStruct, args, generator.ReplaceTerms(abs.Body, replacements, extraInfo));
                },
                app =>
                {
                    var func = generator.ReplaceTerms(app.Function, replacements, extraInfo);
                    var args = app.Arguments.SelectEager(arg => generator.ReplaceTerms(arg, replacements, extraInfo));

                    return generator.CreateApplication(func, args);
                },
                arr => generator.CreateArray(arr.Items.SelectEager(item => generator.ReplaceTerms(item, replacements, extraInfo))),
                dob => generator.Map(
                    dob,
                    b => (IVariableTerm)generator.ReplaceTerms(b, replacements, extraInfo),
                    t => generator.ReplaceTerms(t, replacements, extraInfo),
                    p => generator.CreateParameter(p.Name, p.EvaluationMode)),
                typ =>
                {
                    var arg = generator.ReplaceTerms(typ.Argument, replacements, extraInfo);

                    return generator.CreateTypeof(arg);
                },
                pla => generator.CreatePlaceholder(),
                str => generator.CreateStruct(str.Members.SelectEager(item => generator.CreateStructMember(
                    generator.CreateParameter(item.Parameter.Name, item.Parameter.EvaluationMode),
                    generator.ReplaceTerms(item.Value, replacements, extraInfo)))),
                cst => generator.CreateCast(cst.Mode, generator.ReplaceTerms(cst.Term, replacements, extraInfo))));
            // When a builder is given, any extra info recorded for the source term is copied onto
            // its replacement. Because every recursive call passes the same builder, info follows
            // each rebuilt node down the tree, including nodes swapped from the dictionary.
            if (extraInfo != null)
            {
                LambdaEnvironment.ExtraInfo.TryGetValue(extraInfo, term).Do(termInfo => extraInfo.TermInfos[replacement] = termInfo);
            }

            return replacement;
        }

        /// <summary>
        /// Performs one beta step. This happens only when the term is an application whose function
        /// is directly an abstraction with exactly as many parameters as arguments. Any other term,
        /// including an arity mismatch, is returned unchanged.
        /// </summary>
        public static ILambdaTerm Reduce(this ILambdaTerm term)
        {
            return term
                .WhenAs<IApplicationTerm>()
                .And(app =>
                    app.Function.WhenAs<IAbstractionTerm>()
                    .If(abs => abs.Parameters.Count == app.Arguments.Count)
                    .Select(
                        abs =>
                        {
                            // Maps each named parameter to its position; unnamed parameters get no
                            // entry, so their arguments are dropped without being substituted.
                            var paramIndexes = abs.Parameters.SelectMany((p, i) => p.Name.AsEnumerable().Select(name => NamedPair.Create(name, i))).ToDictionary();
                            // Only free, non-global occurrences whose names are parameters are
                            // collected, and every occurrence is keyed individually to its
                            // argument. For (x, y) => f x y applied to a and b, the map is {x: 0,
                            // y: 1}; each x occurrence maps to a and each y to b, while f is left
                            // alone. Occurrences rebound inside the body are not free and stay
                            // untouched. The same argument object can be placed at several spots.
                            var replacements = LambdaTerm.FreeVariables(abs.Body)
                                .Where(kvp => !kvp.Key.IsGlobal && paramIndexes.ContainsKey(kvp.Key.Name))
                                .SelectMany(kvp => kvp.Value)
                                .ToDictionary(var => (ICodedElement)var, var => (ICodedElement)app.Arguments[paramIndexes[var.Name]]);

                            // The substitution is run on the abstraction's body with the occurrence
                            // map built above, so the result is the reduced body.
                            return (ILambdaTerm)InternalTermSource.Generator.Replace(abs.Body, replacements);
                        }))
                .Else(term);
        }

        /// <summary>
        /// Rebuilds an item and its successors, applying bind and term to none, single and many
        /// items and parameter to each parameter. Region starts keep their Data and region ends
        /// carry nothing. Chain length and item kinds are preserved, and recursion goes one level
        /// per item through Next.
        /// </summary>
        public static IDoBlockItem Map(this ILambdaTermGenerator generator, IDoBlockItem item, Func<IVariableTerm, IVariableTerm> bind, Func<ILambdaTerm, ILambdaTerm> term, Func<ParameterElement, ParameterElement> parameter)
        {
            return item.Switch(
                none => generator.CreateNoneDoBlockItem(bind(none.Bind), term(none.Term), item.Next.Select(next => generator.Map(next, bind, term, parameter))),
                single => generator.CreateSingleDoBlockItem(bind(single.Bind), term(single.Term), parameter(single.Parameter), item.Next.Select(next => generator.Map(next, bind, term, parameter))),
                many => generator.CreateManyDoBlockItem(bind(many.Bind), term(many.Term), many.Parameters.SelectEager(parameter), item.Next.Select(next => generator.Map(next, bind, term, parameter))),
                rs => generator.CreateRegionStart(rs.Data, item.Next.Select(next => generator.Map(next, bind, term, parameter))),
                _ => generator.CreateRegionEnd(item.Next.Select(next => generator.Map(next, bind, term, parameter))));
        }

        /// <summary>
        /// The identity bind means the rebuilt items reuse the original bind variable objects
        /// rather than copies.
        /// </summary>
        public static IDoBlockItem QuickMap(this ILambdaTermGenerator generator, IDoBlockItem item, Func<ILambdaTerm, ILambdaTerm> term, Func<ParameterElement, ParameterElement> parameter)
        {
            return generator.Map(item, bind => bind, term, parameter);
        }

        /// <summary>
        /// Maps the whole chain from FirstItem and wraps it in a new do block.
        /// </summary>
        public static IDoBlockTerm Map(this ILambdaTermGenerator generator, IDoBlockTerm dbt, Func<IVariableTerm, IVariableTerm> bind, Func<ILambdaTerm, ILambdaTerm> term, Func<ParameterElement, ParameterElement> parameter)
        {
            return generator.CreateDoBlock(generator.Map(dbt.FirstItem, bind, term, parameter));
        }

        /// <summary>
        /// Same as the IDoBlockTerm Map overload but keeps the bind terms, since it goes through
        /// the item-level QuickMap.
        /// </summary>
        public static IDoBlockTerm QuickMap(this ILambdaTermGenerator generator, IDoBlockTerm dbt, Func<ILambdaTerm, ILambdaTerm> term, Func<ParameterElement, ParameterElement> parameter)
        {
            return generator.CreateDoBlock(generator.QuickMap(dbt.FirstItem, term, parameter));
        }

        public static IApplicationTerm App(this ILambdaTermGenerator generator, ILambdaTerm function, IEnumerable<ILambdaTerm> args)
        {
            return generator.CreateApplication(function, args.AsCountable());
        }

        public static IApplicationTerm App(this ILambdaTermGenerator generator, ILambdaTerm function, params ILambdaTerm[] args)
        {
            return generator.CreateApplication(function, args.AsCountable());
        }

        /// <summary>
        /// The string is turned into a variable through the name-parsing CreateVariable overload
        /// below, not used as a raw name.
        /// </summary>
        public static IApplicationTerm App(this ILambdaTermGenerator generator, string function, IEnumerable<ILambdaTerm> args)
        {
            return generator.App(generator.CreateVariable(function), args);
        }

        public static IApplicationTerm App(this ILambdaTermGenerator generator, string function, params ILambdaTerm[] args)
        {
            return generator.App(generator.CreateVariable(function), args);
        }

        /// <summary>
        /// Every parameter gets a Just name and Lazy mode, and ApplyToStruct is always false.
        /// </summary>
        public static IAbstractionTerm Abs(this ILambdaTermGenerator generator, IEnumerable<string> parameters, ILambdaTerm body)
        {
            return generator.CreateAbstraction(false, parameters.Select(name => generator.CreateParameter(Maybe.Just(name))).AsCountable(), body);
        }

        /// <summary>
        /// A Nothing entry yields an unnamed parameter, which Reduce cannot substitute into.
        /// </summary>
        public static IAbstractionTerm Abs(this ILambdaTermGenerator generator, IEnumerable<IMaybe<string>> parameters, ILambdaTerm body)
        {
            return generator.CreateAbstraction(false, parameters.Select(name => generator.CreateParameter(name)).AsCountable(), body);
        }

        /// <summary>
        /// The fixed-arity Abs overloads only package their names into an array for the sequence
        /// overloads.
        /// </summary>
        public static IAbstractionTerm Abs(this ILambdaTermGenerator generator, string param1, ILambdaTerm body)
        {
            return generator.Abs(new[] { param1 }, body);
        }

        public static IAbstractionTerm Abs(this ILambdaTermGenerator generator, string param1, string param2, ILambdaTerm body)
        {
            return generator.Abs(new[] { param1, param2 }, body);
        }

        public static IAbstractionTerm Abs(this ILambdaTermGenerator generator, string param1, string param2, string param3, ILambdaTerm body)
        {
            return generator.Abs(new[] { param1, param2, param3 }, body);
        }

        public static IAbstractionTerm Abs(this ILambdaTermGenerator generator, IMaybe<string> param1, ILambdaTerm body)
        {
            return generator.Abs(new[] { param1 }, body);
        }

        public static IAbstractionTerm Abs(this ILambdaTermGenerator generator, IMaybe<string> param1, IMaybe<string> param2, ILambdaTerm body)
        {
            return generator.Abs(new[] { param1, param2 }, body);
        }

        public static IAbstractionTerm Abs(this ILambdaTermGenerator generator, IMaybe<string> param1, IMaybe<string> param2, IMaybe<string> param3, ILambdaTerm body)
        {
            return generator.Abs(new[] { param1, param2, param3 }, body);
        }

        /// <summary>
        /// Var is an alias for CreateVariable with a string name, so the same parsing applies.
        /// </summary>
        public static IVariableTerm Var(this ILambdaTermGenerator generator, string name)
        {
            return generator.CreateVariable(name);
        }

        /// <summary>
        /// The name is first parsed by CompiledVariableTerm.ParseName, and the parsed result is
        /// passed to the generator's own CreateVariable.
        /// </summary>
        public static IVariableTerm CreateVariable(this ILambdaTermGenerator generator, string name)
        {
            return generator.CreateVariable(CompiledVariableTerm.ParseName(name));
        }

        /// <summary>
        /// Looks up functionName's plain type in typeContext and resolves it with substitutions. If
        /// that is a function type, building the application is left to the function type itself,
        /// which gets the generator, the name and the createArgument callback. Any other type
        /// throws a plain Exception.
        /// </summary>
        public static IApplicationTerm CreateApplicationFromType(this ILambdaTermGenerator generator, Substitutions substitutions, string functionName, IDoubleScope<IGlobalType, MetaType> typeContext, Func<ILambdaTerm> createArgument)
        {
            return typeContext.GetPlainType(functionName).Val(substitutions).WhenFunction(substitutions)
                .Select(funcType => funcType.CreateApplication(generator, functionName, createArgument))
                .ElseThrow(() => new Exception("Not a function type."));
        }

        /// <summary>
        /// With an explicit bind this is just a none item, whose term has no parameters attached.
        /// </summary>
        public static ITermDoBlockItem CreateDoBlockItem(this ILambdaTermGenerator generator, IVariableTerm bind, ILambdaTerm term, IMaybe<IDoBlockItem> next)
        {
            return generator.CreateNoneDoBlockItem(bind, term, next);
        }

        /// <summary>
        /// MakeBindFunction is called again for each item, so every overload without a bind gets
        /// its own default bind term.
        /// </summary>
        public static IDoBlockItem CreateDoBlockItem(this ILambdaTermGenerator generator, ILambdaTerm term, IMaybe<IDoBlockItem> next)
        {
            return generator.CreateNoneDoBlockItem(DoBlockTypeInfo.MakeBindFunction(generator), term, next);
        }

        public static ITermDoBlockItem CreateDoBlockItem(this ILambdaTermGenerator generator, ILambdaTerm term)
        {
            return generator.CreateNoneDoBlockItem(DoBlockTypeInfo.MakeBindFunction(generator), term, Maybe.Nothing<IDoBlockItem>());
        }

        public static ITermDoBlockItem CreateDoBlockItem(this ILambdaTermGenerator generator, ILambdaTerm term, ParameterElement single, IMaybe<IDoBlockItem> next)
        {
            return generator.CreateSingleDoBlockItem(DoBlockTypeInfo.MakeBindFunction(generator), term, single, next);
        }

        public static ITermDoBlockItem CreateDoBlockItem(this ILambdaTermGenerator generator, ILambdaTerm term, ICountable<ParameterElement> many, IMaybe<IDoBlockItem> next)
        {
            return generator.CreateManyDoBlockItem(DoBlockTypeInfo.MakeBindFunction(generator), term, many, next);
        }

        /// <summary>
        /// A blank item is a none item whose term is a fresh placeholder; region inserts and clears
        /// use it as a filler.
        /// </summary>
        public static ITermDoBlockItem CreateBlankDoBlockItem(this ILambdaTermGenerator generator, IMaybe<IDoBlockItem> next)
        {
            return generator.CreateDoBlockItem(DoBlockTypeInfo.MakeBindFunction(generator), generator.CreatePlaceholder(), next);
        }

        public static ITermDoBlockItem CreateBlankDoBlockItem(this ILambdaTermGenerator generator)
        {
            return generator.CreateBlankDoBlockItem(Maybe.Nothing<IDoBlockItem>());
        }

        /// <summary>
        /// Builds a one-item block with the default bind and no successor.
        /// </summary>
        public static IDoBlockTerm CreateSingleDoBlockTerm(this ILambdaTermGenerator generator, ILambdaTerm term)
        {
            var item = generator.CreateDoBlockItem(DoBlockTypeInfo.MakeBindFunction(generator), term, Maybe.Nothing<IDoBlockItem>());

            return generator.CreateDoBlock(item);
        }

        public static IDoBlockTerm CreateBlankDoBlockTerm(this ILambdaTermGenerator generator)
        {
            var item = generator.CreateBlankDoBlockItem(Maybe.Nothing<IDoBlockItem>());

            return generator.CreateDoBlock(item);
        }

        /// <summary>
        /// Produces a zero-parameter abstraction, with ApplyToStruct false, whose body is a block
        /// holding one blank item.
        /// </summary>
        public static IAbstractionTerm CreateDoBlockFunction(this ILambdaTermGenerator generator)
        {
            return generator.CreateAbstraction(false, Countable<ParameterElement>.Empty, generator.CreateBlankDoBlockTerm());
        }

        /// <summary>
        /// Deep-copies a term node by node like ReplaceTerms but with no lookups and no extra info.
        /// Parameters keep their names and modes, and placeholders become fresh placeholders.
        /// </summary>
        public static ILambdaTerm Clone(this ILambdaTermGenerator generator, ILambdaTerm term, bool desugarDoBlockTerms = false)
        {
            return LambdaTerm.Read(
                term,
                str => generator.CreateString(str.Value),
                num => generator.CreateNumber(num.Value),
                bol => generator.CreateBoolean(bol.Value),
                @var => generator.CreateVariable(@var.FullName),
                abs =>
                {
                    var args = abs.Parameters.SelectEager(param => generator.CreateParameter(param.Name, param.EvaluationMode));
                    var body = generator.Clone(abs.Body, desugarDoBlockTerms);

                    return generator.CreateAbstraction(abs.ApplyToStruct, args, body);
                },
                app =>
                {
                    var func = generator.Clone(app.Function, desugarDoBlockTerms);
                    var args = app.Arguments.SelectEager(arg => generator.Clone(arg, desugarDoBlockTerms));

                    return generator.CreateApplication(func, args);
                },
                arr =>
                {
                    var items = arr.Items.SelectEager(item => generator.Clone(item, desugarDoBlockTerms));

                    return generator.CreateArray(items);
                },
                dob =>
                {
                    // The desugared form is cloned with the same flag, so do blocks that appear
                    // inside it are also desugared.
                    if (desugarDoBlockTerms)
                    {
                        return generator.Clone(LambdaTerm.Desugar(dob), desugarDoBlockTerms);
                    }

                    // Without desugaring, QuickMap is used, so the copied do block shares its bind
                    // variable objects with the source while terms and parameters are new.
                    return generator.QuickMap(dob, t => generator.Clone(t, desugarDoBlockTerms), p => generator.CreateParameter(p.Name, p.EvaluationMode));
                },
                typ =>
                {
                    var arg = generator.Clone(typ.Argument, desugarDoBlockTerms);

                    return generator.CreateTypeof(arg);
                },
                pla => generator.CreatePlaceholder(),
                str => generator.CreateStruct(str.Members.SelectEager(p => generator.CreateStructMember(generator.CreateParameter(p.Parameter.Name, p.Parameter.EvaluationMode), generator.Clone(p.Value, desugarDoBlockTerms)))),
                cst => generator.CreateCast(cst.Mode, generator.Clone(cst.Term, desugarDoBlockTerms)));
        }
    }
}
