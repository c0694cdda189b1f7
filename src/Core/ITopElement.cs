/*
 * Base of top-level elements, each tagged with a TopElementKind.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface ITopElement : ILanguageElement
    {
        TopElementKind Kind { get; }
    }
}
