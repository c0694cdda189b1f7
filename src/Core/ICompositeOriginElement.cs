/*
 * Elements that carry a countable sequence of attribute sets.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface ICompositeOriginElement
    {
        ICountable<AttributeSet> Attributes { get; }
    }
}
