/*
 * Token and syntax-node kinds for the parser. After the fixed values 0 and 1, members count up
 * from 2 in order, so inserting a member renumbers every member after it.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Parsing
{
    public enum TokenType
    {
        /// <summary>
        /// _NONE_ is 0, which is also the default value of an uninitialized TokenType.
        /// </summary>
        _NONE_ = 0,

        /// <summary>
        /// Unknown and/or temporal
        /// </summary>
        _UNDETERMINED_ = 1,

        /// <summary>
        /// CONSTRAINT is 2, and the Q-prefixed kinds follow the plain ones.
        /// </summary>
        CONSTRAINT,
        CONSTRAINTS,
        COMPOSITE_TYPE,
        TYPE,
        QCOMPOSITE,
        QTYPE,
        QNAMED,
        QCONSTRAINT,
        QCONSTRAINTS,
        QEQUIVALENCE,
        GLOBAL_TYPE,
        STRING,
        GLOBAL_VARIABLE_NAME, //Nombrado semanticamente QUALIFIED

        TYPEOF,
        BOOLEAN,

		//DO BLOCK--
		DO_BLOCK_ITEM_OUTPUT,
        /// <summary>
        /// DO_BLOCK_ITEM_OUTPUT, DO_BLOCK_ITEM and DO_BLOCK sit together between the do block
        /// marker comments.
        /// </summary>
        DO_BLOCK_ITEM,
        DO_BLOCK,
        //--DO BLOCK

        INVOCATION,
        ARGUMENT,
        ABSTRACTION,
        ARRAY,
		VARIABLE,
        NAMED_TERM,
        STRUCT_MEMBER,
        CAST,
        TERM,
        ASSIGNMENT,
        DECLARATION,

		CLASS,
		TYPEDEF,
		IMPLEMENT,

		ARGUMENTS,
        OUTPUT,
        NODE_TERM,
        /// <summary>
        /// Start is the only mixed-case name; the members after it name text, whitespace, names and
        /// punctuation.
        /// </summary>
        Start,
        TEXT,
        DOUBLEQUOTE,
        WHITESPACE,
        BOOLEAN_TRUE,
        BOOLEAN_FALSE,
        NAMESPACE,
        NAMESPACE_MEMBER,
        CLASS_NAME,
        LOCAL_VARIABLE_NAME,
        TYPE_VAR_NAME,
        NAMED_TYPE,

        /// <summary>_&lt;_</summary>
        LT,

        /// <summary>_&gt;_</summary>
        GT,
        ARROW,
        LAMBDA,
        DOUBLE_LAMBDA,
        DOT,
        LPARENTHESES,
        RPARENTHESES,
        NUMBER,

        EQUALS,

        COLON,

        DOUBLE_COLON,

        SEMICOLON,

        LSQ_BRACKET,

        RSQ_BRACKET,

        /// <summary>_default_</summary>
        DEFAULT_KEYWORD,
        AS,

        LBRACKET,

        RBRACKET,
        COMMA,
        CACHE_SYMBOL,
        EXCLAMATION,
        OPERATOR,
        OP,
        DOLLAR_SIGN, //Apparently not needed
        AMPERSAND,
        ASTERISK,
        PLACEHOLDER,
        PARAM_PH,
        COMMENT,
        BIG_ARROW,
        CLASS_KEYWORD,
        TYPE_KEYWORD,
        IMP_KEYWORD,
        GET_SET,
        /// <summary>
        /// REGIONSTART, REGIONEND and DATA line up with the region start and end do block items and
        /// the data text they carry.
        /// </summary>
        REGIONSTART,
        REGIONEND,
        DATA,
    }
}
