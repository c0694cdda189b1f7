/*
 * Default is an alias of Lazy. With Memoize at 1, Eager is 2 and Lazy is 3, so Default is 3 and no
 * member is 0.
 */
using System;
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public enum EvaluationMode
    {
        Default = Lazy,
        Memoize = 1,
        Eager,
        Lazy
    }
}
