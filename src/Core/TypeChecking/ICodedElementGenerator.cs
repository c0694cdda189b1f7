/*
 * Bundles the top element factory and the term factory together with a term source.
 */
using System.Collections.Immutable;
using TreeLanguage.Core;

namespace TreeLanguage.Core.TypeChecking
{
    public interface ICodedElementGenerator
    {
        ITermSource Source { get; }
        ITopElementGenerator Top { get; }
        ILambdaTermGenerator Term { get; }
    }
}
