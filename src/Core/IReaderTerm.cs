/*
 * A reader term, which wraps a single abstraction term.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface IReaderTerm : ILambdaTerm
    {
        IAbstractionTerm Term { get; }
    }
}
