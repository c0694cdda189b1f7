/*
 * Builds top-level program elements (assignments, classes, types and implementations) as compiled
 * element objects and passes the arguments through unchanged. The generator holds no state, so the
 * one shared Instance can serve every caller.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
	public class CompiledTopElementGenerator : ITopElementGenerator
	{
		public static readonly CompiledTopElementGenerator Instance = new CompiledTopElementGenerator();
		
		/// <summary>
		/// Always passes false as the constructor's second argument, and places givenType ahead of
		/// term.
		/// </summary>
		public IAssignmentElement CreateAssignment(string variableName, ILambdaTerm term, string givenType)
		{
			return new CompiledAssignmentElement(variableName, false, givenType, term);
		}

		public IClassElement CreateClass(string name, string typeVariable, IImmutableSet<string> constraints,
			IMaybe<TypeVersion> @default, ICountable<INamedPair<string>> members)
		{
			return new CompiledClassElement(name, typeVariable, constraints, @default, members);
		}

		public ITypeElement CreateType(string typeName, string equivalenceType, ICountable<IAssignmentElement> assignments)
		{
			return new CompiledTypeElement(typeName, equivalenceType, assignments);
		}

		public IImplementElement CreateImplement(string className, ConstrainedTypeVersion typeVersion, ICountable<IAssignmentElement> assignments)
		{
			return new CompiledImplementElement(className, typeVersion, assignments);
		}
	}
}
