/*
 * Wraps one argument term as a typeof expression, whose only child is that argument. Unlike the
 * other members, InferredType has a public setter and is not set by the constructor.
 */
using System.Collections.Generic;
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Core
{
	public class CompiledTypeofTerm : CompiledLambdaTerm, ITypeofTerm
	{
		public ILambdaTerm Argument { get; private set; }
		public MetaType InferredType { get; set; }

		public override string Label => "typeof";

		internal CompiledTypeofTerm(ITermSource source, ILambdaTerm term) : base(source)
		{
			Argument = term;
		}

		protected override string GetCode() => this.GetTypeofCode();

		protected override LambdaTermType GetTermKind() => LambdaTermType.Typeof;

		public override IEnumerable<ICodedElement> GetChildren()
		{
			yield return Argument;
		}
	}
}
