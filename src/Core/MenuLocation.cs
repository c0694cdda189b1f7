using System;

namespace TreeLanguage.Core
{
    /// <summary>
    /// Indica como debe desplegarse un <see cref="T:TreeLanguage.Core.CommandBinding" />.
    /// </summary>
    [Flags]
    public enum MenuLocation
    {
        /// <summary>
        /// These are flags, so Term | Action (3) puts a binding in both menus.
        /// </summary>
        None = 0,

        /// <summary>
        /// Lo agrega a Edit -> Insert Term
        /// </summary>
        Term = 1,

        /// <summary>
        /// Lo agrega a Page -> Actions
        /// </summary>
        Action = 2
    }
}
