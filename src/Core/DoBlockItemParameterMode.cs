using System;
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    /// <summary>
    /// Indica parametros que son requeridos por <see cref="IManyDoBlockItem"/> antes de su <see cref="IDoBlockItem.Next"/> 
    /// </summary>
    public enum DoBlockItemParameterMode
    {
        /// <summary>
        /// Un <see cref="IDoBlockItem"/> que no acepta parametros <see cref="ITermDoBlockItem"/>
        /// </summary>
        None,
        /// <summary>
        /// Un <see cref="IDoBlockItem"/> que acepta un parametro <see cref="IManyDoBlockItem"/>,
        /// usualmente usado con invocaciones
        /// </summary>
        Single,
        /// <summary>
        /// Un <see cref="IDoBlockItem"/> que acepta muchos parametros <see cref="IManyDoBlockItem"/>,
        /// usualmente usado con declaraciones de funciones
        /// </summary>
        Many,
        /// <summary>
        /// RegionStart and RegionEnd sit at 16 and 17, apart from None, Single and Many (0, 1, 2).
        /// This leaves room for more parameter modes before the region markers.
        /// </summary>
        RegionStart = 16,
        RegionEnd = 17
    }
}
