using System;
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    /// <summary>
    /// Indica si agregar el prefijo o sufijo.
    /// La mayoria de las funciones seran recibidas para JSON
    /// por lo que los valores predeterminados son con <see cref="JSON"/>
    /// (por ejemplo de la forma <c>__get_tree</c>).
    /// 
    /// Si por <see cref="Lambda"/> debe usarse el prefijo y sufijo 
    /// con guiones bajos sobrantes o suficientes para llegar a 2, 
    /// como en <c>__get_at___</c>.
    /// 
    /// De igual manera ocurre para con <see cref="Database"/>
    /// y <c>__get_all_</c>.
    /// 
    /// Como las funciones siempre deben tener al menos 2 guiones
    /// al inicio y al final para evitar colisiones entre ellas estos
    /// valores se reducen, como en el caso con Lambda donde 
    /// <c>__get_at___</c> se hace <c>get_at_</c>
    /// </summary>
    [Flags]
    public enum NameFixing
    {
        /// <summary>
        /// The values nest: Database is 3 (JSON included) and Lambda is 7 (Database and JSON
        /// included). A HasFlag(JSON) test is therefore true for all three.
        /// </summary>
        JSON = (1 << 0),
        Database = (1 << 1) | JSON,
        Lambda = (1 << 2) | Database,

        /// <summary>
        /// CanBeEmpty (8) and IsGlobal (16) are independent bits that can be combined with any of
        /// the three prefix modes.
        /// </summary>
        CanBeEmpty = 1 << 3,
        IsGlobal = 1 << 4,
    }
}
