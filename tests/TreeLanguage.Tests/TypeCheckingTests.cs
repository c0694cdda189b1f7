/*
 * Checks two behaviours of compiled terms and the type environment: that reducing an application
 * puts the arguments into the lambda body, and that a class implementation whose member type makes
 * two of the class's separate type variables into one variable is refused when added to an
 * environment builder.
 */
using System;
using TreeLanguage.Core;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Parsing;
using Utilities;
using Xunit;

namespace TreeLanguage.Tests
{
    public class TypeCheckingTests
    {
        private static ILambdaTerm Term(string text) => LambdaCompiler.CompileTerm(InternalTermSource.Generator, text);

        /// <summary>
        /// The third case gives two arguments to a one-parameter lambda, and its Code is expected
        /// to come back unchanged.
        /// </summary>
        [Theory]
        [InlineData("(\\x.(x + 1) 2)", "(@Core.Add 2 1)")]
        [InlineData("(\\x y.(x y) f 3)", "(f 3)")]
        [InlineData("(\\x.x 1 2)", "(\\x.x 1 2)")]
        public void ReduceGivesTheBodyWithTheArgumentsInPlace(string text, string reduced)
        {
            Assert.Equal(reduced, Term(text).Reduce().Code);
        }

        [Fact]
        public void AnImplementationThatJoinsTwoTypeVariablesIsRefused()
        {
            var builder = TypeEnvironment.ToBuilder(BuiltInEnvironment.Instance);
            // The class member types its arguments as a, b and c, but the implementation uses d
            // for both b and c, so the two variables would have to be the same.
            var module = "!class C a { C.F :: (a b c -> NUM) } !implement C NUM { C.F :: (NUM d d -> NUM) = \\x y z.1 }";

            var error = Assert.ThrowsAny<Exception>(() => builder.AddTopElements(LambdaCompiler.CompileTopElements(InternalTermSource.Generator, module)));
            Assert.Contains("don't match in member 'C.F'", error.Message);
        }
    }
}
