/*
 * Holds two generic environment managers that record add, remove and replace edits of top elements
 * as set changes, plus an immutable abstraction term whose editing methods return new terms. Each
 * manager wraps the element in an EnvironmentChange tied to its own private page and passes it to
 * AddChange in its base class. ApplyTransaction folds one such change into an immutable dictionary
 * that maps each top element to a page. The two managers differ only in their base class and in
 * the extra true argument the unsafe one gives its base constructor. The abstraction term never
 * mutates itself: parameter edits build a fresh term that shares Source, ApplyToStruct and Body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Collections.Immutable;
using Utilities;
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Core
{
    /// <summary>
    /// Accepts edits of elements of type T and queues them as environment changes for the unsafe
    /// base; T must be a reference type that is a top element. Generator is built once from the
    /// term source given to the constructor.
    /// </summary>
    public class UnsafeClonedEnvironmentManager<T> : UnsafeEnvironmentManagerBase, IPageIn<T>, IEditable<T>, IReplacer<T>
        where T : class, ITopElement
    {
        public ICodedElementGenerator Generator { get; }
        /// <summary>
        /// One page instance per manager; every change built by Add, Remove and Replace carries
        /// this same object, so all elements this manager adds are mapped to it in the top-element
        /// dictionary.
        /// </summary>
        private readonly PrivatePage Page = new PrivatePage();

        public UnsafeClonedEnvironmentManager(ITermSource termSource, ITypeEnvironment coreEnvironment, IImmutableDictionary<ITopElement, IPrivatePage> topElements, ITypeEnvironment environment)
            : base(coreEnvironment, topElements, environment, true)
        {
            Generator = new CompiledCodedElementGenerator(termSource);
        }

        /// <summary>
        /// Builds a new dictionary from the given one for a single change: an add maps the new
        /// element to the page stored in the change, a remove drops the old element's key, and a
        /// replace hands the old and new elements to ReplaceOrThrow. For example, a change made by
        /// Add(E) yields topElements plus E mapped to Page.
        /// </summary>
        protected internal override IImmutableDictionary<ITopElement, IPrivatePage> ApplyTransaction(ISetChangeInfo<EnvironmentChange> change, IImmutableDictionary<ITopElement, IPrivatePage> topElements, List<PageChanges> changesPerPage)
        {
            return change.Read(
                newItem => topElements.AddOrThrow(newItem.Element, newItem.Page),
                oldItem => topElements.RemoveOrThrow(oldItem.Element),
                (oldItem, newItem) => topElements.ReplaceOrThrow(oldItem.Element, newItem.Element));
        }

        /// <summary>
        /// Records the addition by passing a set change to the base's AddChange; this method does
        /// not touch the dictionary itself, which ApplyTransaction builds from such changes.
        /// </summary>
        public void Add(T element)
        {
            AddChange(Utilities.SetChangeInfo.Add(new EnvironmentChange(Page, element)));
        }

        public void Remove(T element)
        {
            AddChange(Utilities.SetChangeInfo.Remove(new EnvironmentChange(Page, element)));
        }

        /// <summary>
        /// Both sides of the replacement carry the same Page, and ApplyTransaction passes only the
        /// two elements to ReplaceOrThrow, not a page.
        /// </summary>
        public void Replace(T oldElement, T newElement)
        {
            AddChange(Utilities.SetChangeInfo.Replace(new EnvironmentChange(Page, oldElement), new EnvironmentChange(Page, newElement)));
        }

        /// <summary>
        /// Page object carried by each change this manager creates.
        /// </summary>
        private class PrivatePage : IPrivatePage
        {
            public void ApplyChanges(IImmutableCollection<ISetChangeInfo<ITopElement>> changes)
            {
            }
        }
    }

    /// <summary>
    /// Same element-editing behaviour as the unsafe manager above, but built on
    /// EnvironmentManagerBase with no extra flag argument; ApplyTransaction, Add, Remove and
    /// Replace match the unsafe version line for line, so edits to one should be mirrored in the
    /// other to keep them alike.
    /// </summary>
    public class SafeClonedEnvironmentManager<T> : EnvironmentManagerBase, IPageIn<T>, IEditable<T>, IReplacer<T>
        where T : class, ITopElement
    {
        public ICodedElementGenerator Generator { get; }
        private readonly PrivatePage Page = new PrivatePage();

        public SafeClonedEnvironmentManager(ITermSource termSource, ITypeEnvironment coreEnvironment, IImmutableDictionary<ITopElement, IPrivatePage> topElements, ITypeEnvironment environment)
            : base(coreEnvironment, topElements, environment)
        {
            Generator = new CompiledCodedElementGenerator(termSource);
        }

        protected internal override IImmutableDictionary<ITopElement, IPrivatePage> ApplyTransaction(ISetChangeInfo<EnvironmentChange> change, IImmutableDictionary<ITopElement, IPrivatePage> topElements, List<PageChanges> changesPerPage)
        {
            return change.Read(
                newItem => topElements.AddOrThrow(newItem.Element, newItem.Page),
                oldItem => topElements.RemoveOrThrow(oldItem.Element),
                (oldItem, newItem) => topElements.ReplaceOrThrow(oldItem.Element, newItem.Element));
        }

        public void Add(T element)
        {
            AddChange(Utilities.SetChangeInfo.Add(new EnvironmentChange(Page, element)));
        }

        public void Remove(T element)
        {
            AddChange(Utilities.SetChangeInfo.Remove(new EnvironmentChange(Page, element)));
        }

        public void Replace(T oldElement, T newElement)
        {
            AddChange(Utilities.SetChangeInfo.Replace(new EnvironmentChange(Page, oldElement), new EnvironmentChange(Page, newElement)));
        }

        private class PrivatePage : IPrivatePage
        {
            public void ApplyChanges(IImmutableCollection<ISetChangeInfo<ITopElement>> changes)
            {
            }
        }
    }

    /// <summary>
    /// Compiled lambda abstraction made of an ApplyToStruct flag, ordered parameters, a body term
    /// and attribute sets. Label and code text come from LambdaTerm helpers that receive this term,
    /// and CanEdit follows the Source's Editable flag.
    /// </summary>
    public class CompiledAbstractionTerm : CompiledLambdaTerm, IAbstractionTerm, Editable.IApplicableEditable, Editable.IParameterzedEdiable, IEditableCompositeOrigin
    {
        public override string Label => LambdaTerm.GetAbstractionLabel(this);
        public ICountable<AttributeSet> Attributes { get; private set; }
        public bool ApplyToStruct { get; private set; }
        public ICountable<ParameterElement> Parameters { get; private set; }
        public ILambdaTerm Body { get; private set; }
        public bool CanEdit => Source.Editable;

        /// <summary>
        /// Stores the given attribute sets as they are; only the internal constructor derives them
        /// from the parameters.
        /// </summary>
        private CompiledAbstractionTerm(ITermSource source, bool applyToStruct, ICountable<ParameterElement> parameters, ILambdaTerm body, ICountable<AttributeSet> attributes)
            : base(source)
        {
            ApplyToStruct = applyToStruct;
            Parameters = parameters;
            Body = body;
            Attributes = attributes;
        }
        //This constructor generates new attributes so caution should be used when calling this function
        internal CompiledAbstractionTerm(ITermSource source, bool applyToStruct, ICountable<ParameterElement> parameters, ILambdaTerm body)
            : this(source, applyToStruct, parameters, body,
                  ParameterizedElement.MakeNames(parameters))
        {
        }

        protected override string GetCode()
        {
            return LambdaTerm.GetAbstractionCode(this);
        }
        protected override LambdaTermType GetTermKind()
        {
            return LambdaTermType.Abstraction;
        }
        /// <summary>
        /// Yields the body first and then each parameter in order, so a term with two parameters
        /// gives three children: Body, parameter 0, parameter 1.
        /// </summary>
        public override IEnumerable<ICodedElement> GetChildren()
        {
            yield return Body;

            foreach (var item in Parameters)
                yield return item;
        }

        /// <summary>
        /// Builds a new term without the parameter at index; because it goes through the internal
        /// constructor, the attributes are rebuilt from the remaining parameters by MakeNames
        /// rather than copied from this term.
        /// </summary>
        public ICodedElement RemoveAt(int index)
        {
            return new CompiledAbstractionTerm(Source, ApplyToStruct, Parameters.RemovedAt(index).ToCountable(),
                Body);
        }
        /// <summary>
        /// The new parameter list comes from ParameterizedEditable.InsertParameter, which receives
        /// this whole term and the index; the resulting term again gets freshly made attributes.
        /// </summary>
        public ICodedElement Insert(int index)
        {
            var ParametersNew = Editable.ParameterizedEditable.InsertParameter(this, index);
            return new CompiledAbstractionTerm(Source, ApplyToStruct, ParametersNew, Body);
        }
        public ICodedElement Move(int oldIndex, int newIndex)
        {
            // ToList copies the parameters, so moving within the list leaves this term's
            // Parameters untouched; the reordered copy becomes the new term's parameters and its
            // attributes are regenerated for the new order.
            var list = Parameters.ToList();
            list.Move(oldIndex, newIndex);
            return new CompiledAbstractionTerm(Source, ApplyToStruct, Utilities.Countable.AsCountable(list), Body);
        }

        //Parameterized editable
        public Dictionary<IVariableTerm, List<IVariableTerm>> InnerFreeVariables()
        {
            // Looks only at Body, not at the parameters; the two false arguments are fixed for
            // every call to LambdaTerm.FreeVariables from here.
            return LambdaTerm.FreeVariables(Body, false, false);
        }
        /// <summary>
        /// Delegates to ParameterizedEditable.ReplaceParameters with this term, the index and both
        /// old and new parameter, then wraps the result in a new term sharing Source, ApplyToStruct
        /// and Body.
        /// </summary>
        public ICodedElement Replace(int index, ParameterElement oldParameter, ParameterElement newParameter) =>
            new CompiledAbstractionTerm(Source, ApplyToStruct, Editable.ParameterizedEditable.ReplaceParameters(this, index, oldParameter, newParameter), Body);
    }
}
