/*
 * Resolves variables to value thunks, taking globals from an array and locals from a stack.
 */
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Runtime
{
	public class ValueScope
	{
		private readonly IStackAction<ILambdaValue>[] Globals;
		private readonly ImmutableStack<IStackAction<ILambdaValue>> Locals;

		public ValueScope(IStackAction<ILambdaValue>[] globals, ImmutableStack<IStackAction<ILambdaValue>> locals)
		{
			this.Globals = globals;
			this.Locals = locals;
		}

		public ValueScope(IStackAction<ILambdaValue>[] globals) : this(globals, ImmutableStack<IStackAction<ILambdaValue>>.Create())
		{

		}

		public IStackAction<ILambdaValue> GetValue(RunnableVariable variable)
		{
			if (!variable.IsGlobal)
			{
				// A local's index counts down from the top of the locals stack, so index 0 is the
				// most recently pushed value.
				return this.Locals.Peek(variable.Index);
			}
			else
			{
				// A global's index is a plain position in the array shared by every derived scope.
				return this.Globals[variable.Index];
			}
		}

		/// <summary>
		/// Returns a new scope with the same globals and the values pushed through PushReversed.
		/// </summary>
		public ValueScope InnerScopeReversed(ILinkedList<IStackAction<ILambdaValue>> values)
		{
			return new ValueScope(this.Globals, this.Locals.PushReversed(values));
		}
	}
}
