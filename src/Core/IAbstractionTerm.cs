/*
 * A function term made of parameters and a body, with an ApplyToStruct flag. It also carries
 * attribute sets as a composite origin.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface IAbstractionTerm : ILambdaTerm, ICompositeOriginElement
    {
        ICountable<ParameterElement> Parameters { get; }
        bool ApplyToStruct { get; }
        ILambdaTerm Body { get; }
    }
}
