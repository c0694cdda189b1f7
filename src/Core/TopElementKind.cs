/*
 * Kinds combine flag bits. Coded is 16 and Named is 256, so Assignment is 256 | 16 | 1 = 273 and
 * BuiltIn is 257.
 */
using System;
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public enum TopElementKind
    {
        Coded = 1 << 4,

        Named = 1 << 8,
        BuiltIn = Named | (1 << 0),
        Assignment = Named | Coded | (1 << 0),

        /// <summary>
        /// Class, Type and Implement add 2, 3 and 4 to Coded, giving 18, 19 and 20, so none of them
        /// carries the Named bit.
        /// </summary>
        Class = 2 + Coded,
        Type = 3 + Coded,
        Implement = 4 + Coded
    }
}
