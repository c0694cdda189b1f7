/*
 * A runtime value whose work is deferred: GetActionThunk hands back a stack action that yields an
 * IActionResult of T when run.
 */
using System.Collections.Immutable;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Actions
{
    public interface ILambdaAction<out T> : ILambdaValue
        where T : ILambdaValue
    {
        IStackAction<IActionResult<T>> GetActionThunk();
    }
}
