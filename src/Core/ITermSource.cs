/*
 * Where a term came from: a precedence number and whether it may be edited.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface ITermSource
    {
        int SourcePrecedence { get; }
        bool Editable { get; }
    }
}
