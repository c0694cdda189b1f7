/*
 * Compiles a small module into a type environment layered on the built-in one. The tests then
 * check that the module runs, that its declared names are listed, and that modules with type
 * errors are refused. Run is also used by EnvironmentManagerTests and returns results as JSON
 * text.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TreeLanguage.Core;
using TreeLanguage.Core.Cache;
using TreeLanguage.Parsing;
using TreeLanguage.Utils;
using Utilities;
using Xunit;

namespace TreeLanguage.Tests
{
    public class ModuleTests
    {
        /// <summary>
        /// Ten uses Even before Even is declared, and Even and Odd call each other; Ten runs Even
        /// 10 → Odd 9 → … → Even 0, giving True.
        /// </summary>
        private const string Module = @"
!type Meters = NUM {
    Meters.Of :: (NUM -> Meters) = \x.!set x
    Meters.Value :: (Meters -> NUM) = \m.!get m
}
!class Describe a {
    Describe.Name :: (a -> STRING)
}
!implement Describe NUM {
    Describe.Name :: (NUM -> STRING) = \x.""number""
}
!implement Describe STRING {
    Describe.Name :: (STRING -> STRING) = \x.""string""
}
Label = \x.(Describe.Name x)
Ten = (Even 10)
Even = \n.(@.If (n == 0) True (Odd (n - 1)))
Odd = \n.(@.If (n == 0) False (Even (n - 1)))
";

        public static string Run(ITypeEnvironment environment, string termText) => TestContext.ToJson(termText, environment);

        private static ITypeEnvironment Build(string moduleText)
        {
            var builder = TypeEnvironment.ToBuilder(BuiltInEnvironment.Instance);
            builder.AddTopElements(LambdaCompiler.CompileTopElements(InternalTermSource.Generator, moduleText));
            // The builder itself is returned and used as the ITypeEnvironment for running terms.
            return builder;
        }

        [Fact]
        public void AModuleTypeChecksAsAWholeAndRunsClassMembersByType()
        {
            var environment = Build(Module);

            // The same class member picks its NUM or STRING implementation by argument type, both
            // directly and through Label.
            Assert.Equal("\"number\"", Run(environment, "(Describe.Name 5)"));
            Assert.Equal("\"string\"", Run(environment, "(Label \"x\")"));
            Assert.Equal("true", Run(environment, "Ten"));
            Assert.Equal("3.0", Run(environment, "(Meters.Value (Meters.Of 3))"));
        }

        [Fact]
        public void CompileNamesListsTheDeclaredGlobals()
        {
            var names = LambdaCompiler.CompileNames("M", Module).Select(n => n.ToString());
            // Each name is prefixed by its kind and the module name M, in declaration order, with
            // a type's members listed right after the type.
            Assert.Equal(new[] { "Type.M.Meters", "Value.M.Meters.Of", "Value.M.Meters.Value", "Class.M.Describe", "Value.M.Describe.Name", "Value.M.Label", "Value.M.Ten", "Value.M.Even", "Value.M.Odd" }, names);
        }

        [Theory]
        [InlineData("Bad = (String.Length 5)", "Types 'STRING' and 'NUM' cannot be unified. In 'Bad'.")]
        [InlineData("!class C a { C.F :: (a -> NUM) } !implement C NUM { C.F :: (NUM -> STRING) = \\x.\"\" }", "don't match in member 'C.F'")]
        [InlineData("!class C a { C.F :: (a -> NUM) } Bad = (C.F True)", "Type 'BOOL' does not implement 'C'. In 'Bad'.")]
        public void AModuleThatDoesNotTypeCheckIsRefused(string moduleText, string message)
        {
            // ThrowsAny is used because the refusals can come as different exception types; only
            // the message text is checked.
            var error = Assert.ThrowsAny<Exception>(() => Build(moduleText));
            Assert.Contains(message, error.Message);
        }
    }
}
