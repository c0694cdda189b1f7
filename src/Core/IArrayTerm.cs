/*
 * An array literal term whose elements are themselves terms.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface IArrayTerm : ILambdaTerm
    {
        ICountable<ILambdaTerm> Items { get; }
    }
}
