/*
 * Type tags for universal data. Bits 4 to 7 give the category, and simple types also set low bits
 * to tell String, Number and Boolean apart.
 */
using System;
using System.Collections.Generic;

namespace TreeLanguage.Core.Cache
{
    public enum UniversalTypeKind
    {
        /// <summary>
        /// Mask for the category bits: Number is 0x12, and 0x12 &amp; 0xF0 gives 0x10, which is
        /// Simple.
        /// </summary>
        HighBits = 0xf << 4,

        Simple = 0x1 << 4,

        /// <summary>
        /// These members take their values from UniversalSimpleTypeKind, so both enums hold the
        /// same numbers and cast to each other.
        /// </summary>
        String = (int)UniversalSimpleTypeKind.String,
        Number = (int)UniversalSimpleTypeKind.Number,
        Boolean = (int)UniversalSimpleTypeKind.Boolean,

        List = 0x2 << 4,

        Object = 0x3 << 4,

        Tree = 0x4 << 4,
    }

    public enum UniversalSimpleTypeKind
    {
        String = (int)UniversalTypeKind.Simple | 0x1,
        Number = (int)UniversalTypeKind.Simple | 0x2,
        Boolean = (int)UniversalTypeKind.Simple | 0x3,
    }
}
