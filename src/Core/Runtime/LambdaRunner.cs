/*
 * Runs lambda evaluations on a stack-based action runner and exposes that runner's stack and
 * controls to observers. LambdaRunner owns one LambdaStackRunner and forwards its events: a
 * controls change becomes a PropertyChanged for "AvailableControls", and a stack change is
 * re-raised with LambdaRunner as sender. EvaluateAsync records the caller as owner, runs the thunk
 * to completion, then returns the value or throws the error. Pause, Stop and Resume pass straight
 * through to the same inner runner.
 */
namespace TreeLanguage.Core.Runtime
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using TreeLanguage.Core;
	using TreeLanguage.Core.LambdaEnvironment;
	using TreeLanguage.Core.TypeChecking;
	using TreeLanguage.Utils;
	using Utilities;

	/// <summary>
	/// Stack runner specialised to lambda values, adding filtered views of its stack.
	/// </summary>
	public class LambdaStackRunner : StackMonadRunner<ILambdaValue>
	{
		public LambdaStackRunner()
		{
		}

		public IEnumerable<TermLambdaSource> SourceStack => GetSourceStack();

		public IEnumerable<IStackAction<ILambdaValue>> LambdaStackList => GetLambdaStackList();

		/// <summary>
		/// Picks out the stack items whose action is a lambda action whose source is a
		/// TermLambdaSource, and yields those sources.
		/// </summary>
		private IEnumerable<TermLambdaSource> GetSourceStack()
		{
			return this.StackList.SelectEager(item =>
					item.Action.WhenAs<IStackAction<ILambdaValue>>()
						.And(lsa => lsa.Source.WhenAs<TermLambdaSource>()))
				.Purge();
		}

		/// <summary>
		/// Same filtering as GetSourceStack, but stops at the lambda action itself, so items of
		/// other action types are dropped.
		/// </summary>
		private IEnumerable<IStackAction<ILambdaValue>> GetLambdaStackList()
		{
			return this.StackList.SelectEager(sa => sa.Action.WhenAs<IStackAction<ILambdaValue>>()).Purge();
		}
	}

	public class LambdaRunner : INotifyPropertyChanged
	{
		/// <summary>
		/// Identifies who started the current evaluation; EvaluateAsync sets it and resets it to
		/// null.
		/// </summary>
		private object _RunnerOwner;

		public event PropertyChangedEventHandler PropertyChanged;

		public event EventHandler StackChanged;

		public CancellationToken CancellationToken => this.ActionRunner.CancellationToken;

		public object RunnerOwner
		{
			get { return this._RunnerOwner; }
			private set { this.SetRunnerOwner(value); }
		}

		public IEnumerable<IStackActionSource> SourceStack => this.ActionRunner.SourceStack;

		public IEnumerable<IStackAction<ILambdaValue>> LambdaStackList => this.ActionRunner.LambdaStackList;

		public ICountable<StackItem> StackList => this.ActionRunner.StackList;

		public TaskControls AvailableControls => this.ActionRunner.AvailableControls;

		/// <summary>
		/// Created once with the runner, so handlers attached in the constructor stay valid for its
		/// whole life.
		/// </summary>
		private readonly LambdaStackRunner ActionRunner = new LambdaStackRunner();

		public LambdaRunner()
		{
			this.ActionRunner.AvailableControlsChanged += this.ActionRunner_AvailableControlsChanged;
			this.ActionRunner.StackChanged += this.ActionRunner_StackChanged;
		}

		private void ActionRunner_AvailableControlsChanged(object sender, EventArgs e)
		{
			this.OnPropertyChanged(new PropertyChangedEventArgs("AvailableControls"));
		}

		private void ActionRunner_StackChanged(object sender, EventArgs e)
		{
			this.OnStackChanged(e);
		}

		/// <summary>
		/// Assigning the value already held does nothing, so the running check only applies to a
		/// real change.
		/// </summary>
		private void SetRunnerOwner(object value)
		{
			if (this._RunnerOwner != value)
			{
				// Owner may only change while the inner runner is stopped; otherwise an exception
				// is thrown and the owner is left as it was.
				if (this.ActionRunner.AvailableControls.AsState() != TaskState.Stopped)
				{
					throw new Exception("Cannot change runner owner while running.");
				}

				this._RunnerOwner = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs("RunnerOwner"));
			}
		}

		protected virtual void OnStackChanged(EventArgs e)
		{
			this.StackChanged?.Invoke(this, e);
		}

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			this.PropertyChanged?.Invoke(this, e);
		}

		private static bool TermIsClosed(ILambdaTerm term, ITypeEnvironment environment)
		{
			return environment.ExtraInfo.TryGetValue(term)
				.Select(extraInfo =>
				{
					var localContext = new HashSet<string>(extraInfo.Context.Locals.Keys);
					Func<string, bool> isNotLocal = name => !localContext.Contains(name);

					var referencedNames = from var in LambdaTerm.FreeVariables(term).Keys
					                      where !var.IsGlobal
					                      select var.Name;

					return referencedNames.All(isNotLocal);
				})
				.ElseThrow(() => new Exception("Term must exist in the environment."));
		}

		/// <summary>
		/// The owner is assigned before the try block, so if the runner is busy the exception
		/// leaves the current owner in place and the finally clause is never reached.
		/// </summary>
		public async Task<ILambdaValue> EvaluateAsync(IStackAction<ILambdaValue> thunk, object owner, IContext context, bool debug, bool logStartEnd)
		{
			this.RunnerOwner = owner;
			try
			{
				thunk = thunk.Do(_ => { });
				// A failed run does not throw here; the error travels inside the result and is
				// thrown below.
				IErrorMonad<ILambdaValue> result = await this.ActionRunner.RunAllAsync(thunk, context, debug);
				if (result.HasValue)
				{
					return result.Value;
				}
				else throw result.Error;
			}
			finally
			{
				// Clears the owner whether the run returned a value or threw.
				this.RunnerOwner = null;
			}
		}

		public void Pause()
		{
			this.ActionRunner.Pause();
		}

		public void Stop()
		{
			this.ActionRunner.Stop();
		}

		public void Resume(bool debug = false)
		{
			this.ActionRunner.Resume(debug);
		}
	}
}
