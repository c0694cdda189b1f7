/*
 * Joins ICountable and IListValue for lambda values, adding no members; T is covariant.
 */
using Utilities;

namespace TreeLanguage.Core.Runtime
{
    public interface ILambdaCountable<out T> : ICountable<T>, IListValue<T>
        where T : ILambdaValue
    {
    }
}
