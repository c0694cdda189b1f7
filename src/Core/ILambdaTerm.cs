/*
 * Base of every expression term: its kind, the source it came from, and a text label.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface ILambdaTerm : ICodedElement, ITypedElement
    {
        LambdaTermType TermKind { get; }
        ITermSource Source { get; }
        string Label { get; }
    }
}
