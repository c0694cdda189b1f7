/*
 * Drives Instance's read-eval-print loop by swapping the console's input and output for strings.
 * The tests then check what it printed: values appear after "Info", compile and type errors after
 * "ERROR:", and run-time failures after "Error:". Run ends the input with "exit", while RunInput
 * passes the text exactly as given.
 */
using System;
using System.IO;
using Xunit;

namespace TreeLanguage.Tests
{
    /// <summary>
    /// Console.In and Console.Out are process-wide, so these tests share a collection that keeps
    /// them from running in parallel with others that redirect the console.
    /// </summary>
    [Collection("Console")]
    public class ReplTests
    {
        /// <summary>
        /// Types the lines into Instance.Run, ending with "exit", and returns what it printed.
        /// </summary>
        public static string Run(params string[] lines) => RunInput(string.Join("\n", lines) + "\nexit\n");

        /// <summary>
        /// Gives Instance.Run the text as its whole input and returns what it printed.
        /// </summary>
        public static string RunInput(string text)
        {
            // The old reader and writer are kept and restored in finally, so a failing run does
            // not leave the console redirected for later tests.
            var input = Console.In;
            var output = Console.Out;
            var printed = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(text));
                Console.SetOut(printed);
                new Instance().Run();
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
            }
            return printed.ToString();
        }

        [Theory]
        [InlineData("42", "Info 42")]
        [InlineData("\"a\\tb\"", "Info \"a\\tb\"")]
        [InlineData("(String.Length \"hello\")", "Info 5")]
        [InlineData(":(String.Length \"a\")", "Info \"NUM\"")]
        [InlineData("(Pair.Read (Pair.Create 1 2) \\a b.(a + b))", "Info 3")]
        [InlineData("\\x.x", "Info \"function (x)\"")]
        [InlineData("(\\\\t v.(v + 1) (@.MeasureTime (2 + 3)))", "Info 6")]
        [InlineData(":t 42", "Info 42")]
        public void PrintsTheValueOfAnExpression(string line, string printed)
        {
            // Numbers print without a decimal part here (Info 5), unlike the JSON text the other
            // tests compare ("5.0"); a function prints as a description of its parameters.
            Assert.Equal(printed, Run(line).Trim());
        }

        [Fact]
        public void PrintsListsAndStructsOverIndentedLines()
        {
            // A list or struct spans several lines, and each line carries its own Info prefix.
            Assert.Equal("Info [ \nInfo    1\nInfo    2\nInfo ]", Run("[1 2]").Trim().Replace("\r", ""));
            Assert.Equal("Info #{ \nInfo    x: Info 1\nInfo }", Run("#{x: 1}").Trim().Replace("\r", ""));
        }

        [Theory]
        [InlineData("((1 + 2) * 3)", "Info 9")]
        [InlineData("(1 + 2 * 3)", "Info 7")]
        [InlineData("(1 < 2)", "Info True")]
        [InlineData("(True && False)", "Info False")]
        [InlineData("(@.If (2 > 1) \"y\" \"n\")", "Info \"y\"")]
        public void OperatorsCallTheirBuiltIns(string line, string printed)
        {
            Assert.Equal(printed, Run(line).Trim());
        }

        [Fact]
        public void StoredDefinitionsAreUsedByLaterLines()
        {
            // Each stored definition stays available to later lines: Square 9 after Square 3 gives
            // 81.
            Assert.Equal("Info 81", Run("Square = \\x.(x * x)", "Twice = \\f x.(f (f x))", "(Twice Square 3)").Trim());
        }

        [Fact]
        public void RedefiningANameInUseIsRefused()
        {
            var printed = Run("Inc = \\x.(x + 1)", "Add2 = \\x.(Inc (Inc x))", "Inc = \\x.(x + 2)", "(Add2 1)");
            // The redefinition is refused because Add2 uses Inc, so Add2 1 still uses the old Inc:
            // 1+1+1 = 3.
            Assert.Equal("ERROR: 'Inc' is being used by 'Add2'\nInfo 3", printed.Trim().Replace("\r", ""));
        }

        [Fact]
        public void ADefinitionThatDoesNotTypeCheckLeavesTheOldOne()
        {
            var printed = Run("Square = \\x.(x * x)", "Square = (String.Length 5)", "(Square 3)");
            Assert.StartsWith("ERROR: Types 'STRING' and 'NUM' cannot be unified.", printed);
            // The refused definition leaves the old Square in place, so Square 3 is still 9.
            Assert.EndsWith("Info 9", printed.Trim());
        }

        [Theory]
        [InlineData("(Action.Return 5)", "Info 5")]
        [InlineData("{ (Action.Return 2) -> x (Action.Return (x * 10)) }", "Info 20")]
        [InlineData("{ (Action.Return 2) -> x (Control.Throw \"bad\") }", "Error: bad")]
        public void ActionsAndDoBlocksRun(string line, string printed)
        {
            Assert.Equal(printed, Run(line).Trim());
        }

        [Theory]
        [InlineData("(String.Length 5)", "ERROR: Types 'STRING' and 'NUM' cannot be unified.")]
        [InlineData("Unknown", "ERROR: Undeclared variable 'Unknown'.")]
        [InlineData("(Control.Throw \"boom\")", "Error: boom")]
        [InlineData("(List.Item 9 [1])", "Error: Index was outside the bounds of the array.")]
        public void ErrorsArePrintedAndTheLoopGoesOn(string line, string printed)
        {
            // The trailing "1" line shows the loop keeps reading after each kind of error.
            Assert.Equal(printed + "\nInfo 1", Run(line, "1").Trim().Replace("\r", ""));
        }

        [Fact]
        public void AParseErrorIsPrinted()
        {
            Assert.StartsWith("ERROR: ", Run("(1 +").Trim());
        }

        [Fact]
        public void TheLoopEndsAtTheEndOfInput()
        {
            // There is no "exit" line here, so the loop must stop on its own at the end of input.
            Assert.Equal("Info 42", RunInput("42\n").Trim());
        }

        [Fact]
        public void LogPrintsItsMessageAndReturnsTheValue()
        {
            // Log prints its message with no line break, so the value's line follows on the same
            // line: "Info hiInfo 1".
            Assert.Equal("Info hiInfo 1", Run("(@.Log \"hi\" 1)").Trim());
        }
    }
}
