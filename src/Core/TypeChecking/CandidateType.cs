using System;
using System.Collections.Immutable;
using TreeLanguage.Core.LambdaEnvironment;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
    /// <summary>
    /// Flags over term shapes a candidate may take. Extract (2048) and Reader (4096) are written as
    /// decimals but are bits 11 and 12.
    /// </summary>
    [Flags]
    public enum CandidateType : uint
    {
        None = 0,
        Abstraction = 1U << 0,
        Array = 1U << 1,
        DoBlock = 1U << 2,
        Application = 1U << 3,
        NestedApplication = 1U << 4,
        Invoke = 1U << 5,
        Variable = 1U << 6,
        Struct = 1U << 7,
        Number = 1U << 8,
        String = 1U << 9,
        Bool = 1U << 10,
        Extract = 2048U,
        Reader = 4096U,
        Sum = 1U << 13,
        Return = 1U << 14,
        Product = 1U << 15,

        /// <summary>
        /// Whether it is <see cref="BinaryOperator.And"/> or <see cref="BinaryOperator.Bind"/>
        /// </summary>
        Conjunction = 1U << 16,

        /// <summary>
        /// Whether it is <see cref="BinaryOperator.Or"/> or <see cref="BinaryOperator.Map"/>
        /// </summary>
        Disjunction = 1U << 17,

        /// <summary>
        /// All sets every bit of the uint, including bits above Disjunction, so it still matches if
        /// more flags are added.
        /// </summary>
        All = 0xffffffff
    }
}
