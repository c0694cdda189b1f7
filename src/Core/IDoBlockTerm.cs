/*
 * A do block term; its items form a chain that starts at FirstItem and continues through each
 * item's Next.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface IDoBlockTerm : ILambdaTerm
    {
        IDoBlockItem FirstItem { get; }
    }
}
