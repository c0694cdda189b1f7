/*
 * A struct literal term made of a countable list of members.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface IStructTerm : ILambdaTerm, ICompositeOriginElement
    {
        ICountable<IStructMember> Members { get; }
    }
}
