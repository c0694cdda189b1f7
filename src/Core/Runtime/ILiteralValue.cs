/*
 * Runtime literal values; the generic form re-declares Value with type T over the object form.
 */
using TreeLanguage.Utils;

namespace TreeLanguage.Core.Runtime
{
    public interface ILiteralValue : ILambdaValue
    {
        object Value { get; }
    }

    public interface ILiteralValue<out T> : ILiteralValue
    {
        new T Value { get; }
    }
}
