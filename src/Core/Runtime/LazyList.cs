/*
 * Puts a whole list behind one pending action: each member chains onto ListThunk and forwards to
 * the same member of the list it yields.
 */
using TreeLanguage.Utils;

namespace TreeLanguage.Core.Runtime
{
	public class LazyList<T> : LambdaListBase<T> where T : ILambdaValue
	{
		/// <summary>
		/// The action that produces the real list; Head, Tail, IsNil and Value each continue from
		/// it.
		/// </summary>
		private readonly IStackAction<IListValue<T>> ListThunk;

		public LazyList(IStackAction<IListValue<T>> listThunk)
		{
			this.ListThunk = listThunk;
		}

		public override IStackAction<T> Head
		{
			get
			{
				return StackMonad.Continue(this.ListThunk,
					 list => list.First);
			}
		}

		public override IStackAction<IListValue<T>> Tail
		{
			get 
			{
				return StackMonad.Continue(this.ListThunk,
					 list => list.Second);
			}
		}

		public override IStackAction<ILiteralValue<bool>> IsNil
		{
			get
			{
				return StackMonad.Continue(this.ListThunk,
					 list => list.IsNil);
			}
		}

		public override IStackAction<ILambdaPair<T, IListValue<T>>> Value
		{
			get
			{
				return StackMonad.Continue(this.ListThunk,
					 list => list.Value);
			}
		}
	}
}
