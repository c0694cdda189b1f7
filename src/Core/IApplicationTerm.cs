/*
 * A call term that applies Function to a positional, countable list of argument terms.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface IApplicationTerm : ILambdaTerm, ICompositeOriginElement
    {
        ILambdaTerm Function { get; }
        ICountable<ILambdaTerm> Arguments { get; }
    }
}
