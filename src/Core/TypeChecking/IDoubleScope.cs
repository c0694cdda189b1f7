/*
 * Pairs a global scope and a local scope, each with its own value type.
 */
using System.Collections.Immutable;
using TreeLanguage.Core.LambdaEnvironment;

namespace TreeLanguage.Core.TypeChecking
{
    public interface IDoubleScope<TGlobal, TLocal>
    {
        IScope<TGlobal> Globals { get; }
        IScope<TLocal> Locals { get; }
    }
}
