/*
 * Lets several child elements be type-checked against one shared set of substitutions that the
 * parent holds. Child overrides Substitutions to read and write the parent's value. Every update a
 * child makes therefore lands on the parent, including updates made inside
 * DefineAndResolveConstraints. DefineInParent first types the child's own term, then unifies the
 * child's ContainedType with the type the parent expects.
 */
using System.Linq;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
	public class ParentGlobalType : PseudoGlobalType
	{
		/// <summary>
		/// The type substitutions relative to the parent type.
		/// </summary>
		public override Substitutions Substitutions { get; protected set; }

		public ParentGlobalType() : base(null, AttributeSet.Empty)
		{
			Substitutions = TypeChecking.Substitutions.Empty;
		}

		public void IntersectTypes(MetaType typeIn, MetaType typeOut, ITypeEnvironment typeEnvironment, LambdaEnvironment.ExtraInfoBuilder extraInfo)
		{
			// ResultOrThrow makes a failed intersection throw, and Substitutions keeps its
			// previous value.
			Substitutions = MetaType.IntersectAndResolveConstraints(
				Substitutions, typeEnvironment, typeIn, typeOut, extraInfo).ResultOrThrow();
		}

		public class Child : PseudoGlobalType
		{
			public readonly ParentGlobalType Parent;

			/// <summary>
			/// The type substitutions, taken from the parent type.
			/// </summary>
			public override Substitutions Substitutions
			{
				get { return Parent.Substitutions; }
				protected set { Parent.Substitutions = value; }
			}

			public Child(ParentGlobalType parent) : base(null, AttributeSet.Empty)
			{
				this.Parent = parent;
			}

			public void DefineInParent(MetaType typeInParent, ILambdaTerm term, IMaybe<ClosedType> givenType,
				ITypeEnvironment typeEnvironment, IDoubleScope<IGlobalType, MetaType> context,
				LambdaEnvironment.ExtraInfoBuilder extraInfo, IMaybe<CastInfo> castInfo)
			{
				DefineAndResolveConstraints(term, givenType, context, extraInfo, castInfo, typeEnvironment);

				// This runs only after the child's own constraints are resolved, so ContainedType
				// is already set when it is unified with typeInParent.
				Substitutions = MetaType.IntersectAndResolveConstraints(Substitutions, typeEnvironment,
					ContainedType, typeInParent, extraInfo).ResultOrThrow();
			}
		}
	}
}
