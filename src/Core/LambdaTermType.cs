/*
 * Term kinds as bit values. Most share their numbers with RunnableTermType, so casting between the
 * two enums keeps those kinds.
 */
using System;
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public enum LambdaTermType
    {
        String = (int)TreeLanguage.Core.RunnableTermType.String,
        Number = (int)TreeLanguage.Core.RunnableTermType.Number,
        Boolean = (int)TreeLanguage.Core.RunnableTermType.Boolean,
        Array = (int)TreeLanguage.Core.RunnableTermType.Array,
        Abstraction = (int)TreeLanguage.Core.RunnableTermType.Abstraction,
        Variable = (int)TreeLanguage.Core.RunnableTermType.Variable,
        Application = (int)TreeLanguage.Core.RunnableTermType.Application,

        /// <summary>
        /// DoBlock, Placeholder and Cast use bits 9, 10 and 13, which RunnableTermType leaves
        /// unnamed, so casting them across gives no named member.
        /// </summary>
        DoBlock = 1 << 9,
        Placeholder = 1 << 10,
        /// <summary>
        /// Typeof and Struct reuse bits 11 and 12 of RunnableTermType; for example, Struct is 4096.
        /// </summary>
        Typeof = (int)TreeLanguage.Core.RunnableTermType.Typeof,
        Struct = (int)TreeLanguage.Core.RunnableTermType.Struct,
        Cast = 1 << 13,
    }
}
