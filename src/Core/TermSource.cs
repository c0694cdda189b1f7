/*
 * Gets a coded element generator from a term source, or from a lambda term through its Source,
 * making a new generator on each call.
 */
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Core
{
	public static class TermSource
	{
		public static ICodedElementGenerator Generator(this ITermSource termSource)
			=> new CompiledCodedElementGenerator(termSource);
		public static ICodedElementGenerator Generator(this ILambdaTerm term)
			=> term.Source.Generator();
	}
}
