/*
 * A top-level type declaration: its name, an equivalent type given as text, and its member
 * assignments.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface ITypeElement : ICodedTopElement
    {
        string TypeName { get; }
        string EquivalenceType { get; }
        ICountable<IAssignmentElement> Assignments { get; }
    }
}
