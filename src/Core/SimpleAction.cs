/*
 * Wraps a stack action as a lambda value, taken either directly or from a deferred factory through
 * StackMonad.Replace; its string form is always "Action", whatever the options.
 */
using System;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Utils;

namespace TreeLanguage.Core
{
    public class SimpleAction : ILambdaValue
    {
        public readonly IStackAction<ILambdaValue> Thunk;

        public SimpleAction(IStackAction<ILambdaValue> thunk)
        {
            Thunk = thunk;
        }

        public SimpleAction(Func<IStackAction<ILambdaValue>> replacement)
            : this(StackMonad.Replace(replacement))
        { }

        public IStackAction<ILiteralValue<string>> Stringify(StringifyOptions options)
        {
            return LambdaStackMonad.Complete("Action");
        }
    }
}
