/*
 * Base of runtime values; any value can produce a string action under the given StringifyOptions.
 */
using System;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;

namespace TreeLanguage.Core.Runtime
{
    public interface ILambdaValue
    {
        IStackAction<ILiteralValue<String>> Stringify(StringifyOptions options);
    }
}
