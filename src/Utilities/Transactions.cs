using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Utilities
{
	/// <summary>
	/// Raised once when an outermost transaction ends; committed tells whether its changes were
	/// applied.
	/// </summary>
	public delegate void TransactionCompleteEventHandler(object sender, bool committed);

	/// <summary>
	/// Callbacks for one transaction. A nested transaction shares the fate of the outermost one,
	/// so its callbacks run when that one ends.
	/// </summary>
	public class TransactionHandlers
	{
		public Action Committed { get; set; }
		public Action RolledBack { get; set; }
	}

	/// <summary>
	/// Disposing a transaction that was not committed rolls it back.
	/// </summary>
	public interface ITransaction : IDisposable
	{
		void Commit();
	}

	public interface ITransactionManager
	{
		bool InTransaction { get; }
		event TransactionCompleteEventHandler TransactionComplete;
		ITransaction CreateTransaction(TransactionHandlers handlers = null);
	}

	/// <summary>
	/// Changes added inside a transaction are queued and handed to ApplyChangeList as one list when
	/// the outermost transaction commits; outside a transaction they are applied at once. A nested
	/// transaction joins the outer one: if it ends without a commit, the outer one can only roll
	/// back. On a rollback the queued changes are dropped.
	/// </summary>
	public abstract class TransactionManager<T> : ITransactionManager
	{
		private readonly List<T> _Pending = new List<T>();
		private readonly List<TransactionHandlers> _Handlers = new List<TransactionHandlers>();
		private int _Depth;
		private bool _Doomed;

		public bool InTransaction => _Depth > 0;

		public event TransactionCompleteEventHandler TransactionComplete;

		/// <summary>
		/// Applies the whole list or, by throwing, none of it.
		/// </summary>
		protected abstract void ApplyChangeList(IImmutableList<T> changeList);

		public void AddChange(T change)
		{
			AddChanges(new[] { change });
		}

		public void AddChanges(IEnumerable<T> changes)
		{
			// The sequence is read before anything is queued, so a failing sequence queues nothing.
			var list = changes.ToList();
			if (list.Count == 0)
			{
				return;
			}
			if (InTransaction)
			{
				_Pending.AddRange(list);
				return;
			}
			using (var transaction = CreateTransaction())
			{
				_Pending.AddRange(list);
				transaction.Commit();
			}
		}

		public ITransaction CreateTransaction(TransactionHandlers handlers = null)
		{
			if (handlers != null)
			{
				_Handlers.Add(handlers);
			}
			_Depth++;
			return new Transaction(this);
		}

		private void End(bool commit)
		{
			if (_Depth > 1)
			{
				_Depth--;
				_Doomed |= !commit;
				return;
			}
			bool committed = false;
			try
			{
				if (commit)
				{
					if (_Doomed)
					{
						throw new InvalidOperationException("A nested transaction ended without being committed, so the transaction was rolled back.");
					}
					// Changes queued while a list is being applied (by observers) are applied in a
					// further round, before the transaction ends.
					while (_Pending.Count > 0)
					{
						var changeList = _Pending.ToImmutableList();
						_Pending.Clear();
						ApplyChangeList(changeList);
					}
					committed = true;
				}
			}
			finally
			{
				var handlers = _Handlers.ToList();
				_Pending.Clear();
				_Handlers.Clear();
				_Doomed = false;
				_Depth = 0;
				foreach (var h in handlers)
				{
					(committed ? h.Committed : h.RolledBack)?.Invoke();
				}
				TransactionComplete?.Invoke(this, committed);
			}
		}

		private sealed class Transaction : ITransaction
		{
			private readonly TransactionManager<T> _Manager;
			private bool _Ended;

			public Transaction(TransactionManager<T> manager)
			{
				_Manager = manager;
			}

			public void Commit()
			{
				if (_Ended)
				{
					throw new InvalidOperationException("The transaction has already ended.");
				}
				_Ended = true;
				_Manager.End(true);
			}

			public void Dispose()
			{
				if (!_Ended)
				{
					_Ended = true;
					_Manager.End(false);
				}
			}
		}
	}

	public static class TransactionManager
	{
		/// <summary>
		/// Runs body in one transaction and commits it; if body throws, the transaction is rolled
		/// back and the exception propagates.
		/// </summary>
		public static void PerformTransaction(this ITransactionManager manager, Action body)
		{
			using (var transaction = manager.CreateTransaction())
			{
				body();
				transaction.Commit();
			}
		}
	}
}
