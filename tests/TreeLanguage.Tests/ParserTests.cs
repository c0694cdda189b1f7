/*
 * Checks LambdaCompiler and the parser. It covers each term form, culture-independent numbers,
 * string escapes, operator rewriting and precedence, assignments, whole modules, and refusals of
 * bad input. The Try… entry points return an error monad instead of throwing; Refusal pulls the
 * error out of it, while CompileTopElements throws directly.
 */
using System;
using System.Globalization;
using System.Linq;
using TreeLanguage.Core;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Parsing;
using Utilities;
using Xunit;

namespace TreeLanguage.Tests
{
    public class ParserTests
    {
        private static readonly ICodedElementGenerator Generator = InternalTermSource.Generator;

        /// <summary>
        /// ResultOrThrow turns a refusal into an exception, so an input that does not compile fails
        /// the test.
        /// </summary>
        private static ILambdaTerm Term(string input) => LambdaCompiler.TryCompileTerm(Generator, input).ResultOrThrow();

        /// <summary>
        /// Returns the error, or null when compiling succeeded; EachEntryPointRefusesBadInput
        /// asserts that it is not null.
        /// </summary>
        private static Exception Refusal<T>(IErrorMonad<T> result) => result.Leave<T, Exception, Exception>(value => null, error => error);

        [Theory]
        [InlineData("42", LambdaTermType.Number, "42")]
        [InlineData("True", LambdaTermType.Boolean, "True")]
        [InlineData("[1 2 3]", LambdaTermType.Array, "[1 2 3]")]
        [InlineData("#{x: 1 y: \"s\"}", LambdaTermType.Struct, "#{\n\tx: 1\n\ty: \"s\"\n}")]
        [InlineData("\\x y.(x y)", LambdaTermType.Abstraction, "\\x y.(x y)")]
        [InlineData("(f 1 2)", LambdaTermType.Application, "(f 1 2)")]
        [InlineData("{ (Action.Return 2) -> x (Action.Return x) }", LambdaTermType.DoBlock, "{\n\t(Action.Return 2) -> x\n\t(Action.Return x)\n}")]
        [InlineData(":(String.Length \"a\")", LambdaTermType.Typeof, ":(String.Length \"a\")")]
        [InlineData("!get x", LambdaTermType.Cast, "!get x")]
        [InlineData("(1 - 2 - 3)", LambdaTermType.Application, "(@Core.Subtract (@Core.Subtract 1 2) 3)")]
        [InlineData("((1 + 2) * 3)", LambdaTermType.Application, "(@Core.Multiply (@Core.Add 1 2) 3)")]
        public void EachTermFormCompilesToItsKind(string input, LambdaTermType kind, string code)
        {
            var term = Term(input);
            Assert.Equal(kind, term.TermKind);
            // Removing \r lets the expected strings match whether Code uses CRLF or LF line
            // breaks.
            Assert.Equal(code, term.Code.Replace("\r", ""));
        }

        [Fact]
        public void ANumberLiteralReadsTheSameInEveryCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE uses a comma as the decimal separator, so reading "1.5" with the current
                // culture would not give 1.5; the finally restores the culture for later tests.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(1.5, Assert.IsAssignableFrom<ILiteralTerm<double>>(Term("1.5")).Value);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData("<STRUCT <PARAMETERS>>")]
        [InlineData("<STRUCT <PARAMETERS NUM a>>")]
        public void ACompositeTypeTakesOneOrMoreMembers(string type)
        {
            // Both an empty PARAMETERS list and one naming "NUM a" must parse with no errors.
            Assert.Empty(CustomParser.Parse(type, Parser.ParseType).Errors);
        }

        [Fact]
        public void StringEscapesAreDecoded()
        {
            // The C# literal holds backslash-t, backslash-quote and a doubled backslash, which
            // decode to a tab, a quote and one backslash.
            var term = Assert.IsAssignableFrom<ILiteralTerm<string>>(Term("\"a\\tb\\\"c\\\\d\""));
            Assert.Equal("a\tb\"c\\d", term.Value);
        }

        [Fact]
        public void MultiplicationBindsTighterThanAddition()
        {
            // With no inner parentheses, the tree is Add(1, Multiply(2, 3)), so precedence is
            // applied within a single pair of parentheses.
            var add = Assert.IsAssignableFrom<IApplicationTerm>(Term("(1 + 2 * 3)"));
            Assert.Equal("@Core.Add", Assert.IsAssignableFrom<IVariableTerm>(add.Function).Name);
            Assert.Equal(2, add.Arguments.Count);
            Assert.Equal(1.0, Assert.IsAssignableFrom<ILiteralTerm<double>>(add.Arguments[0]).Value);
            var multiply = Assert.IsAssignableFrom<IApplicationTerm>(add.Arguments[1]);
            Assert.Equal("@Core.Multiply", Assert.IsAssignableFrom<IVariableTerm>(multiply.Function).Name);
            Assert.Equal("2 3", string.Join(" ", multiply.Arguments.Select(a => a.Code)));
        }

        [Theory]
        [InlineData("Name = \\x.x", "Name", null, "\\x.x")]
        [InlineData("Ns.Name :: NUM = 1", "Ns.Name", "NUM", "1")]
        public void AnAssignmentKeepsItsNameTypeAndTerm(string input, string name, string givenType, string value)
        {
            var assignment = LambdaCompiler.TryCompileAssignment(Generator, input).ResultOrThrow();
            Assert.Equal(name, assignment.Name);
            // GivenType is null when there is no :: annotation; it is trimmed because the text may
            // carry spaces.
            Assert.Equal(givenType, assignment.GivenType?.Trim());
            Assert.Equal(value, assignment.Value.Code);
        }

        [Fact]
        public void CompileAnyTellsAssignmentsFromTerms()
        {
            var assignment = LambdaCompiler.TryCompileAny(Generator, "X = 1").ResultOrThrow();
            // Leave takes one function per case, first for an assignment and then for a term, so
            // each check returns null for the case it does not expect.
            Assert.Equal("X", assignment.Leave(a => a.Name, t => null));
            var term = LambdaCompiler.TryCompileAny(Generator, "(X 1)").ResultOrThrow();
            Assert.Equal("(X 1)", term.Leave(a => null, t => t.Code));
        }

        /// <summary>
        /// The "--" line is a comment, and the implement member gives no type, so the parser must
        /// accept both.
        /// </summary>
        private const string Module = @"
-- a unit of length
!type Meters = NUM {
    Meters.Zero :: Meters = !set 0
}
!class Describe a {
    Describe.Name :: (a -> STRING)
}
!implement Describe NUM {
    Describe.Name = \x.""number""
}
Twice = \x.(x * 2)
";

        [Fact]
        public void AModuleCompilesToItsTopElementsInOrder()
        {
            var elements = LambdaCompiler.CompileTopElements(Generator, Module);
            // Four top elements: Meters.Zero counts inside the type element, not as a top element
            // of its own.
            Assert.Equal(4, elements.Count);

            var type = Assert.IsAssignableFrom<ITypeElement>(elements[0]);
            Assert.Equal("Meters", type.TypeName);
            Assert.Equal("Meters = NUM", type.EquivalenceType.Trim());
            Assert.Equal("Meters.Zero", Assert.Single(type.Assignments).Name);

            var @class = Assert.IsAssignableFrom<IClassElement>(elements[1]);
            Assert.Equal("Describe", @class.Name);
            Assert.Equal("a", @class.TypeVariable);
            var member = Assert.Single(@class.Members);
            Assert.Equal("Describe.Name", member.Name);
            Assert.Equal("(a -> STRING)", member.Value.Trim());

            var implement = Assert.IsAssignableFrom<IImplementElement>(elements[2]);
            Assert.Equal("Describe", implement.ClassName);
            Assert.Equal("Describe.Name", Assert.Single(implement.Assignments).Name);

            Assert.Equal("Twice", Assert.IsAssignableFrom<IAssignmentElement>(elements[3]).Name);
            // Whitespace-only input gives an empty list rather than an error.
            Assert.Empty(LambdaCompiler.CompileTopElements(Generator, " \n "));
        }

        [Fact]
        public void ASyntaxErrorComesBackAsTheParsersRefusal()
        {
            var error = Assert.IsType<ParseException>(Refusal(LambdaCompiler.TryCompileTerm(Generator, "(1 +")));
            Assert.StartsWith("Unexpected token ", error.Message);
            Assert.EndsWith("Expected RPARENTHESES", error.Message);
            var parseError = Assert.Single(error.Errors);
            Assert.Equal(ParseError.ErrorTypes.UnexpectedToken, parseError.Type);
            // Position 4 is just past "(1 +", the end of input where ")" was expected.
            Assert.Equal(4, parseError.Position);
        }

        [Theory]
        [InlineData("Term", "#(f x: 1)", "Named functions are not supported.")]
        [InlineData("Assignment", "X 1", "Expected EQUALS")]
        [InlineData("Assignment", "X = #(f x: 1)", "Error parsing assignment 'X'. Named functions are not supported.")]
        [InlineData("Any", "(1 +", "Expected RPARENTHESES")]
        [InlineData("Top", "42", "Unexpected token ")]
        [InlineData("Top", "!class Show [Show a] => a { }", "Error parsing !class 'Show': Class constraint cannot include itself in class 'Show'.")]
        public void EachEntryPointRefusesBadInput(string entryPoint, string input, string messagePart)
        {
            // Term, Assignment and Any report refusals as values; only the top-level entry point
            // throws, hence the separate default branch.
            Exception error;
            switch (entryPoint)
            {
                case "Term": error = Refusal(LambdaCompiler.TryCompileTerm(Generator, input)); break;
                case "Assignment": error = Refusal(LambdaCompiler.TryCompileAssignment(Generator, input)); break;
                case "Any": error = Refusal(LambdaCompiler.TryCompileAny(Generator, input)); break;
                default: error = Assert.ThrowsAny<Exception>(() => LambdaCompiler.CompileTopElements(Generator, input)); break;
            }
            Assert.NotNull(error);
            Assert.Contains(messagePart, error.Message);
        }
    }
}
