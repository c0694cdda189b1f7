/*
 * An editable composite origin that also exposes its countable parameter list.
 */
using System.Collections.Immutable;
using TreeLanguage.Core;
using TreeLanguage.Core.TypeChecking;
using Utilities;

namespace TreeLanguage.Editable
{
    public interface IParameterzedEdiable : IEditableCompositeOrigin
    {
        ICountable<ParameterElement> Parameters { get; }
    }
}
