/*
 * Carries the value an action produced; because T is covariant, a result of a narrower value type
 * can stand where a wider one is expected.
 */
using System.Collections.Immutable;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Actions
{
    public interface IActionResult<out T> where T : ILambdaValue
    {
        T Value { get; }
    }
}
