/*
 * Literal terms. The generic form re-declares Value with type T, hiding the object-typed Value.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface ILiteralTerm : ILambdaTerm
    {
        object Value { get; }
    }

    public interface ILiteralTerm<out T> : ILiteralTerm
    {
        new T Value { get; }
    }
}
