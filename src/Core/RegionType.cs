/*
 * Kinds of region: a comment or a wizard.
 */
using System.Collections.Immutable;

namespace TreeLanguage.Core
{
    public enum RegionType
    {
        Comment,
        Wizard
    }
}
