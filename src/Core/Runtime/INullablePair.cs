/*
 * A pair that can also be read as a nullable wrapper of that pair; it adds no members.
 */
namespace TreeLanguage.Core.Runtime
{
    public interface INullablePair<out TFirst, out TSecond> : ILambdaNullable<ILambdaPair<TFirst, TSecond>>, ILambdaPair<TFirst, TSecond>
        where TFirst : ILambdaValue
        where TSecond : ILambdaValue
    {
    }
}
