/*
 * Represents a do block through its first item only. The remaining items are reached from that
 * item, and Items() on it supplies the children. Its label is always ".".
 */
using System.Collections.Generic;
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Core
{
	public class CompiledDoBlockTerm : CompiledLambdaTerm, IDoBlockTerm
	{
		private readonly IDoBlockItem _FirstItem;

		public override string Label => ".";
		public IDoBlockItem FirstItem => _FirstItem;

		internal CompiledDoBlockTerm(ITermSource source, IDoBlockItem firstItem) : base(source)
		{
			_FirstItem = firstItem;
		}

		protected override string GetCode() => this.GetDoBlockCode();

		protected override LambdaTermType GetTermKind() => LambdaTermType.DoBlock;

		public override IEnumerable<ICodedElement> GetChildren() => _FirstItem.Items();
	}
}
