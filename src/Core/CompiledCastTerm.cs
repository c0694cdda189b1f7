/*
 * Wraps a single term in a cast with a CastMode. The wrapped term is its only child, its code text
 * comes from GetCastCode, and its label is always "cast".
 */
using System.Collections.Generic;

namespace TreeLanguage.Core
{
	public class CompiledCastTerm : CompiledLambdaTerm, ICastTerm
	{
		public CastMode Mode { get; private set; }
		public ILambdaTerm Term { get; private set; }

		public override string Label => "cast";

		internal CompiledCastTerm(ITermSource source, CastMode mode, ILambdaTerm term) : base(source)
		{
			Mode = mode;
			Term = term;
		}

		protected override string GetCode() => this.GetCastCode();

		protected override LambdaTermType GetTermKind() => LambdaTermType.Cast;

		public override IEnumerable<ICodedElement> GetChildren()
		{
			yield return Term;
		}
	}
}
