using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    /// <summary>
    /// Do-block items form a singly linked chain through Next. An empty Next ends the block.
    /// </summary>
    public interface IDoBlockItem : ICodedElement
    {
        IMaybe<IDoBlockItem> Next { get; }

        /// <summary>
        /// Como deben ser usados los parametros de este <see cref="IDoBlockItem"/>
        /// </summary>
        DoBlockItemParameterMode Mode { get; }
    }
}
