using System;
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Parsing
{
    /// <summary>
    /// Namespace that a parsed name is looked up in.
    /// </summary>
    public enum NameType
    {
        /// <summary>
        /// QCONSTRAINT | QnotING USER defined
        /// </summary>
        Value = 0,

        /// <summary>
        /// Los tipos definidos en <see cref="ConstrainedTypeVersion"/>
        /// </summary>
        Type = 1,

        /// <summary>
        /// Tipos definidos como <c>class</c>.
        /// Las clases siempre explican los requerimientos de tipos utilizando un tipo legible.
        /// </summary>
        Class = 2
    }
}
