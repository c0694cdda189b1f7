/*
 * A call term whose arguments are named pairs instead of a positional list.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface INamedApplicationTerm : ILambdaTerm
    {
        ILambdaTerm Function { get; }
        ICountable<INamedPair<ILambdaTerm>> Arguments { get; }
    }
}
