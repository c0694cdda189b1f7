/*
 * Builds an abstraction term whose parameters come from the given IManyDoBlockItem, and keeps that
 * item reachable through DoBlockItem.
 */
namespace TreeLanguage.Core
{
	public class ChildAbstractionTerm : CompiledAbstractionTerm
	{ 
		private readonly IManyDoBlockItem _DoBlockItem;

		public IManyDoBlockItem DoBlockItem => _DoBlockItem;

		internal ChildAbstractionTerm(ITermSource source, bool applyToStruct, IManyDoBlockItem doBlockItem, ILambdaTerm body) :
			base(source, applyToStruct, doBlockItem.Parameters, body)
		{
			_DoBlockItem = doBlockItem;
		}
	}
}
