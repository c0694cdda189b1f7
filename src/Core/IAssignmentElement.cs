/*
 * A named top-level binding of a term, with a Cached flag and a type written as a string.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface IAssignmentElement : INamedTopElement, ICodedTopElement
    {
        bool Cached { get; }
        ILambdaTerm Value { get; }
        string GivenType { get; }
    }
}
