/*
 * A typeof term applied to a single argument term.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface ITypeofTerm : ILambdaTerm
    {
        ILambdaTerm Argument { get; }
    }
}
