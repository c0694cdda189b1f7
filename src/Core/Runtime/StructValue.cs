/*
 * Struct runtime value that holds its fields as unevaluated stack actions. It can be rendered as
 * text or read by a function.
 */
using System;
using System.Linq;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;
using Utilities;
using static TreeLanguage.Core.Runtime.LambdaFunctionHelpers;
using static TreeLanguage.Utils.StackMonad;

namespace TreeLanguage.Core.Runtime
{
	public class StructValue : ILambdaValue
	{
		public readonly ICountable<IStackAction<ILambdaValue>> Values;

		public StructValue(ICountable<IStackAction<ILambdaValue>> values)
		{
			this.Values = values;
		}

		public IStackAction<ILiteralValue<string>> Stringify(StringifyOptions options)
		{
			// Stringifies every field, sequences the results, then wraps them: two fields
			// rendering as 1 and 2 give "#{ ?: 1 ?: 2}".
			return StackMonad.Continue(
				this.Values.SelectEager(
					value => LambdaValue.Stringify(value, options))
				.AsLinkedList().Sequence(),
				values => LambdaStackMonad.Complete(string.Format("#{{ {0}}}", string.Join(" ", values.Select(val => $"?: {val}")))));
		}

		public T Read<T>(Func<ICountable<IStackAction<ILambdaValue>>, T> reader)
		{
			return reader(this.Values);
		}

		/// <summary>
		/// The function receives the whole field collection at once through ApplyTo.
		/// </summary>
		public IStackAction<ILambdaValue> Read(ILambdaFunction function)
		{
			return this.Read(function.ApplyTo);
		}

		public IStackAction<ILambdaValue> Read(IStackAction<ILambdaValue> functionThunk)
		{
			// Evaluates the thunk first; a result that is not an ILambdaFunction fails the cast
			// with InvalidCastException.
			return StackMonad.Continue(functionThunk, func => this.Read((ILambdaFunction)func));
		}
	}
}
