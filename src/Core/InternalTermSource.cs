/*
 * Provides a single non-editable term source with precedence 0, together with a generator bound to
 * it.
 */
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Core
{
	public class InternalTermSource : ITermSource
	{
		public static readonly InternalTermSource Instance = new InternalTermSource();

		public static readonly ICodedElementGenerator Generator = new CompiledCodedElementGenerator(Instance);

		private InternalTermSource()
		{
		}

		public int SourcePrecedence => 0;

		public bool Editable => false;
	}
}
