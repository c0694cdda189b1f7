/*
 * Serves as the base for compiled terms. Each subclass supplies a label, a code text and a term
 * kind, which Code, TermKind and ToString read on every access. Source is fixed at construction.
 */
using TreeLanguage.Core.TypeChecking;
using Utilities;

namespace TreeLanguage.Core
{
	public abstract class CompiledLambdaTerm : CompiledCodedElement, ILambdaTerm
	{
		public abstract string Label { get; }
		protected abstract string GetCode();
		protected abstract LambdaTermType GetTermKind();

		public override CodedElementKind CodedElementKind => CodedElementKind.Term;

		public override string Code => GetCode();

		public LambdaTermType TermKind => GetTermKind();

		public ITermSource Source { get; }

		public override string ToString() => Label;

		internal CompiledLambdaTerm(ITermSource source)
		{
			Source = source;
		}
	}
}
