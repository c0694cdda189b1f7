/*
 * Wraps one term together with the CastMode that tells how it is cast.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface ICastTerm : ILambdaTerm
    {
        CastMode Mode { get; }
        ILambdaTerm Term { get; }
    }
}
