/*
 * Keeps the set of top elements, each mapped to the page that owns it, and derives a type
 * environment from them. Changes queue up in a transaction as set changes of EnvironmentChange.
 * ApplyChangeList commits them in two phases. First the dictionary and environment are updated and
 * restored on failure. Then the manager's SetChanged event is raised and each page is handed its
 * own changes. The subclass decides how a single change alters the dictionary and which page it is
 * reported for.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using TreeLanguage.Core.LambdaEnvironment;
using Utilities;

namespace TreeLanguage.Core
{
    /// <summary>
    /// Pairs an element with the private handle of the page it came from, so the manager knows whom
    /// to notify.
    /// </summary>
    public struct EnvironmentChange
    {
        internal readonly IPrivatePage Page;
        internal readonly ITopElement Element;

        public EnvironmentChange(IPrivatePage page, ITopElement element)
        {
            Page = page;
            Element = element;
        }
    }

    public abstract class EnvironmentManagerBase : UnsafeEnvironmentManagerBase
    {
        /// <summary>
        /// Constraint errors are never ignored here; the passed environment is used as is, without
        /// rebuilding.
        /// </summary>
        protected internal EnvironmentManagerBase(ITypeEnvironment coreEnvironment, IImmutableDictionary<ITopElement, IPrivatePage> topElements, ITypeEnvironment environment) : base(coreEnvironment, topElements, environment, false) { }

        internal EnvironmentManagerBase(ITypeEnvironment coreEnvironment) : base(coreEnvironment) { }

        public SafeClonedEnvironmentManager<ITopElement> Clone(ITermSource termSource)
        {
            // Shares the current dictionary and environment with the clone instead of rebuilding
            // them.
            return new SafeClonedEnvironmentManager<ITopElement>(termSource, CoreEnvironment, this.TopElementDictionary, Environment);
        }
    }

    public class PageChanges
    {
        public readonly IPrivatePage Page;
        /// <summary>
        /// The changes of one consecutive run for this page, in the order they were applied.
        /// </summary>
        public readonly List<ISetChangeInfo<ITopElement>> Changes = new List<ISetChangeInfo<ITopElement>>();

        public PageChanges(IPrivatePage page)
        {
            Page = page;
        }
    }

    public abstract class UnsafeEnvironmentManagerBase : TransactionManager<ISetChangeInfo<EnvironmentChange>>, IObservableSet<ITopElement>
    {
        /// <summary>
        /// Passed to the environment builder; it is fixed per instance.
        /// </summary>
        private readonly bool _IgnoreConstraintErrors;
        private readonly ITypeEnvironment _CoreEnvironment;
        private ITypeEnvironment _Environment;

        protected internal abstract IImmutableDictionary<ITopElement, IPrivatePage> ApplyTransaction(ISetChangeInfo<EnvironmentChange> change, IImmutableDictionary<ITopElement, IPrivatePage> topElements, List<PageChanges> changesPerPage);

        protected IImmutableDictionary<ITopElement, IPrivatePage> TopElementDictionary { get { return _TopElements; } }

        public event SetChangedEventHandler SetChanged;

        public ITypeEnvironment CoreEnvironment { get { return _CoreEnvironment; } }
        public IEnumerable<ITopElement> TopElements { get { return _TopElements.Keys; } }
        public ITypeEnvironment Environment { get { return _Environment; } }
        public int Count { get { return _TopElements.Count; } }

        private IImmutableDictionary<ITopElement, IPrivatePage> _TopElements = ImmutableDictionary.Create<ITopElement, IPrivatePage>();

        protected internal UnsafeEnvironmentManagerBase(ITypeEnvironment coreEnvironment, IImmutableDictionary<ITopElement, IPrivatePage> topElements, ITypeEnvironment environment, bool ignoreConstraintErrors)
        {
            _CoreEnvironment = coreEnvironment;
            _TopElements = topElements;
            _Environment = environment;
            _IgnoreConstraintErrors = ignoreConstraintErrors;
        }

        /// <summary>
        /// Starts empty with no environment; UpdateEnvironment then sets it to the core
        /// environment, since there are no elements yet.
        /// </summary>
        internal UnsafeEnvironmentManagerBase(ITypeEnvironment coreEnvironment) : this(coreEnvironment, ImmutableDictionary.Create<ITopElement, IPrivatePage>(), null, false)
        {
            UpdateEnvironment();
        }

        private static ITypeEnvironment ProduceEnvironment(ITypeEnvironment coreEnvironment, IImmutableDictionary<ITopElement, IPrivatePage> topElements, bool ignoreConstraintErrors)
        {
            // With no elements, the core environment itself is used and no builder is created.
            if (topElements.Count == 0) { return coreEnvironment; }
            var builder = EnvironmentBuilder.CreateUnsafe(coreEnvironment, ignoreConstraintErrors);
            // Only the keys matter for building; the owning pages play no part in the environment.
            builder.AddTopElements(topElements.Keys);
            return builder;
        }

        protected void UpdateEnvironment()
        {
            _Environment = ProduceEnvironment(_CoreEnvironment, _TopElements, _IgnoreConstraintErrors);
        }

        protected override void ApplyChangeList(IImmutableList<ISetChangeInfo<EnvironmentChange>> changeList)
        {
            // An empty change list does nothing, not even raising an event.
            if (changeList.Count > 0)
            {
                // A snapshot for rollback, taken before any change is applied.
                var origTopElements = _TopElements;
                var changesPerPage = new List<PageChanges>();

                try
                {
                    foreach (var change in changeList)
                    {
                        _TopElements = ApplyTransaction(change, _TopElements, changesPerPage);
                    }
                    // The new environment is assigned only after it has been built, so a failure
                    // here leaves the previous environment in place.
                    UpdateEnvironment();
                }
                catch (Exception ex)
                {
                    // Undoes every change of the list, not just the failing one, before reporting
                    // the failure as a TransactionException.
                    _TopElements = origTopElements;
                    throw new TransactionException(ex);
                }

                try
                {
                    // Listeners get the keys from before the commit plus every change reduced to
                    // its element; the per-page notifications follow.
                    OnCollectionChanged(new SetChangedEventArgs<ITopElement>(origTopElements.KeyCollection(), changeList.AsCollection().Select(change => change.Select(kvp => kvp.Element))));

                    foreach (var changes in changesPerPage)
                    {
                        changes.Page.ApplyChanges(changes.Changes.ToImmutableCollection());
                    }
                }
                catch (Exception ex)
                {
                    // By this point the new state is committed and is not rolled back, so failures
                    // are reported separately as critical.
                    throw new CriticalTransactionException(ex);
                }
            }
        }

        private void OnCollectionChanged(ISetChangedEventArgs<ITopElement> e)
        {
            SetChanged?.Invoke(this, e);
        }

        public UnsafeClonedEnvironmentManager<ITopElement> CloneUnconstrained(ITermSource termSource)
        {
            // Like Clone, it shares the current dictionary and environment, but builds the
            // unconstrained clone type.
            return new UnsafeClonedEnvironmentManager<ITopElement>(termSource, CoreEnvironment, this.TopElementDictionary, Environment);
        }

        public bool Contains(object item) { return item is ITopElement && _TopElements.ContainsKey((ITopElement)item); }

        public IImmutableCollection<ITopElement> ToImmutable() { return _TopElements.KeyCollection(); }

        public IEnumerator<ITopElement> GetEnumerator() { return _TopElements.Keys.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
