/*
 * Reads a nullable pair by applying a function to the pair's two parts.
 */
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;
using static TreeLanguage.Utils.StackMonad;
using static TreeLanguage.Core.Runtime.LambdaFunctionHelpers;

namespace TreeLanguage.Core.Runtime
{
	public static class NullablePair
	{
		public static IStackAction<ILambdaValue> Read(IStackAction<ILambdaValue> nullablePair,
			IStackAction<ILambdaValue> func, IStackAction<ILambdaValue> b)
		{
			// Evaluates the nullable first and casts it to INullablePair, then hands
			// NullableValue.Read a branch for a present pair together with b. That branch
			// evaluates the pair, then the function thunk, and applies the function through the
			// pair's own Read.
			return StackMonad.Continue(nullablePair, nullable =>
				NullableValue.Read((INullablePair<ILambdaValue, ILambdaValue>)nullable, pairThunk =>
					StackMonad.Continue(pairThunk, pair =>
						StackMonad.Continue(func, funcValue =>
							pair.Read((ILambdaFunction)funcValue))), b));
		}
	}
}
