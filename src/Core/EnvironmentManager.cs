/*
 * Ties pages of top elements to one shared environment manager. A Page does not change its own set
 * when edited. Instead it sends each add, remove or replace to the manager as an EnvironmentChange
 * tagged with its private handle. The manager records the element in its dictionary, keyed to that
 * handle, inside the current transaction. When the manager commits, it hands each page back its
 * share of the changes through the private handle. Only then does the page update its element set
 * and raise its own SetChanged event.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using TreeLanguage.Core.TypeChecking;
using Utilities;

namespace TreeLanguage.Core
{
	public class EnvironmentManager : EnvironmentManagerBase
	{
		public EnvironmentManager(ITypeEnvironment coreEnvironment) : base(coreEnvironment)
		{
		}

		/// <summary>
		/// Applies one change to the element-to-page dictionary and records it in changesPerPage.
		/// Exceptions are left to the caller, which rolls back the whole transaction.
		/// </summary>
		protected internal override IImmutableDictionary<ITopElement, IPrivatePage> ApplyTransaction(ISetChangeInfo<EnvironmentChange> change, IImmutableDictionary<ITopElement, IPrivatePage> topElements, List<PageChanges> changesPerPage)
		{
			Action<IPrivatePage> addChange = page =>
			{
				// Only the last entry is checked, so changes are grouped by runs of the same page:
				// changes for pages A, A, B, A produce three entries in that order.
				PageChanges lastChange = changesPerPage.Count > 0 ? changesPerPage[changesPerPage.Count - 1] : null;
				if (lastChange == null || !ReferenceEquals(lastChange.Page, page))
				{
					changesPerPage.Add(lastChange = new PageChanges(page));
				}
				// The stored change drops the page and keeps only the element.
				lastChange.Changes.Add(change.Select(c => c.Element));
			};
			return change.Read(
				newItem =>
				{
					addChange(newItem.Page);
					return topElements.AddOrThrow(newItem.Element, newItem.Page);
				},
				oldItem =>
				{
					addChange(oldItem.Page);
					return topElements.RemoveOrThrow(oldItem.Element);
				},
				(oldItem, newItem) =>
				{
					// A replacement is filed under the old item's page.
					addChange(oldItem.Page);
					// The new item's page is not stored here.
					return topElements.ReplaceOrThrow(oldItem.Element, newItem.Element);
				});
		}

		#region Classes
		/// <summary>
		/// A typed view of the elements that belong to one page; transactions and their completion
		/// event are those of the manager.
		/// </summary>
		public class Page<T> : IEditableSet<T>, ITransactionManager, IPageIn<T> where T : class, ITopElement
		{
			private readonly PrivatePage _PrivatePage;
			public readonly EnvironmentManager EnvManager;
			/// <summary>
			/// Replaced only when the manager delivers committed changes, never directly by Add,
			/// Remove or Replace.
			/// </summary>
			private IImmutableSet<T> _TopElements;

			public event SetChangedEventHandler SetChanged;
			public ICodedElementGenerator Generator { get; }

			public IImmutableSet<T> TopElements => _TopElements;

			public int Count => _TopElements.Count;

			public bool InTransaction => EnvManager.InTransaction;

			public event TransactionCompleteEventHandler TransactionComplete
			{
				add => EnvManager.TransactionComplete += value;
				remove => EnvManager.TransactionComplete -= value;
			}

			public Page(ITermSource termSource, EnvironmentManager envManager)
			{
				// The private handle is created from this page alone, before the manager is
				// assigned.
				Generator = new TypeChecking.CompiledCodedElementGenerator(termSource);
				_PrivatePage = new PrivatePage(this);
				EnvManager = envManager;
				_TopElements = ImmutableHashSet.Create<T>();
			}

			#region Methods

			private IImmutableSet<T> ApplyChange(ISetChangeInfo<T> change)
			{
				return change.Read(
					newItem => _TopElements.AddOrThrow(newItem),
					oldItem => _TopElements.RemoveOrThrow(oldItem),
					(oldItem, newItem) => _TopElements.ReplaceOrThrow(oldItem, newItem));
			}

			private void ApplyChanges(IImmutableCollection<ISetChangeInfo<T>> changes)
			{
				// The set from before the changes is kept so the single event can report old
				// contents together with every change.
				IImmutableSet<T> oldValue = _TopElements;
				foreach (var change in changes)
				{
					_TopElements = ApplyChange(change);
				}
				OnSetChanged(new SetChangedEventArgs<T>(oldValue.AsCollection(), changes));
			}

			private void OnSetChanged(SetChangedEventArgs<T> e)
			{
				SetChanged?.Invoke(this, e);
			}

			public bool Contains(object item)
			{
				// Items of another type are never contained, whatever the underlying set holds.
				return item is T t && _TopElements.Contains(t);
			}

			public IImmutableCollection<T> ToImmutable()
			{
				return _TopElements.AsCollection();
			}

			public IEnumerator<T> GetEnumerator()
			{
				return _TopElements.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			public ITransaction CreateTransaction(TransactionHandlers handlers = null)
			{
				return EnvManager.CreateTransaction(handlers);
			}

			public void Add(T element)
			{
				// The element only appears in TopElements after the manager has applied the change
				// and passed it back.
				EnvManager.AddChange(Utilities.SetChangeInfo.Add(new EnvironmentChange(_PrivatePage, element)));
			}

			public void AddElements(IEnumerable<T> elements)
			{
				EnvManager.AddChanges(elements.Select(element => Utilities.SetChangeInfo.Add(new EnvironmentChange(_PrivatePage, element))));
			}

			public void Remove(T element)
			{
				EnvManager.AddChange(Utilities.SetChangeInfo.Remove(new EnvironmentChange(_PrivatePage, element)));
			}

			public void RemoveElements(IEnumerable<T> elements)
			{
				EnvManager.AddChanges(elements.Select(element => Utilities.SetChangeInfo.Remove(new EnvironmentChange(_PrivatePage, element))));
			}

			public void Replace(T oldElement, T newElement)
			{
				// Both sides carry this page's handle, so a replacement cannot move an element
				// between pages.
				EnvManager.AddChange(Utilities.SetChangeInfo.Replace(new EnvironmentChange(_PrivatePage, oldElement), new EnvironmentChange(_PrivatePage, newElement)));
			}
			#endregion Methods

			/// <summary>
			/// Provides the <see cref="EnvironmentManagerBase"/> with access to the changes made in this page.
			/// </summary>
			private sealed class PrivatePage : IPrivatePage
			{
				private readonly Page<T> Page;

				public PrivatePage(Page<T> page)
				{
					Page = page;
				}

				public void ApplyChanges(IImmutableCollection<ISetChangeInfo<ITopElement>> changes)
				{
					// Changes coming back from the manager are cast to T; they are the elements
					// this page sent, so the cast matches.
					Page.ApplyChanges(changes.Select(change => change.Select(element => (T)element)));
				}
			}
		}
		#endregion Classes
	}
}
