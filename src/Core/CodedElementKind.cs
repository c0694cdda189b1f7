/*
 * Tells what kind of place a coded element fills in the element tree.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public enum CodedElementKind
    {
        TopElement,
        Term,
        DoBlockItem,
        Parameter,
        StructItem
    }
}
