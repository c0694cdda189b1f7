/*
 * Constants and helpers for do-blocks: bracket tokens, the names of the unit and bind functions, a
 * factory for a variable term naming the bind function, and the do-block type shape.
 */
using System;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core
{
	public class DoBlockTypeInfo
	{
		public static readonly string OpenBracket = "{";
		public static readonly string CloseBracket = "}";

		public const string UnitFunctionName = "@Core.Unit";
		public const string BindFunctionName = "@Core.Bind";

		public static readonly Func<ILambdaTermGenerator, IVariableTerm> MakeBindFunction =
			generator => TermGenerator.CreateVariable(generator, DoBlockTypeInfo.BindFunctionName);

		public static readonly int ArgumentCount = 1;

		/// <summary>
		/// Builds a two-part composite type: a fresh type variable made with the "Monad" list, then
		/// a fresh variable for the result, with a Monad origin carrying the justification.
		/// </summary>
		public static MetaType TypeConstructor(string justification)
		{
			var monadVariable = new TypeVariable(new[] { "Monad" });
			var returnTypeVariable = new TypeVariable();
			var origin = ExplicitOrigin.Monad(justification);
			ExtraInfoHelper.AddToExtraInfo(null, origin);
			return new CompositeType(Countable.Units(monadVariable, returnTypeVariable), origin);
		}
	}
}
