/*
 * Empty marker type for a nullable pair whose second part is a lambda action producing another
 * such pair.
 */
using TreeLanguage.Core.Runtime;

namespace TreeLanguage.Core.Actions
{
    public interface ISequencePair<out T> : INullablePair<T, ILambdaAction<ISequencePair<T>>>
        where T : ILambdaValue
    {
    }
}
