/*
 * A named top element that is not coded: a closed type paired with a thunk that produces its
 * value.
 */
using System;
using System.Collections.Immutable;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core
{
    public interface IBuiltInElement : INamedTopElement
    {
        ClosedType Type { get; }
        IStackAction<ILambdaValue> Thunk { get; }
    }
}
