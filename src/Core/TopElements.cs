/*
 * Holds the two kinds of top-level elements side by side, assignments and type definitions,
 * storing the given collections without checks.
 */
using Utilities;

namespace TreeLanguage.Core
{
    public class TopElements
    {
        public readonly ICountable<IAssignmentElement> Assignments;
        public readonly ICountable<ITypeElement> Typedefs;

        public TopElements(ICountable<IAssignmentElement> assignments, ICountable<ITypeElement> typedefs)
        {
            Assignments = assignments;
            Typedefs = typedefs;
        }
    }
}
