/*
 * Supplies the pieces that feed an operator-precedence expression parser: parse nodes become a
 * stream of term and binary-operator tokens, and each operator symbol maps to an enum value and a
 * precedence level. It also defines a qualified name made of kind, module and local name. It
 * defines the string identifiers of core and list functions too, with a subset collected into a
 * set of functions that are not wrapped in a closure. The token enumerator reads the first child
 * of each parse node, so every node in the source needs at least one child.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using TreeLanguage.Core;
using TreeLanguage.Core.Runtime;
using Utilities;

namespace TreeLanguage.Parsing
{
    /// <summary>
    /// Wraps the child node of every position that is not an operator, so literals, names and
    /// nested terms all arrive as this token.
    /// </summary>
    public class TermToken : INumberToken
    {
        public readonly ParseNode TermNode;

        public TermToken(ParseNode termNode)
        {
            this.TermNode = termNode;
        }
    }

    public class OperatorToken : IOperatorToken
    {
        /// <summary>
        /// Both tables are filled once in the static constructor and only read after that, with the
        /// symbol table deciding which text counts as an operator.
        /// </summary>
        static readonly Dictionary<BinaryOperator, int> BinaryPrecedences = new Dictionary<BinaryOperator, int>();
        static readonly Dictionary<string, BinaryOperator> BinarySymbols  = new Dictionary<string, BinaryOperator>();

        public readonly BinaryOperator Operator;
        /// <summary>
        /// Looked up on every access. Each symbol in the table has a precedence entry, so tokens
        /// built by the constructor always find one.
        /// </summary>
        public int                     Precedence => BinaryPrecedences[Operator];

        /// <summary>
        /// Evaluates whether the provided operator is private (see comments on BinaryOperator enumeration).
        /// </summary>
        /// <param name="op">The operation type</param>
        /// <returns>True if private</returns>
        public static bool IsPrivate(BinaryOperator op)
        {
            // True only when every bit of the Private flag is set in op, so the operator enum is
            // treated as a set of flags here.
            return (op & BinaryOperator.Private) == (BinaryOperator.Private);
        }

        static OperatorToken()
        {
            // Symbols are matched as whole strings, so '>>-', '>>=' and '>>' are separate keys,
            // and the full symbol text must be passed in.
            BinarySymbols[@"|>"]  = BinaryOperator.Pipe1;
            BinarySymbols[@">>-"] = BinaryOperator.Map;
            BinarySymbols[@">>="] = BinaryOperator.Bind;

            BinarySymbols[@"||"] = BinaryOperator.Or;
            BinarySymbols[@"&&"] = BinaryOperator.And;

            BinarySymbols[@"!="] = BinaryOperator.NotEqual;
            BinarySymbols[@"=="] = BinaryOperator.Equal;
            BinarySymbols[@"<"]  = BinaryOperator.LessThan;
            BinarySymbols[@"<="] = BinaryOperator.LessThanOrEqualTo;
            BinarySymbols[@">"]  = BinaryOperator.GreaterThan;
            BinarySymbols[@">="] = BinaryOperator.GreaterThanOrEqualTo;

            BinarySymbols[@"+"]  = BinaryOperator.Add;
            BinarySymbols[@"-"]  = BinaryOperator.Subtract;

            BinarySymbols[@"*"] = BinaryOperator.Multiply;
            BinarySymbols[@"%"] = BinaryOperator.Modulus;

            BinarySymbols[@"/"]  = BinaryOperator.Divide;
            BinarySymbols[@">>"] = BinaryOperator.Arrow;

            // Higher numbers bind tighter. Multiply, modulus and divide sit at 7, above add and
            // subtract at 6. Ordering comparisons are at 5, equality at 4, and at 3, or at 2, and
            // pipe, map and bind at 1, while '>>' is highest at 8. Example: 'a + b * c' groups as
            // a + (b * c) because 7 is greater than 6.
            BinaryPrecedences[BinaryOperator.Pipe1] = 1;

            BinaryPrecedences[BinaryOperator.Map]  = 1;
            BinaryPrecedences[BinaryOperator.Bind] = 1;
            BinaryPrecedences[BinaryOperator.Or]   = 2;
            BinaryPrecedences[BinaryOperator.And]  = 3;

            BinaryPrecedences[BinaryOperator.NotEqual]             = 4;
            BinaryPrecedences[BinaryOperator.Equal]                = 4;
            BinaryPrecedences[BinaryOperator.LessThan]             = 5;
            BinaryPrecedences[BinaryOperator.LessThanOrEqualTo]    = 5;
            BinaryPrecedences[BinaryOperator.GreaterThan]          = 5;
            BinaryPrecedences[BinaryOperator.GreaterThanOrEqualTo] = 5;
            BinaryPrecedences[BinaryOperator.Add]                  = 6;
            BinaryPrecedences[BinaryOperator.Subtract]             = 6;
            BinaryPrecedences[BinaryOperator.Multiply]             = 7;
            BinaryPrecedences[BinaryOperator.Modulus]              = 7;
            BinaryPrecedences[BinaryOperator.Divide]               = 7;

            BinaryPrecedences[BinaryOperator.Arrow] = 8;
        }

        public OperatorToken(string _operator)
        {
            // Unknown symbols throw a plain Exception that names the text.
            if (!BinarySymbols.ContainsKey(_operator))
                throw new Exception("Invalid operator: " + _operator);

            this.Operator = BinarySymbols[_operator];
        }
    }

    public class TermTokenEnumerator : IEnumerator<IToken>
    {
        private readonly ICountable<ParseNode> _Source;

        /// <summary>
        /// Starts before the first node, so MoveNext must be called before Current, as with any
        /// enumerator.
        /// </summary>
        private int _Index = -1;

        public IToken Current => GetCurrent();

        object System.Collections.IEnumerator.Current => this.Current;

        public TermTokenEnumerator(ICountable<ParseNode> source)
        {
            _Source = source;
        }

        /// <summary>
        /// Builds a new token on each read of Current from the first child of the current node. A
        /// child whose token type is OPERATOR becomes an OperatorToken parsed from its text, and
        /// any other child becomes a TermToken holding that child.
        /// </summary>
        private IToken GetCurrent()
        {
            var current = _Source[_Index].Nodes[0];

            if (current.Token.Type == TokenType.OPERATOR)
                return new OperatorToken(current.Token.Text);
            else
                return new TermToken(current);
        }

        public void Dispose() { }

        public bool MoveNext()
        {
            _Index++;

            // Advances first and then checks the count, so an empty source returns false straight
            // away and each node is visited once.
            return _Index < _Source.Count;
        }

        public void Reset()
        {
            // Cannot be reset, but the enumerable's GetEnumerator returns a new enumerator
            // starting at -1, so the source can still be walked again.
            throw new NotSupportedException();
        }
    }

    public class TermTokenEnumerable : IEnumerable<IToken>
    {
        private readonly ICountable<ParseNode> _Source;

        public TermTokenEnumerable(ICountable<ParseNode> termNodes)
        {
            // Kept as given, and each enumerator reads it by index.
            _Source  = termNodes;
        }

        public IEnumerator<IToken> GetEnumerator()
        {
            return new TermTokenEnumerator(_Source);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// Identifies a name by its kind, module and local name. The three static helpers fix the kind.
    /// </summary>
    public struct GlobalName
    {
        public readonly NameType NameType;
        public readonly string Module;
        public readonly string LocalName;

        public GlobalName(NameType nameType, string module, string localName)
        {
            this.NameType = nameType;
            this.Module = module;
            this.LocalName = localName;
        }

        public static GlobalName Value(string module, string localName)
            => new GlobalName(NameType.Value, module, localName);

        public static GlobalName Type(string module, string localName)
            => new GlobalName(NameType.Type, module, localName);

        public static GlobalName Class(string module, string localName)
            => new GlobalName(NameType.Class, module, localName);

        public override string ToString()
        {
            // Example: Value with module "List" and local name "Sum" prints as "Value.List.Sum".
            return $"{NameType}.{Module}.{LocalName}";
        }
    }

    /// <summary>
    /// String identifiers of built-in functions, each written as '@', a module, a dot and a name.
    /// Basic and/or map to the List conjunction and disjunction functions, not to Core.
    /// </summary>
    public static class CuteFunctions
    {
        /// <summary>
        /// Binary subtraction
        /// </summary>
        public const string Subtract = "@Core.Subtract";

        /// <summary>
        /// Binary divide
        /// </summary>
        public const string Divide = "@Core.Divide";

        /// <summary>
        /// Integer modulo
        /// </summary>
        public const string Modulo = "@Core.Modulus";

        /// <summary>
        /// Less than comparison
        /// </summary>
        public const string LT = "@Core.LessThan";

        /// <summary>
        /// Less than or equal to comparison
        /// </summary>
        public const string LTE = "@Core.LessThanOrEqualTo";

        /// <summary>
        /// Greater than comparison
        /// </summary>
        public const string GT = "@Core.GreaterThan";

        /// <summary>
        /// Greater than or equal to comparison
        /// </summary>
        public const string GTE = "@Core.GreaterThanOrEqualTo";

        /// <summary>
        /// Equality basic comparison (all cases) - equal to
        /// </summary>
        public const string Equal = "@Core.Equal";

        /// <summary>
        /// Equality basic comparison (all cases) - not equal to
        /// </summary>
        public const string NotEqual = "@Core.NotEqual";

        /// <summary>
        /// Multiplies all items in a list
        /// </summary>
        public const string Product = "@List.Product";

        /// <summary>
        /// Sums all items in a list
        /// </summary>
        public const string Sum = "@List.Sum";

        /// <summary>
        /// Basic not of a boolean
        /// </summary>
        public const string Not = "@Core.Not";

        /// <summary>
        /// Basic and
        /// </summary>
        public const string And = "@List.Conjunction";

        /// <summary>
        /// Basic or
        /// </summary>
        public const string Or = "@List.Disjunction";

        /// <summary>
        /// Basic if
        /// </summary>
        public const string If = "@.If";

        /// <summary>
        /// Set of functions where we don't want to wrap the assignment with a LambdaTerm and add references; that is, we want
        /// to have direct access to their variables for precomputation instead of building a runtime closure
        /// </summary>
        public static readonly IImmutableSet<string> PlainFunctionWraps;

        /// <summary>
        /// The set holds subtract, divide, modulo, the six comparisons, Not and If. Product, Sum,
        /// And and Or are left out, and the set is built once and cannot change afterwards.
        /// </summary>
        static CuteFunctions()
        {
            var builder = ImmutableHashSet.CreateBuilder<string>();
            builder.Add(Subtract);
            builder.Add(Divide);
            builder.Add(Modulo);
            builder.Add(LT);
            builder.Add(LTE);
            builder.Add(GT);
            builder.Add(GTE);
            builder.Add(Equal);
            builder.Add(NotEqual);
            builder.Add(Not);
            builder.Add(If);
            PlainFunctionWraps = builder.ToImmutable();
        }
    }
}
