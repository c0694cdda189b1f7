/*
 * Opens a region in a do block chain and carries the region's data as text.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface IRegionStartDoBlockItem : IDoBlockItem
    {
        string Data { get; }
    }
}
