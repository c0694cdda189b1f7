/*
 * Models the items of a do block as an immutable chain in which each item points to the following
 * one through Next, and Nothing ends the chain. Each concrete class reports its
 * DoBlockItemParameterMode. Region start and end items carry no child elements. The other items
 * hold a bound variable and a term and differ in their parameters: none, one, or an editable list.
 * The list-editing methods never change an item; they build a new ManyDoBlockItem that keeps the
 * same Bind, Term and Next.
 */
using System.Collections.Generic;
using System.Linq;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Editable;
using Utilities;

namespace TreeLanguage.Core
{
    /// <summary>
    /// Marks the start of a region; Data is a plain string, not a child element.
    /// </summary>
    public class RegionStartDoBlockItem : DoBlockItem, IRegionStartDoBlockItem
    {
        public override DoBlockItemParameterMode Mode => DoBlockItemParameterMode.RegionStart;

        public string Data { get; }

        public RegionStartDoBlockItem(string data, IMaybe<IDoBlockItem> next) : base(next)
        {
            Data = data;
        }

        public override IEnumerable<ICodedElement> GetChildren() { return Enumerable.Empty<ICodedElement>(); }
    }

    /// <summary>
    /// Closes a region; it has no data and no children.
    /// </summary>
    public class RegionEndDoBlockItem : DoBlockItem
    {
        public override DoBlockItemParameterMode Mode => DoBlockItemParameterMode.RegionEnd;

        public RegionEndDoBlockItem(IMaybe<IDoBlockItem> next) : base(next) { }

        public override IEnumerable<ICodedElement> GetChildren() { return Enumerable.Empty<ICodedElement>(); }
    }

    public interface INoneDoBlockItem : ITermDoBlockItem { }

    /// <summary>
    /// A term item that adds no parameter, so its children are just Bind and Term.
    /// </summary>
    public class NoneDoBlockItem : TermDoBlockItem, INoneDoBlockItem
    {
        public override DoBlockItemParameterMode Mode => DoBlockItemParameterMode.None;

        public NoneDoBlockItem(IVariableTerm bind, ILambdaTerm term, IMaybe<IDoBlockItem> next) : base(bind, term, next) { }
    }

    /// <summary>
    /// Adds exactly one parameter, listed after Bind and Term among the children.
    /// </summary>
    public class SingleDoBlockItem : TermDoBlockItem, ISingleDoBlockItem
    {
        public override DoBlockItemParameterMode Mode => DoBlockItemParameterMode.Single;

        public ParameterElement Parameter { get; private set; }

        public SingleDoBlockItem(IVariableTerm bind, ILambdaTerm term, ParameterElement parameter, IMaybe<IDoBlockItem> next) : base(bind, term, next)
        {
            Parameter = parameter;
        }

        public override IEnumerable<ICodedElement> GetChildren() { return base.GetChildren().Concat(new[] { Parameter }); }
    }

    public class ManyDoBlockItem : TermDoBlockItem, IManyDoBlockItem, TreeLanguage.Editable.IApplicableEditable, TreeLanguage.Editable.IParameterzedEdiable, IEditableCompositeOrigin
    {
        public override DoBlockItemParameterMode Mode => DoBlockItemParameterMode.Many;
        /// <summary>
        /// Editability follows the source of the bound term, not this item.
        /// </summary>
        public bool CanEdit { get { return Term.Source.Editable; } }
        public ICountable<AttributeSet> Attributes { get; private set; }
        public ICountable<ParameterElement> Parameters { get; private set; }

        public ManyDoBlockItem(IVariableTerm bind, ILambdaTerm term, ICountable<ParameterElement> parameters, IMaybe<IDoBlockItem> next) : base(bind, term, next)
        {
            Parameters = parameters;
            // The attribute sets are computed from the parameters only once, here, so each edit
            // below gets fresh attributes by constructing a new item.
            Attributes = ParameterizedElement.MakeNames(parameters);
        }

        public override IEnumerable<ICodedElement> GetChildren() { return base.GetChildren().Concat(Parameters); }

        /// <summary>
        /// Delegates to LambdaTerm, passing this item as the starting point.
        /// </summary>
        public Dictionary<IVariableTerm, List<IVariableTerm>> InnerFreeVariables() { return LambdaTerm.SubsequentFreeVariables(this); }

        public ICodedElement RemoveAt(int index)
        {
            // The removal yields an enumerable, which is turned back into a countable before
            // building the replacement item.
            return new ManyDoBlockItem(Bind, Term, Parameters.RemovedAt(index).ToCountable(), Next);
        }

        public ICodedElement Insert(int index)
        {
            return new ManyDoBlockItem(Bind, Term, this.InsertParameter(index), Next);
        }

        public ICodedElement Move(int oldIndex, int newIndex)
        {
            // Works on a copy of the parameters, so the current item's list is never moved in
            // place.
            var newList = Parameters.ToList();
            newList.Move(oldIndex, newIndex);
            return new ManyDoBlockItem(Bind, Term, newList.AsCountable(), Next);
        }

        public ICodedElement Replace(int index, ParameterElement oldParameter, ParameterElement newParameter)
        {
            // The old parameter is passed along with the index so the helper can match it.
            return new ManyDoBlockItem(Bind, Term, this.ReplaceParameters(index, oldParameter, newParameter), Next);
        }
    }

    public abstract class DoBlockItem : CompiledCodedElement, IDoBlockItem
    {
        /// <summary>
        /// Name used for a parameter that binds nothing.
        /// </summary>
        public const string UnusedParameterName = "^";

        public override CodedElementKind CodedElementKind => CodedElementKind.DoBlockItem;
        /// <summary>
        /// The code text of every item kind comes from one LambdaTerm method, which branches on the
        /// concrete item.
        /// </summary>
        public override string Code => LambdaTerm.GetDoBlockItemCode(this);

        /// <summary>
        /// Link to the following item; the setter is private, so the chain is fixed once the item
        /// is built.
        /// </summary>
        public IMaybe<IDoBlockItem> Next { get; private set; }

        public DoBlockItem(IMaybe<IDoBlockItem> next)
        {
            Next = next;
        }

        public abstract DoBlockItemParameterMode Mode { get; }
    }

    public abstract class TermDoBlockItem : DoBlockItem, ITermDoBlockItem
    {
        public IVariableTerm Bind { get; private set; }
        public ILambdaTerm Term { get; private set; }

        public TermDoBlockItem(
            IVariableTerm bind,
            ILambdaTerm term,
            IMaybe<IDoBlockItem> next)
            : base(next)
        {
            Bind = bind;
            Term = term;
        }

        /// <summary>
        /// Bind is always yielded before Term; subclasses append their parameters after these two.
        /// </summary>
        public override IEnumerable<ICodedElement> GetChildren()
        {
            yield return Bind;
            yield return Term;
        }
    }
}
