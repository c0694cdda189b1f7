/*
 * Describes a lambda value that may be nil, exposing both its nil test and its payload as stack
 * actions.
 */
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Runtime
{
    public interface ILambdaNullable<out T> : ILambdaValue
    {
        IStackAction<ILiteralValue<bool>> IsNil { get; }
        IStackAction<T> Value { get; }
    }
}
