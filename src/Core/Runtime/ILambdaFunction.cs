/*
 * A callable value. Its arguments arrive as unevaluated stack actions, and the call returns an
 * action for the result.
 */
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Runtime
{
    public interface ILambdaFunction : ILambdaValue
    {
        IStackAction<ILambdaValue> ApplyTo(ICountable<IStackAction<ILambdaValue>> arguments);
    }
}
