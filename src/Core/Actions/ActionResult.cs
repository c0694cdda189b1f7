/*
 * Provides two small runtime helpers: a stack action source labelled by fixed text, and an
 * immutable wrapper for the value an action produced, which stringifies itself from its ToString
 * output.
 */
using System;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Utils;

namespace TreeLanguage.Core.Actions
{
    public class InternalStackActionSource : IStackActionSource
    {
        public String Text;
        
        /// <summary>
        /// Precedence is fixed at zero, the same as ActionSource.
        /// </summary>
        public int Precedence => 0;

        public InternalStackActionSource(String text)
        {
            Text = text;
        }

        public override String ToString() => "Internal: " + this.Text;
    }

    public class ActionResult<T> : IActionResult<T> where T : ILambdaValue
    {
        private readonly T _Value;

        public T Value => _Value;

        public ActionResult(T value) => _Value = value;

        public IStackAction<ILiteralValue<String>> Stringify(StringifyOptions options)
        {
            return LambdaStackMonad.Complete(this.ToString(), null);
        }

        public override String ToString() => $"{{ Value: {Value} }}";
    }
}
