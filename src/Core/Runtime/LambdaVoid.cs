/*
 * The single void value of the runtime, rendered as the text "void".
 */
using TreeLanguage.Utils;

namespace TreeLanguage.Core.Runtime
{
	public class LambdaVoid : ILambdaValue
	{
		/// <summary>
		/// Shared instance; the private constructor keeps it the only one.
		/// </summary>
		public static readonly LambdaVoid Value = new LambdaVoid();

		private LambdaVoid() { }

		public IStackAction<ILiteralValue<string>> Stringify(StringifyOptions options)
		{
			// Completes at once, with no further stack steps and no use of the options.
			return StackMonad.Complete(new StringValue("void"));
		}
	}
}
