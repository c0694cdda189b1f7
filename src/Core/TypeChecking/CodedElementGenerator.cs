using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
    /// <summary>
    /// A provider with useful functions for generating new Coded objects.
    /// </summary>
    public static class CodedElementGenerator
    {
        /// <summary>
        /// Selects all direct children of this element using the selector.
        /// </summary>
        public static ICodedElement SelectChildren(this ICodedElementGenerator generator, ICodedElement element, Func<ICodedElement, ICodedElement> selector)
        {
            // Rebuilds the element one level deep: the selector is applied only to direct child
            // elements, and anything that is not a coded element (names, types, constraints,
            // literal values) is copied across as it stands. Every branch creates a new node
            // through the generator, so the result is never the input instance even when the
            // selector returns each child unchanged.
            return element.ReadCoded<ICodedElement>(
                    top =>
                    top.ReadTop<ICodedTopElement>(
                        ass => generator.Top.CreateAssignment(
                            ass.Name,
                            (ILambdaTerm)selector(ass.Value),
                            ass.GivenType),
                        cls => generator.Top.CreateClass(
                            cls.Name,
                            cls.TypeVariable,
                            cls.Constraints,
                            cls.Default, //Note that we treat this as not a term for now, because it isn't.
                            cls.Members.SelectEager(np => NamedPair.Create(np.Name, np.Value))),
                        typ =>
                            generator.Top.CreateType(typ.TypeName,
                                typ.EquivalenceType,
                                typ.Assignments.SelectEager(ass => (IAssignmentElement)selector(ass))),
                        imp =>
                            generator.Top.CreateImplement(imp.ClassName, imp.TypeVersion, imp.Assignments.SelectEager(ass => (IAssignmentElement)selector(ass)))
                        ),
                    trm => trm.Read<ILambdaTerm>(
                        str => generator.Term.CreateString(str.Value),
                        num => generator.Term.CreateNumber(num.Value),
                        bol => generator.Term.CreateBoolean(bol.Value),
                        var => generator.Term.CreateVariable(var.FullName),
                        abs => generator.Term.CreateAbstraction(abs.ApplyToStruct,
                            abs.Parameters.SelectEager(par => (ParameterElement)selector(par)),
                            (ILambdaTerm)selector(abs.Body)),
                        app => generator.Term.CreateApplication((ILambdaTerm)selector(app.Function),
                            app.Arguments.SelectEager(arg => (ILambdaTerm)selector(arg))),
                        arr => generator.Term.CreateArray(arr.Items.SelectEager(item => (ILambdaTerm)selector(item))),
                        dob => generator.Term.CreateDoBlock((IDoBlockItem)selector(dob.FirstItem)),
                        typ => generator.Term.CreateTypeof((ILambdaTerm)selector(typ.Argument)),
                        pla => generator.Term.CreatePlaceholder(),
                        str => generator.Term.CreateStruct(str.Members.SelectEager(p => (IStructMember)selector(p))),
                        cst => generator.Term.CreateCast(cst.Mode, (ILambdaTerm)selector(cst.Term))),
                    dbi =>
                    {
                        // Next is computed once, before the switch, so every do-block item variant
                        // gets the same mapped successor. A missing successor stays missing.
                        var next = ((IMaybe<ICodedElement>)dbi.Next).Select(selector).Cast<IDoBlockItem>();
                        // Each variant keeps its own payload. Region start and end items only
                        // carry data and a successor, so the selector sees nothing else in them.
                        return dbi.Switch(
                            none => generator.Term.CreateNoneDoBlockItem((IVariableTerm)selector(none.Bind), (ILambdaTerm)selector(none.Term), next),
                            single => generator.Term.CreateSingleDoBlockItem((IVariableTerm)selector(single.Bind), (ILambdaTerm)selector(single.Term), (ParameterElement)selector(single.Parameter), next),
                            many => generator.Term.CreateManyDoBlockItem((IVariableTerm)selector(many.Bind), (ILambdaTerm)selector(many.Term), ((IEnumerable<ICodedElement>)many.Parameters).Select(selector).Cast<ParameterElement>().ToCountable(), next),
                            rs => generator.Term.CreateRegionStart(rs.Data, next),
                            re => generator.Term.CreateRegionEnd(next));
                    },
                    par => generator.Term.CreateParameter(par.Name, par.EvaluationMode),
                    itm => generator.Term.CreateStructMember((ParameterElement)selector(itm.Parameter), (ILambdaTerm)selector(itm.Value))
                    );
        }

        /// <summary>
        /// Recursively selects all children/descendants of this element using the selector.
        /// </summary>
        public static ICodedElement DeepSelectChildren(this ICodedElementGenerator generator, ICodedElement element, Func<ICodedElement, ICodedElement> selector)
        {
            // The recursion happens inside the child selector, so the element passed in is never
            // given to the selector itself; only its descendants are.
            return generator.SelectChildren(element, child => generator.DeepSelect(child, selector));
        }

        /// <summary>
        /// Recursively selects this element and all children/descendants of this element using the selector.
        /// </summary>
        static ICodedElement DeepSelect(this ICodedElementGenerator generator, ICodedElement element, Func<ICodedElement, ICodedElement> selector)
        {
            // The selector runs on the parent before its children, so descendants are visited on
            // the replaced element. A selector that returns a node containing a copy of its input
            // would recurse without end.
            return generator.DeepSelectChildren(selector(element), selector);
        }

        /// <summary>
        /// Uses the provided function to recursively replace all children/descendants of it.
        /// </summary>
        public static ICodedElement DeepReplaceChildren(
            this ICodedElementGenerator generator,
            ICodedElement element,
            Func<ICodedElement, IMaybe<ICodedElement>> selector)
        {
            // Children for which the selector returns nothing are kept and still descended into.
            // Children that are replaced are descended into as well, because the replacement then
            // goes through the deep rebuild.
            return generator.DeepSelectChildren(element, child => selector(child).Else(child));
        }

        /// <summary>
        /// Uses the provided function to recursively replace this element and all children/descendants of it.
        /// </summary>
        public static ICodedElement DeepReplace(
            this ICodedElementGenerator generator,
            ICodedElement element,
            Func<ICodedElement, IMaybe<ICodedElement>> selector)
        {
            // Unlike DeepReplaceChildren, the root element is also offered to the selector.
            return generator.DeepSelect(element, child => selector(child).Else(child));
        }

        /// <summary>
        /// Uses the provided function to replace all children of it.
        /// </summary>
        public static ICodedElement ReplaceChildren(
            this ICodedElementGenerator generator,
            ICodedElement element,
            Func<ICodedElement, IMaybe<ICodedElement>> selector)
        {
            // Each child goes through Replace, so recursion continues only below the children that
            // were not matched.
            return generator.SelectChildren(element, child => generator.Replace(child, selector));
        }

        /// <summary>
        /// Uses the provided function to replace all of it.
        /// </summary>
        public static ICodedElement Replace(
            this ICodedElementGenerator generator,
            ICodedElement element,
            Func<ICodedElement, IMaybe<ICodedElement>> selector)
        {
            // The first match on a path wins: a replaced element is returned as it stands and its
            // subtree is never visited. When nothing matches anywhere, the whole tree is still
            // rebuilt.
            return selector(element).Else(() => generator.ReplaceChildren(element, selector));
        }

        /// <summary>
        /// Uses the provided dictionary to recursively replace all children/descendants of it.
        /// </summary>
        public static ICodedElement DeepReplaceChildren(
            this ICodedElementGenerator generator,
            ICodedElement term,
            IReadOnlyDictionary<ICodedElement, ICodedElement> replacements)
        {
            // The dictionary lookup uses the dictionary's own key comparer, so matching may be by
            // equality rather than by instance, depending on how the keys compare.
            return generator.DeepReplaceChildren(term, child => replacements.TryGetValue(child));
        }

        /// <summary>
        /// Uses the provided dictionary to recursively replace all of it.
        /// </summary>
        public static ICodedElement DeepReplace(
            this ICodedElementGenerator generator,
            ICodedElement term,
            IReadOnlyDictionary<ICodedElement, ICodedElement> replacements)
        {
            return generator.DeepReplace(term, child => replacements.TryGetValue(child));
        }

        /// <summary>
        /// Uses the provided dictionary to replace all of it.
        /// </summary>
        public static ICodedElement Replace(
            this ICodedElementGenerator generator,
            ICodedElement term,
            IReadOnlyDictionary<ICodedElement, ICodedElement> replacements)
        {
            return generator.Replace(term, coded => replacements.TryGetValue(coded));
        }

        /// <summary>
        /// Replaces the given old element with the new element.
        /// </summary>
        public static ICodedElement Replace(
            this ICodedElementGenerator generator,
            ICodedElement term,
            ICodedElement oldElement,
            ICodedElement newElement)
        {
            // Matching is by reference only, so an equal but distinct element is not replaced. The
            // first reference match stops descent into that branch.
            return generator.Replace(term, coded => ReferenceEquals(coded, oldElement) ? Maybe.Just(newElement) : Maybe.Nothing<ICodedElement>());
        }

        /// <summary>
        /// Clones this element replacing everything. This is only viable if the coded element can exist independently, such as a function or type.
        /// </summary>
        public static ICodedElement CloneCoded(this ICodedElementGenerator generator, ICodedElement element)
        {
            // A deep copy: terms are cloned through Term.Clone with false, and parameters are
            // re-created from their name and evaluation mode, so the copy shares no coded nodes
            // with the original.
            return element.ReadCoded<ICodedElement>(
                    top =>
                    top.ReadTop<ICodedTopElement>(
                        ass => generator.Top.CreateAssignment(
                            ass.Name,
                            generator.Term.Clone(ass.Value, false),
                            ass.GivenType),
                        cls => generator.Top.CreateClass(
                            cls.Name,
                            cls.TypeVariable,
                            cls.Constraints,
                            cls.Default, //Note that we treat this as not a term for now, because it isn't.
                            cls.Members.SelectEager(np => NamedPair.Create(np.Name, np.Value))),
                        typ =>
                            generator.Top.CreateType(typ.TypeName,
                                typ.EquivalenceType,
                                typ.Assignments.SelectEager(ass => (IAssignmentElement)generator.CloneCoded(ass))),
                        imp =>
                            generator.Top.CreateImplement(imp.ClassName, imp.TypeVersion, imp.Assignments.SelectEager(ass => (IAssignmentElement)generator.CloneCoded(ass)))
                        ),
                    trm => generator.Term.Clone(trm, false),
                    dbi =>
                    generator.Term.QuickMap(
                        dbi,
                        term => generator.Term.Clone(term, false),
                        par => generator.Term.CreateParameter(par.Name, par.EvaluationMode)),
                    par => generator.Term.CreateParameter(par.Name, par.EvaluationMode),
                    itm => generator.Term.CreateStructMember((ParameterElement)generator.CloneCoded(itm.Parameter), generator.Term.Clone(itm.Value, false))
                    );
        }
    }
}
