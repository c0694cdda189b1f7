/*
 * Wraps the StackItem an action came from so that it can serve as a stack action source with fixed
 * zero precedence.
 */
using System;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Actions
{
    public class ActionSource : IStackActionSource
    {
        public readonly StackItem Origin;

        public int Precedence => 0;

        public ActionSource(StackItem origin) => this.Origin = origin;

        /// <summary>
        /// Renders as [AS:...] with the origin's Source text, falling back to NO_SOURCE when the
        /// origin has no source.
        /// </summary>
        public override String ToString() =>
            "[AS:" +
                Union.Else(
                    Maybe.Select(
                        Maybe.WhenNotNull(Origin.Source),
                        (source) => source.ToString()),
                "NO_SOURCE") + "]";
    }
}
