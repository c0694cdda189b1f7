using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Parsing
{
    /// <summary>
    /// Values rise by group, in the order the inline comments give: multiplicative, additive,
    /// comparison, logical, then arrow and pipe. Keep this order when inserting new operators.
    /// </summary>
    public enum BinaryOperator
    {
        Private = 1,
        Multiply = 3, //mul, div, mod
        Divide = 5,
        Modulus = 9,
        Add = 11, //sum, rest
        Subtract = 13,
        LessThan = 15, //comparison
        LessThanOrEqualTo = 17,
        GreaterThan = 19,
        GreaterThanOrEqualTo = 21,
        Equal = 23,
        NotEqual = 25,
        And = 27, //conjunction (binary)
        Or = 29, //disjunction (binary)
        Map = 30, //disjunction (lambda)
        Bind = 33, //conjunction (whatever 0)
        Arrow = 35, //No associativity
        Pipe1 = 37, //No associativity
    }
}
