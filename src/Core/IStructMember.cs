/*
 * One member of a struct term, pairing a parameter with its value term.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface IStructMember : ITypedElement, ICodedElement
    {
        ParameterElement Parameter { get; }
        ILambdaTerm Value { get; }
    }
}
