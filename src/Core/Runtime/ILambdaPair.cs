/*
 * Describes a lambda value holding two components, each returned as a stack action that yields
 * that component.
 */
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Runtime
{
    public interface ILambdaPair<out TFirst, out TSecond> : ILambdaValue
        where TFirst : ILambdaValue
        where TSecond : ILambdaValue
    {
        IStackAction<TFirst> First { get; }
        IStackAction<TSecond> Second { get; }
    }
}
