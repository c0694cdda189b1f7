/*
 * Factory for top-level elements, building each assignment, class, type or implementation from its
 * parts.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
    public interface ITopElementGenerator
    {
        IAssignmentElement CreateAssignment(string variableName, ILambdaTerm term, string givenType);
        IClassElement CreateClass(
            string name,
            string typeVariable,
            IImmutableSet<string> constraints,
            IMaybe<TypeVersion> @default,
            ICountable<INamedPair<string>> members);
        ITypeElement CreateType(string typeName, string equivalenceType, ICountable<IAssignmentElement> assignments);
        /// <summary>
        /// An implementation names its class as a string and takes member assignments, as
        /// CreateType does.
        /// </summary>
        IImplementElement CreateImplement(string className, ConstrainedTypeVersion typeVersion, ICountable<IAssignmentElement> assignments);
    }
}
