/*
 * Declares enums shared across the tree-language core: JSON item kinds whose values carry category
 * bits, a get/set cast mode, and the names of the built-in types.
 */
using System;
using TreeLanguage.Core.Runtime;
using Utilities;

namespace TreeLanguage
{
    public enum JSONItemKind
    {
        Object = 0x11,
        Array = 0x12,

        ArrayMember = 0x103,
        ObjectMember = 0x1104,
        Root = 0x1105,

        /// <summary>
        /// The Any values are bits set inside the specific kinds: Object 0x11 contains 0x10, and
        /// ObjectMember 0x1104 contains both 0x1000 and 0x100. Masking a kind with one of them
        /// therefore tests its category.
        /// </summary>
        AnyContainer = 0x10,
        AnyMember = 0x100,
        AnyNamedMember = 0x1000,
    }
}

namespace TreeLanguage.Core
{
    public enum CastMode
    {
        Get,
        Set,
    }

    public enum BuiltInTypes
    {
        FUNC,
        PARAMETERS,
        MEMBER,
        STRING,
        NUM,
        BOOL,
        TYPE,
        LIST,
        PAIR,
        ACTION,
        SEQUENCE,
        MAYBE,
        VOID,
        SPAIR,
        EQUIVALENCE,
        ANCHOR,
        SELECTOR,
        ELEMENT,
        STRUCT,
        CONSOLE,
        VALUETREE,
        TREE,
        CREDENTIALS,
    }
}
