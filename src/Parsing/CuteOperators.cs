/*
 * Operator symbols of the textual syntax; not-equal is written <>.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Parsing
{
    public static class CuteOperators
    {
        public const string Subtract = "-";
        public const string Divide = "/";
        public const string Modulo = "%";
        /// <summary>
        /// LT is a prefix of both LTE and NotEqual, so text matched against these must try the
        /// longer forms first, or &lt;= would read as &lt; followed by =.
        /// </summary>
        public const string LT = "<";
        public const string LTE = "<=";
        public const string GT = ">";
        public const string GTE = ">=";
        public const string Equal = "=";
        public const string NotEqual = "<>";

        /// <summary>
        /// Product and Sum match the CandidateType flags of the same name.
        /// </summary>
        public const string Product = "*";
        public const string Sum = "+";
    }
}
