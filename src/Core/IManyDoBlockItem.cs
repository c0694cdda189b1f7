using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    /// <summary>
    /// Parameters are bound before Term runs, which is why the Many mode applies to this item.
    /// </summary>
    public interface IManyDoBlockItem : ITermDoBlockItem, ICompositeOriginElement
    {
        /// <summary>
        /// Parametros necesarios para ejecutar <see cref="ITermDoBlockItem.Term"/>
        /// </summary>
        ICountable<ParameterElement> Parameters { get; }
    }
}
