/*
 * Bundles a parsed assignment with its optionally compiled declared type and, for assignments
 * written inside a !type block, the equivalence type text that EnvironmentBuilder turns into cast
 * checks.
 */
using System.Collections.Immutable;
using Utilities;
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Core.LambdaEnvironment
{
	public class AssignmentInfo
	{
		public readonly IAssignmentElement Assignment;
		public readonly IMaybe<string> EquivalenceType;
		public readonly IMaybe<ClosedType> GivenType;

		public AssignmentInfo(IAssignmentElement assignment, IMaybe<ClosedType> givenType, IMaybe<string> equivalenceType)
		{
			Assignment = assignment;
			GivenType = givenType;
			EquivalenceType = equivalenceType;
		}
	}
}
