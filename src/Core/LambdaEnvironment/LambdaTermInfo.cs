/*
 * Holds what type checking found for one lambda term: its owning global type, its type and its
 * scope. IndependentType applies Independize with the parent's current substitutions on every
 * read.
 */
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Core.LambdaEnvironment
{
	public class LambdaTermInfo
	{
		public readonly IGlobalType Parent;
		public readonly ILambdaTerm Term;
		public readonly MetaType Type;
		public readonly IDoubleScope<IGlobalType, MetaType> Context;
		public MetaType IndependentType => Type.Independize(Parent.Substitutions);

		public LambdaTermInfo(IGlobalType parent, ILambdaTerm term, MetaType type, IDoubleScope<IGlobalType, MetaType> context)
		{
			Parent = parent;
			Term = term;
			Context = context;
			Type = type;
		}
	}
}
