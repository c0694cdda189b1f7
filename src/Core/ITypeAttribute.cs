/*
 * A type attribute holding a value and its code; the generic form narrows Value to T.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface ITypeAttribute
    {
        object Value { get; }
        string Code { get; }
    }

    public interface ITypeAttribute<out T> : ITypeAttribute
    {
        new T Value { get; }
    }
}
