/*
 * Composite is 3, the bitwise union of Variable (1) and Named (2).
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
    public enum TypeKind
    {
        Variable = 1,
        Named = 1 << 1,
        Composite = 3
    }
}
