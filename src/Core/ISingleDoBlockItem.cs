/*
 * A do block item with a term and exactly one parameter.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface ISingleDoBlockItem : ITermDoBlockItem
    {
        ParameterElement Parameter { get; }
    }
}
