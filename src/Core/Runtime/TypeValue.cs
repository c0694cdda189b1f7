/*
 * Runtime value wrapping a type after its substitutions are applied.
 */
using TreeLanguage.Core.LambdaEnvironment;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Runtime
{
	public class TypeValue : ILambdaValue
	{
		private readonly IValue<MetaType> _Type;

		public MetaType Type => this._Type.Value;

		public IExtraInfo ExtraInfo { get; }

		public TypeValue(MetaType type, Substitutions substitutions, IExtraInfo extraInfo)
		{
			// Independize runs only on the first read of Type, and the result is cached for later
			// reads.
			this._Type = Value.Lazy(() => type.Independize(substitutions));
			this.ExtraInfo = extraInfo;
		}

		public IStackAction<ILiteralValue<string>> Stringify(StringifyOptions options)
		{
			// The type is already independized, so it is printed with empty substitutions.
			return LambdaStackMonad.Complete(this.Type.ToString(Substitutions.Empty, false, false));
		}
	}
}
