/*
 * Static extension helpers for the lambda-term tree. They check the order of do-block items and
 * dispatch on element kinds through the Read, Do and ReadCoded visitors. They match a template
 * against an element, where local names starting with an underscore capture subtrees, and they
 * rewrite do-blocks as nested bind applications. They also collect free variables and the
 * assignments a term depends on, and render every term kind back to source text. Matching compares
 * kinds through GetElementTypeId and then recurses over Children, and ReplaceMatches hands its
 * captures to CodedElementGenerator.Replace. FreeVariables always desugars a do-block first, so
 * its results describe the bind chain built by DesugarTermItem.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Utilities;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Parsing;

namespace TreeLanguage.Core
{
    public static class LambdaTerm
    {
        #region Assert

        /// <summary>
        /// Checks a flat item sequence with a three-state region machine and throws at the first
        /// violation. A region start moves from none to inRegion, the first term item moves
        /// inRegion to afterRegion, and a region end is accepted only from afterRegion and returns
        /// to none. For example, [start, end] fails with "Region cannot be empty", while [start, a,
        /// end, b] passes as long as b binds no output.
        /// </summary>
        public static void AssertDoBlockItems(IEnumerable<IDoBlockItem> items)
        {
            const int none = -1;
            const int inRegion = 0;
            const int afterRegion = 1;

            int region = none;
            // Remembers the most recent term item; region markers never replace it, so the final
            // check looks at the last real term.
            ITermDoBlockItem last = null;

            foreach (var item in items)
            {
                if (item is ITermDoBlockItem termItem)
                {
                    // A do-block term as a direct item is rejected here, before any region
                    // bookkeeping.
                    if (termItem.Term.TermKind == LambdaTermType.DoBlock)
                    {
                        throw new TypeCheckingException("A do-block cannot directly contain another do-block.");
                    }
                    // Only the first term inside a region changes the state, and later terms leave
                    // it at afterRegion.
                    if (region == inRegion)
                    {
                        region = afterRegion;
                    }

                    last = termItem;
                }
                else if (item is IRegionStartDoBlockItem)
                {
                    // A start is refused in both inRegion and afterRegion, because either state
                    // means a region is still open.
                    if (region != none)
                    {
                        throw new TypeCheckingException("Nested regions are not allowed.");
                    }
                    region = inRegion;
                }
                else if (item is IDoBlockItem)
                {
                    if (region == none)
                    {
                        throw new TypeCheckingException("Unexpected region end.");
                    }
                    else if (region == inRegion)
                    {
                        throw new TypeCheckingException("Region cannot be empty.");
                    }
                    region = none;
                }
                else
                {
                    throw new Exception("Unexpected do block item type.");
                }
            }

            // The end checks run in a fixed order: an unclosed region is reported before an empty
            // block, and both come before the output check.
            if (region != none)
            {
                throw new TypeCheckingException("Expected region end.");
            }
            else if (last == null)
            {
                throw new TypeCheckingException("Do-block cannot be empty.");
            }
            else if (last.Mode != DoBlockItemParameterMode.None)
            {
                throw new TypeCheckingException("The last do-block item cannot have output.");
            }
        }

        #endregion

        /// <summary>
        /// Maps each concrete element kind to a distinct number from 1 to 23 by chaining the kind
        /// visitors. Parameters and struct members each get one number, so they are not split
        /// further. Matches compares these numbers only for equality.
        /// </summary>
        public static int GetElementTypeId(this ICodedElement element)
        {
            return element.ReadCoded(
                top =>
                    top.ReadTop<int>(
                        ass => 1,
                        cls => 2,
                        typ => 3,
                        imp => 4),
                trm =>
                    trm.Read(
                        str => 5,
                        num => 6,
                        bol => 7,
                        var => 8,
                        abs => 9,
                        app => 10,
                        arr => 11,
                        dbt => 12,
                        typ => 13,
                        pla => 14,
                        sct => 15,
                        cst => 16),
                dbi =>
                    dbi.Switch(
                        non => 17,
                        sin => 18,
                        man => 19,
                        rgs => 20,
                        rge => 21),
                par => 22,
                mem => 23);
        }

        /// <summary>
        /// Recursive worker that fills results while walking template and actual in parallel,
        /// throwing on the first mismatch. A local (non-global) template variable or a named
        /// parameter whose name starts with "_" is a wildcard. It stores the actual element under
        /// the name without the underscore, and "_" alone matches without storing. For example,
        /// template (f _x _y) against (f 1 2) yields {x: 1, y: 2}. If a capture name repeats, the
        /// later capture overwrites the earlier one without comparing them.
        /// </summary>
        private static void Matches(
            ICodedElement template,
            ICodedElement actual,
            Dictionary<string, ICodedElement> results)
        {
            // Global variables are never wildcards, even when their names start with an
            // underscore.
            if (template is IVariableTerm templateVariable
                && !templateVariable.IsGlobal
                && templateVariable.Name.StartsWith("_"))
            {
                if (templateVariable.Name != "_")
                {
                    results[templateVariable.Name.Substring(1)] = actual;
                }
            }
            else if (template is ParameterElement templateParameter
                && templateParameter.Name.TryGetValue(out var templateParameterName)
                && templateParameterName.StartsWith("_"))
            {
                if (templateParameterName != "_")
                {
                    results[templateParameterName.Substring(1)] = actual;
                }
            }
            else
            {
                // Any element that is not a wildcard must have the same kind id as its
                // counterpart.
                var templateKind = template.GetElementTypeId();
                var actualKind = actual.GetElementTypeId();

                if (templateKind != actualKind)
                {
                    // When the kinds differ, a parameterless template item whose term is an
                    // underscore variable still matches any actual do-block item, such as a
                    // parameter-binding item or a region marker. The capture is the whole actual
                    // item.
                    if (actual is IDoBlockItem
                        && template is INoneDoBlockItem voidTemplateDoItem
                        && voidTemplateDoItem.Term is IVariableTerm voidVariableTerm
                        && voidVariableTerm.Name.StartsWith("_"))
                    {
                        if (voidVariableTerm.Name != "_")
                        {
                            results[voidVariableTerm.Name.Substring(1)] = actual;
                        }
                        return;
                    }

                    throw new Exception(
                        "Expected `" + template.Code + "` " +
                        "but found `" + actual.Code + "`.");
                }

                // Children are compared by position, so their order in the template matters.
                var templateChildren = template.Children.ToList();
                var actualChildren = actual.Children.ToList();

                if (templateChildren.Count != actualChildren.Count)
                {
                    throw new Exception(
                        "Expected " + templateChildren.Count +
                        " child elements " +
                        "but found " + actualChildren.Count + ".");
                }

                // Leaves have no children to recurse into, so they are compared by their rendered
                // Code. This means literals and names must print identically to match.
                if (templateChildren.Count == 0 && template.Code != actual.Code)
                {
                    throw new Exception(
                        "Expected `" + template.Code + "` " +
                        "but found `" + actual.Code + "`.");
                }

                for (int i = 0; i < templateChildren.Count; i++)
                {
                    // Every level writes into the same results dictionary.
                    Matches(templateChildren[i], actualChildren[i], results);
                }
            }
        }

        /// <summary>
        /// ErrorMonad.Try turns any mismatch exception thrown by the worker into an error value
        /// instead of letting it propagate.
        /// </summary>
        public static IErrorMonad<Dictionary<string, ICodedElement>> Matches(
            ICodedElement template,
            ICodedElement actual)
        {
            // When the template item has a successor, both items are wrapped in do-block terms
            // built from them, so matching works on whole blocks starting at these items. Only the
            // template's Next decides this; the actual item is wrapped whether or not it has a
            // successor.
            if (template is IDoBlockItem templateItem
                && templateItem.Next.HasValue
                && actual is IDoBlockItem actualItem)
            {
                template = InternalTermSource.Generator.Term.CreateDoBlock(templateItem);
                actual = InternalTermSource.Generator.Term.CreateDoBlock(actualItem);
            }


            return ErrorMonad.Try(() =>
            {
                var results = new Dictionary<string, ICodedElement>();
                Matches(template, actual, results);
                return results;
            });
        }

        /// <summary>
        /// Captures are discarded; only success or failure matters.
        /// </summary>
        public static bool IsMatch(
            ICodedElement template,
            ICodedElement actual)
        {
            return Matches(template, actual).HasValue;
        }

        /// <summary>
        /// Succeeds only when exactly one name was captured. A template with no named wildcards, or
        /// with two, yields an error even if its structure matches. For example, (f _x) against (f
        /// 3) returns the element 3.
        /// </summary>
        public static IErrorMonad<ICodedElement> Match(
            ICodedElement template,
            ICodedElement actual)
        {
            return Matches(template, actual)
                .Bind(dict => dict.Count == 1
                    ? ErrorMonad.Unit(dict.First().Value)
                    : ErrorMonad.Error<ICodedElement>(
                        new Exception("Expected 1 match, but found " + dict.Count + ".")));
        }

        /// <summary>
        /// Compiles each template string on every call and tries them in the order given, returning
        /// the index of the first that matches, with its captures in result. When none match it
        /// returns -1 with an empty dictionary, so the caller never gets a null result. Listing
        /// more specific templates first makes them win.
        /// </summary>
        public static int TryFindMatches(
            ICodedElement actual,
            out Dictionary<string, ICodedElement> result,
            params string[] templates)
        {
            for (var i = 0; i < templates.Length; i++)
            {
                var match = Matches(LambdaCompiler.CompileTerm(InternalTermSource.Generator, templates[i]), actual);
                if (match.HasValue)
                {
                    result = match.Value;
                    return i;
                }
            }
            result = new Dictionary<string, ICodedElement>();
            return -1;
        }

        /// <summary>
        /// Matches template against actual, then builds a map from each captured element to the
        /// replacement registered under its capture name. Captures with no entry in replacements
        /// are left out and remain unchanged. The rewrite itself is done by
        /// CodedElementGenerator.Replace on actual.
        /// </summary>
        public static IErrorMonad<ICodedElement> ReplaceMatches(
            this ICodedElementGenerator gen,
            ICodedElement template,
            ICodedElement actual,
            IReadOnlyDictionary<string, ICodedElement> replacements)
        {
            return Matches(template, actual)
                .Select(matches =>
                {
                    // Each capture yields a one-element array when a replacement exists and an
                    // empty array otherwise, so SelectMany filters and maps in one pass.
                    // ToDictionary throws if two captured elements compare equal as keys.
                    var dictionary = matches.SelectMany(kvp =>
                    {
                        return
                            replacements.TryGetValue(kvp.Key, out ICodedElement replacement)
                            ? // Then...
                            new (ICodedElement Key, ICodedElement Value)[]
                            {
                                (kvp.Value, replacement)
                            }
                            : // Else...
                            new (ICodedElement Key, ICodedElement Value)[0];
                    }).ToDictionary(pair => pair.Key, pair => pair.Value);

                    return CodedElementGenerator.Replace(gen, actual, dictionary);
                });
        }

        /// <summary>
        /// A parameter whose Name has no value contributes nothing, so the result can be shorter
        /// than the parameter list.
        /// </summary>
        public static IEnumerable<string> Names(this IEnumerable<ParameterElement> parameters)
        {
            return parameters
                .SelectMany(par => par.Name.AsEnumerable());
        }

        public static IEnumerable<ICodedElement> Descendants(this ICodedElement element)
        {
            return element.AllChildNodes(e => e.Children);
        }

        /// <summary>
        /// Dispatches on the CodedElementKind tag and casts to the matching interface. If the tag
        /// and the runtime type disagree, the cast throws; an unknown tag throws a plain Exception.
        /// </summary>
        public static T ReadCoded<T>(
            this ICodedElement element,
            Func<ICodedTopElement, T> onTopElement,
            Func<ILambdaTerm, T> onTerm,
            Func<IDoBlockItem, T> onDoBlockItem,
            Func<ParameterElement, T> onParameter,
            Func<IStructMember, T> onStructItem)
        {
            switch (element.CodedElementKind)
            {
                case CodedElementKind.TopElement:
                    return onTopElement((ICodedTopElement)element);
                case CodedElementKind.Term:
                    return onTerm((ILambdaTerm)element);
                case CodedElementKind.DoBlockItem:
                    return onDoBlockItem((IDoBlockItem)element);
                case CodedElementKind.Parameter:
                    return onParameter((ParameterElement)element);
                case CodedElementKind.StructItem:
                    return onStructItem((IStructMember)element);
                default:
                    throw new Exception("Unknown coded element kind '" + element.CodedElementKind + "'.");
            }
        }

        /// <summary>
        /// Same tag-and-cast dispatch as ReadCoded, over the four top-level element kinds.
        /// </summary>
        public static T ReadTop<T>(
            this ICodedTopElement topElement,
            Func<IAssignmentElement, T> onAssignment,
            Func<IClassElement, T> onClass,
            Func<ITypeElement, T> onType,
            Func<IImplementElement, T> onImplement)
        {
            switch (topElement.Kind)
            {
                case TopElementKind.Assignment:
                    return onAssignment((IAssignmentElement)topElement);
                case TopElementKind.Class:
                    return onClass((IClassElement)topElement);
                case TopElementKind.Type:
                    return onType((ITypeElement)topElement);
                case TopElementKind.Implement:
                    return onImplement((IImplementElement)topElement);
                default:
                    throw new Exception("Unexpected top element kind '" + topElement.Kind + "'.");
            }
        }

        /// <summary>
        /// Value-returning visitor over the twelve term kinds. Number literals are always read as
        /// double.
        /// </summary>
        public static T Read<T>(
            this ILambdaTerm term,
            Func<ILiteralTerm<string>, T> onString,
            Func<ILiteralTerm<double>, T> onNumber,
            Func<ILiteralTerm<bool>, T> onBoolean,
            Func<IVariableTerm, T> onVariable,
            Func<IAbstractionTerm, T> onAbstraction,
            Func<IApplicationTerm, T> onApplication,
            Func<IArrayTerm, T> onArray,
            Func<IDoBlockTerm, T> onDoBlock,
            Func<ITypeofTerm, T> onTypeof,
            Func<IPlaceholderTerm, T> onPlaceholder,
            Func<IStructTerm, T> onStruct,
            Func<ICastTerm, T> onCast)
        {
            switch (term.TermKind)
            {
                case LambdaTermType.String:
                    return onString((ILiteralTerm<string>)term);
                case LambdaTermType.Number:
                    return onNumber((ILiteralTerm<double>)term);
                case LambdaTermType.Boolean:
                    return onBoolean((ILiteralTerm<bool>)term);
                case LambdaTermType.Array:
                    return onArray((IArrayTerm)term);
                case LambdaTermType.Abstraction:
                    return onAbstraction((IAbstractionTerm)term);
                case LambdaTermType.Variable:
                    return onVariable((IVariableTerm)term);
                case LambdaTermType.Application:
                    return onApplication((IApplicationTerm)term);
                case LambdaTermType.DoBlock:
                    return onDoBlock((IDoBlockTerm)term);
                case LambdaTermType.Typeof:
                    return onTypeof((ITypeofTerm)term);
                case LambdaTermType.Placeholder:
                    return onPlaceholder((IPlaceholderTerm)term);
                case LambdaTermType.Struct:
                    return onStruct((IStructTerm)term);
                case LambdaTermType.Cast:
                    return onCast((ICastTerm)term);
                default:
                    throw new Exception("Unknown term kind '" + term.TermKind + "'.");
            }
        }

        /// <summary>
        /// Side-effect counterpart of Read with the same cast rules. FreeVariables uses it to
        /// reassign its result inside each handler.
        /// </summary>
        public static void Do(
            this ILambdaTerm term,
            Action<ILiteralTerm<string>> onString,
            Action<ILiteralTerm<double>> onNumber,
            Action<ILiteralTerm<bool>> onBoolean,
            Action<IVariableTerm> onVariable,
            Action<IAbstractionTerm> onAbstraction,
            Action<IApplicationTerm> onApplication,
            Action<IArrayTerm> onArray,
            Action<IDoBlockTerm> onDoBlock,
            Action<ITypeofTerm> onTypeof,
            Action<IPlaceholderTerm> onPlaceholder,
            Action<IStructTerm> onStruct,
            Action<ICastTerm> onCast)
        {
            switch (term.TermKind)
            {
                case LambdaTermType.String:
                    onString((ILiteralTerm<string>)term);
                    break;
                case LambdaTermType.Number:
                    onNumber((ILiteralTerm<double>)term);
                    break;
                case LambdaTermType.Boolean:
                    onBoolean((ILiteralTerm<bool>)term);
                    break;
                case LambdaTermType.Array:
                    onArray((IArrayTerm)term);
                    break;
                case LambdaTermType.Abstraction:
                    onAbstraction((IAbstractionTerm)term);
                    break;
                case LambdaTermType.Variable:
                    onVariable((IVariableTerm)term);
                    break;
                case LambdaTermType.Application:
                    onApplication((IApplicationTerm)term);
                    break;
                case LambdaTermType.DoBlock:
                    onDoBlock((IDoBlockTerm)term);
                    break;
                case LambdaTermType.Typeof:
                    onTypeof((ITypeofTerm)term);
                    break;
                case LambdaTermType.Placeholder:
                    onPlaceholder((IPlaceholderTerm)term);
                    break;
                case LambdaTermType.Struct:
                    onStruct((IStructTerm)term);
                    break;
                case LambdaTermType.Cast:
                    onCast((ICastTerm)term);
                    break;
                default:
                    throw new Exception("Unknown term kind '" + term.TermKind + "'.");
            }
        }

        /// <summary>
        /// Returns the item itself if it is a term item. Otherwise it follows Next past non-term
        /// items such as region markers, and returns Nothing when the chain ends first. Recursion
        /// depth equals the length of that run of markers.
        /// </summary>
        public static IMaybe<ITermDoBlockItem> ClosestTermItem(
            this IDoBlockItem item)
        {
            if (item is ITermDoBlockItem termItem)
            {
                return Maybe.Just(termItem);
            }
            else if (item.Next.TryGetValue(out var next))
            {
                return ClosestTermItem(next);
            }
            return Maybe.Nothing<ITermDoBlockItem>();
        }

        /// <summary>
        /// Starts from Next, so the item itself is never returned, even when it is a term item.
        /// </summary>
        public static IMaybe<ITermDoBlockItem> NextTermItem(
            this IDoBlockItem item)
        {
            return item.Next.And(next => ClosestTermItem(next));
        }

        /// <summary>
        /// Rewrites the chain starting at this term item into nested bind applications. Each item
        /// that has a later term item becomes App(Bind, term, continuation), where the continuation
        /// is an abstraction over the item's parameters whose body desugars the rest. For example,
        /// a -&gt; x; b becomes a bind of a with \x.b. Recursion depth equals the number of
        /// remaining term items.
        /// </summary>
        private static ILambdaTerm DesugarTermItem(
            this ITermDoBlockItem item,
            ILambdaTermGenerator generator,
            bool preventLastParameters = false)
        {
            if (item.NextTermItem().TryGetValue(out var next))
            {
                return
                    item.SwitchTerm(
                        none =>
                            TermGenerator.App(
                                generator,
                                none.Bind,
                                none.Term,
                                generator.CreateAbstraction(
                                    false,
                                    Countable.Unit(TermGenerator.CreateParameter(generator)),
                                    next.DesugarTermItem(generator, preventLastParameters))),
                        single =>
                            TermGenerator.App(
                                generator,
                                single.Bind,
                                single.Term,
                                generator.CreateAbstraction(
                                    false,
                                    Countable.Unit(single.Parameter),
                                    next.DesugarTermItem(generator, preventLastParameters))),
                        many =>
                            TermGenerator.App(
                                generator,
                                many.Bind,
                                many.Term,
                                generator.CreateChildAbstraction(
                                    true,
                                    many,
                                    next.DesugarTermItem(generator, preventLastParameters))));
            }
            else
            {
                // The last item's term is returned as it is, so any parameters it declares would
                // be bound by nothing. This flag turns that case into an error instead.
                if (preventLastParameters && item.Mode != DoBlockItemParameterMode.None)
                {
                    throw new TypeCheckingException(
                        "Last term do-block item cannot have parameters.");
                }
                return item.Term;
            }
        }

        /// <summary>
        /// Skips leading non-term items to reach the first term item; a chain with no term item at
        /// all throws.
        /// </summary>
        private static ILambdaTerm DesugarItem(
            this IDoBlockItem item,
            ILambdaTermGenerator generator,
            bool preventLastParameters = false)
        {
            if (item.ClosestTermItem().TryGetValue(out var termItem))
            {
                return termItem.DesugarTermItem(generator, preventLastParameters);
            }
            throw new TypeCheckingException("Do-block must have at least one term item.");
        }

        /// <summary>
        /// The generator is built on the term's own Source, so every generated bind, abstraction
        /// and parameter carries that source.
        /// </summary>
        public static ILambdaTerm Desugar(
            this IDoBlockTerm term,
            bool preventLastParameters = false)
        {
            return term.FirstItem.DesugarItem(
                new CompiledLambdaTermGenerator(term.Source),
                preventLastParameters);
        }

        /// <summary>
        /// Walks a desugared bind chain: from a bind application it goes to Arguments[1], then that
        /// application's Arguments[0] abstraction, then its Body, which is the next bind. Depth 0
        /// returns the bind itself, and depth 2 takes two such steps. If the shape differs or depth
        /// runs past the chain, a cast or index throws.
        /// </summary>
        public static IApplicationTerm DesugaredBindAt(
            this IApplicationTerm bind,
            int depth)
        {
            if (depth == 0)
            {
                return bind;
            }
            return ((IApplicationTerm)((IAbstractionTerm)((IApplicationTerm)bind.Arguments[1]).Arguments[0]).Body)
                .DesugaredBindAt(depth - 1);
        }

        /// <summary>
        /// Member values in member order, projected lazily through SelectLazy.
        /// </summary>
        public static ICountable<ILambdaTerm> Arguments(this IStructTerm term)
        {
            return term.Members
                .SelectLazy(p => p.Value);
        }

        /// <summary>
        /// Merges occurrence lists key by key, appending the source occurrences after the existing
        /// ones. The target's key comparer is kept.
        /// </summary>
        private static void UnionWith(
            this Dictionary<IVariableTerm, List<IVariableTerm>> target,
            Dictionary<IVariableTerm, List<IVariableTerm>> source)
        {
            foreach (var pair in source)
            {
                if (!target.TryGetValue(pair.Key, out var locations))
                {
                    target[pair.Key] = locations = new List<IVariableTerm>();
                }
                locations.AddRange(pair.Value);
            }
        }

        /// <summary>
        /// Dictionary.Remove ignores keys that are absent, so removing a name that was never free
        /// is harmless.
        /// </summary>
        private static void ExceptWithKeys(
            this Dictionary<IVariableTerm, List<IVariableTerm>> target,
            IEnumerable<IVariableTerm> source)
        {
            foreach (var s in source)
            {
                target.Remove(s);
            }
        }

        /// <summary>
        /// Maps each free variable, as identified by VariableEqualityComparer, to all its
        /// occurrence terms in traversal order. Every placeholder met is appended to the caller's
        /// list as a side effect. Do-blocks are always desugared before analysis, and with
        /// excludeGetType the argument of a typeof term is skipped. For example, \x.(f x y) yields
        /// {f: [f], y: [y]}.
        /// </summary>
        public static Dictionary<IVariableTerm, List<IVariableTerm>> FreeVariables(
            this ILambdaTerm term,
            List<IPlaceholderTerm> placeholders,
            bool desugarDoBlock = false,
            bool excludeGetType = false)
        {
            // Start with empty dictionary
            var result =
                new Dictionary<IVariableTerm, List<IVariableTerm>>(VariableEqualityComparer.Instance);

            term.Do(
                // onString
                _ => { },
                // onNumber
                _ => { },
                // onBoolean
                _ => { },
                // onVariable
                var =>
                {
                    // result is still empty here, so Add cannot hit a duplicate key.
                    result.Add(var, new[] { var }.ToList());
                },
                // onAbstraction
                abs =>
                {
                    // The body's dictionary replaces the empty one and keeps the comparer from the
                    // recursive call. Parameter names are wrapped in fresh variable terms for
                    // removal, so this relies on that comparer treating equal-named variables as
                    // the same key.
                    result = abs.Body.FreeVariables(placeholders, desugarDoBlock, excludeGetType);
                    result.ExceptWithKeys(
                        abs.Parameters.Names()
                            .Select(name =>
                                new CompiledVariableTerm(
                                    InternalTermSource.Instance,
                                    name)));
                },
                // onApplication
                app =>
                {
                    // Occurrences from the function come first, followed by each argument's
                    // occurrences in argument order.
                    result = app.Function.FreeVariables(placeholders, desugarDoBlock, excludeGetType);
                    foreach (var arg in app.Arguments)
                    {
                        result.UnionWith(arg.FreeVariables(placeholders, desugarDoBlock, excludeGetType));
                    }
                },
                // onArray
                arr =>
                {
                    foreach (var i in arr.Items)
                    {
                        result.UnionWith(i.FreeVariables(placeholders, desugarDoBlock, excludeGetType));
                    }
                },
                // onDoBlock
                dob =>
                {
                    // Desugaring with the default settings lets the free-variable rules for
                    // applications and abstractions handle the parameters bound by the block's
                    // items.
                    var doBlockTerm = dob.Desugar();
                    result = doBlockTerm.FreeVariables(placeholders, desugarDoBlock, excludeGetType);
                },
                // onTypeof
                typ =>
                {
                    // Unless excluded, the typeof argument's variables count like any other.
                    if (!excludeGetType)
                    {
                        result = typ.Argument.FreeVariables(placeholders, desugarDoBlock, excludeGetType);
                    }
                },
                // onPlaceholder
                pla =>
                {
                    // A placeholder has no variables; it is only recorded.
                    placeholders.Add(pla);
                },
                // onStruct
                str =>
                {
                    foreach (var m in str.Members)
                    {
                        result.UnionWith(m.Value.FreeVariables(placeholders, desugarDoBlock, excludeGetType));
                    }
                },
                // onCast
                cst =>
                {
                    // A cast adds nothing of its own, so the result is that of the inner term.
                    result = cst.Term.FreeVariables(placeholders, desugarDoBlock, excludeGetType);
                });

            return result;
        }

        /// <summary>
        /// Convenience overload that discards the collected placeholders.
        /// </summary>
        public static Dictionary<IVariableTerm, List<IVariableTerm>> FreeVariables(
            this ILambdaTerm term,
            bool desugarDoBlock = false,
            bool excludeGetType = false)
        {
            return term.FreeVariables(new List<IPlaceholderTerm>(), desugarDoBlock, excludeGetType);
        }

        /// <summary>
        /// Free variables of the remainder of the block, desugared from the first term item after
        /// this item. The result is empty when no term item follows. Generated terms are tied to
        /// InternalTermSource.Instance.
        /// </summary>
        public static Dictionary<IVariableTerm, List<IVariableTerm>> SubsequentFreeVariables(
            this IDoBlockItem item)
        {
            var generator = new CompiledLambdaTermGenerator(InternalTermSource.Instance);
            return
                item.NextTermItem().Read(
                    next =>
                        next.DesugarTermItem(generator)
                            .FreeVariables(false, false),
                    new Dictionary<IVariableTerm, List<IVariableTerm>>());
        }

        /// <summary>
        /// Depth-first transitive closure over assignments. Free variables are looked up by name
        /// only, so globalness and shadowing are not considered. Because results.Add returns false
        /// for an assignment already present, each one is expanded once, and cycles such as a = b,
        /// b = a end.
        /// </summary>
        private static void AddDependencies(
            ILambdaTerm term,
            Dictionary<string, IAssignmentElement> assDict,
            HashSet<IAssignmentElement> results,
            bool excludeGetType)
        {
            foreach (var name in
                term.FreeVariables(false, excludeGetType)
                    .Keys
                    .Select(var => var.Name))
            {
                if (assDict.TryGetValue(name, out var ass))
                {
                    if (results.Add(ass))
                    {
                        AddDependencies(ass.Value, assDict, results, excludeGetType);
                    }
                }
            }
        }

        public static HashSet<IAssignmentElement> Dependencies(
            this ILambdaTerm term,
            IEnumerable<IAssignmentElement> assignments,
            bool excludeGetType)
        {
            var results = new HashSet<IAssignmentElement>();
            // ToDictionary throws if two assignments share a name.
            var assDict = assignments.ToDictionary(ass => ass.Name, ass => ass);
            AddDependencies(term, assDict, results, excludeGetType);
            return results;
        }

        public static string GetVariableCode(this IVariableTerm term)
        {
            return term.Name;
        }

        public static string GetPlaceholderCode(this IPlaceholderTerm term)
        {
            // Always renders as an ellipsis, whatever the placeholder holds.
            return "…";
        }

        public static string GetAbstractionCode(this IAbstractionTerm term)
        {
            // Reader abstractions get an extra leading backslash: \x y.body for a function, \\x
            // y.body for a reader.
            string prefix = term.ApplyToStruct ? "\\" : "";
            return
                prefix + "\\" +
                String.Join(" ", term.Parameters.SelectEager(arg => arg.Code)) +
                "." + term.Body.Code;
        }

        public static string GetAbstractionName(this IAbstractionTerm term)
        {
            return term.ApplyToStruct ? "reader" : "function";
        }

        public static string GetAbstractionLabel(this IAbstractionTerm term)
        {
            // For example, "function (x y)", where the parameters are rendered as code, not
            // evaluated.
            return term.GetAbstractionName() + " (" + String.Join(" ", term.Parameters.SelectLazy(p => p.Code)) + ")";
        }

        /// <summary>
        /// Renders "#{", then each member on its own tab-indented line, then "}". An empty struct
        /// gives "#{", a newline and "}".
        /// </summary>
        public static string GetStructCode(this IStructTerm term)
        {
            var builder = new StringBuilder();
            builder.Append("#{");
            builder.Append(Environment.NewLine);
            if (term.Members.Count > 0)
            {
                builder.Append(AddTabs(term.Members[0].Code));
                for (int i = 1; i < term.Members.Count; i++)
                {
                    builder.Append(Environment.NewLine);
                    builder.Append(AddTabs(term.Members[i].Code));
                }
                builder.Append(Environment.NewLine);
            }
            builder.Append("}");

            return builder.ToString();
        }

        /// <summary>
        /// Wraps the function code and the space-separated arguments in parentheses, e.g. (f a b),
        /// or (f) with no arguments.
        /// </summary>
        private static string GetInvocationCode(this IApplicationTerm term, string functionCode)
        {
            return ("(" + functionCode +
                    String.Join("",
                        term.Arguments
                            .SelectEager(arg => " " + arg.Code)) + ")");
        }

        public static string GetApplicationCode(this IApplicationTerm term)
        {
            return term.GetInvocationCode(term.Function.Code);
        }

        public static string GetApplicationLabel(this IApplicationTerm term)
        {
            return new ApplicationLabelApplicationReader(term).Read(term);
        }

        /// <summary>
        /// For example, items 1, 2 and 3 render as [1 2 3], and no items as [].
        /// </summary>
        public static string GetArrayCode(IEnumerable<string> items)
        {
            return "[" + String.Join(" ", items) + "]";
        }

        public static string GetArrayCode(this IArrayTerm term)
        {
            return GetArrayCode(term.Items.SelectEager(item => item.Code));
        }

        /// <summary>
        /// Normalises CRLF to LF, then prefixes every line with a tab and joins lines with CRLF
        /// whatever the platform. For example, "a\nb" becomes "\ta\r\n\tb". A lone '\r' is copied
        /// unchanged.
        /// </summary>
        private static string AddTabs(string code)
        {
            code = code.Replace("\r\n", "\n");
            var builder = new StringBuilder();
            builder.Append('\t');
            for (int i = 0; i < code.Length; i++)
            {
                char ch = code[i];
                if (ch == '\n')
                {
                    builder.Append("\r\n\t");
                }
                else
                {
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }

        public static string GetDoBlockCode(this IDoBlockTerm term)
        {
            var builder = new StringBuilder();
            builder.Append(DoBlockTypeInfo.OpenBracket);
            builder.AppendLine();
            // Items() includes region markers, so they are rendered as lines alongside the term
            // items.
            var items = term.FirstItem.Items().ToCountable();
            if (items.Count > 0)
            {
                builder.Append(AddTabs(items[0].Code));
                for (int i = 1; i < items.Count; i++)
                {
                    builder.AppendLine();
                    builder.Append(AddTabs(items[i].Code));
                }
                builder.AppendLine();
            }
            builder.Append(DoBlockTypeInfo.CloseBracket);
            return builder.ToString();
        }

        public static string GetNumberCode(this ILiteralTerm<double> term)
        {
            return NumberValue.Stringify(term.Value);
        }

        public static string GetStringCode(this ILiteralTerm<string> term)
        {
            return StringValue.Escape(term.Value);
        }

        public static string GetBooleanCode(this ILiteralTerm<bool> term)
        {
            return BooleanValue.Stringify(term.Value);
        }

        public static string GetAssignmentCode(
            this IAssignmentElement assignment)
        {
            // A null or empty type is omitted, giving "name = value"; otherwise it gives "name ::
            // Type = value" with the type trimmed.
            var givenType = String.IsNullOrEmpty(assignment.GivenType) ? "" : " :: " + assignment.GivenType.Trim();
            return assignment.Name + givenType + " = " + assignment.Value.Code;
        }

        public static string GetDoBlockItemCode(this IDoBlockItem item)
        {
            // One line per item: "t", "t -> x", "t -> { a b }", or region markers with their
            // escaped data.
            return item.Switch(
                none =>
                    none.Term.Code,
                single =>
                    single.Term.Code + " -> " + single.Parameter.Code,
                many =>
                    many.Term.Code + " -> {" + String.Join("", many.Parameters.SelectLazy(p => " " + p.Code)) + " }",
                rs =>
                    "$regionstart " + StringValue.Escape(rs.Data),
                re =>
                    "$regionend");
        }

        public static string GetCastCode(this ICastTerm castTerm)
        {
            // Only CastMode.Set renders as !set; every other mode renders as !get.
            return castTerm.Mode == CastMode.Set ? "!set " + castTerm.Term.Code : "!get " + castTerm.Term.Code;
        }

        public static string GetTypeofCode(this ITypeofTerm typeofTerm)
        {
            return ":" + typeofTerm.Argument.Code;
        }
        
        public static bool Is(
            this IVariableTerm variable,
            string name,
            bool isGlobal)
        {
            // Both the name and the global flag must match; a local x is not the global x.
            return variable.Name == name && variable.IsGlobal == isGlobal;
        }

        /// <summary>
        /// True for placeholders, empty structs, arrays whose items are all blank (so an empty
        /// array too), and do-blocks made only of parameterless items with blank terms. All other
        /// kinds are never blank.
        /// </summary>
        public static bool IsBlank(
            this ILambdaTerm term)
        {
            return term.Read(
                // onString
                str => false,
                // onNumber
                num => false,
                // onBoolean
                bol => false,
                // onVariable
                var => false,
                // onAbstraction
                abs => false,
                // onApplication
                app => false,
                // onArray
                arr => arr.Items.All(i => i.IsBlank()),
                // onDoBlock
                dbt => dbt.FirstItem.Items().All(i => i.Mode == DoBlockItemParameterMode.None && ((ITermDoBlockItem)i).Term.IsBlank()),
                // onTypeof
                typ => false,
                // onPlaceholder
                pla => true,
                // onStruct
                str => str.Members.Count == 0,
                // onCast
                cst => false);
        }

        /// <summary>
        /// Narrower than IsBlank: only a bare placeholder, or a do-block with exactly one
        /// parameterless item whose term is a placeholder. The cast assumes that a first item with
        /// Mode None is a term item.
        /// </summary>
        public static bool IsEmpty(
            this ILambdaTerm term)
        {
            switch (term)
            {
                case IDoBlockTerm doBlock:
                    return
                        doBlock.FirstItem.Mode == DoBlockItemParameterMode.None &&
                        ((ITermDoBlockItem)doBlock.FirstItem).Term is IPlaceholderTerm &&
                        !doBlock.FirstItem.Next.HasValue;
                case IPlaceholderTerm _:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A global name with a SubName goes to doubleName as (Name, SubName). Local names, and
        /// global names without a SubName, go to singleName.
        /// </summary>
        public static T SplitNames<T>(
            this IVariableTerm variable,
            Func<string, T> singleName,
            Func<string, string, T> doubleName)
        {
            return
                variable.FullName.Leave(
                    globalName =>
                        globalName.SubName != null
                        ? doubleName(globalName.Name, globalName.SubName)
                        : singleName(globalName.Name),
                    localName =>
                        singleName(localName));
        }

        /// <summary>
        /// Like SplitNames, except that the two-part case drops the final character of Name before
        /// passing it on. Local names go straight to takeLocal.
        /// </summary>
        public static T ReadNames<T>(
            this IVariableTerm variable,
            Func<string, T> takeLocal,
            Func<string, T> takeSingleGlobal,
            Func<(string, string), T> takeDoubleGlobal)
        {
            return variable.FullName.Leave(
                gn => gn.SubName != null
                ? takeDoubleGlobal((gn.Name.Substring(0, gn.Name.Length - 1), gn.SubName))
                : takeSingleGlobal(gn.Name),
                takeLocal);
        }

        /// <summary>
        /// Returns null for any single name. For a two-part global it returns Name as SplitNames
        /// gives it, without dropping the final character.
        /// </summary>
        public static string GetNamespace(this IVariableTerm variable)
        {
            return variable.SplitNames(
                _ => null,
                (gn, ln) => gn);
        }
    }
}
