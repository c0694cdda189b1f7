/*
 * Keyword spellings of the textual syntax. Because they are const, their values are copied into
 * each assembly that uses them at build time.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Parsing
{
    public static class CuteKeywords
    {
        public const string Function = "function";
        public const string Reader = "reader";
        public const string Struct = "struct";

        /// <summary>
        /// Extract and Invoke match the CandidateType flags of the same name.
        /// </summary>
        public const string Extract = "extract";
        public const string Invoke = "invoke";

        public const string List = "list";

        public const string If = "if";

        public const string Return = "return";

        /// <summary>
        /// Logical operators are spelled as the words not, and and or, not as symbols.
        /// </summary>
        public const string Not = "not";
        public const string And = "and";
        public const string Or = "or";
    }
}
