/*
 * Pairs a Parser and its own Scanner with a caller-supplied function that runs the parse on the
 * input text. Parse returns the tree even when the tree holds errors. TryParse turns a thrown
 * exception, or a non-empty Errors list, into an error result.
 */
using System;
using System.Linq;
using Utilities;
using TreeLanguage.Core;
using System.Collections.Immutable;
using TreeLanguage.Editable;

namespace TreeLanguage.Parsing
{
  public class CustomParser
  {
    private readonly Func<Parser, string, ParseTreeEx> ParseFunction;
    public readonly Scanner Scanner;
    public readonly Parser Parser;

    /// <summary>
    /// Each instance creates its own Scanner and hands it to its Parser, so separate instances
    /// share no scanning state.
    /// </summary>
    public CustomParser(Func<Parser, string, ParseTreeEx> parseFunction)
    {
      this.ParseFunction = parseFunction;
      this.Scanner = new Scanner();
      this.Parser = new Parser(Scanner);
    }

    public IErrorMonad<ParseTreeEx> TryParse(string input)
    {
      return
        ErrorMonad.Try(() => Parse(input))
        .Bind(tree => tree.Errors.Count > 0 ?
          ErrorMonad.Error<ParseTreeEx>(new ParseException(tree.Errors)) :
          ErrorMonad.Unit(tree)
        );
    }

    public ParseTreeEx Parse(string input)
    {
      return ParseFunction(Parser, input);
    }

    public static ParseTreeEx Parse(string input, Func<Parser, string, ParseTreeEx> parseFunction)
    {
      return new CustomParser(parseFunction).Parse(input);
    }
  }

  public class ParseException : Exception
  {
    public readonly ParseErrors Errors;

    /// <summary>
    /// The message is that of the first error, or "Unknown parse error." when the list is empty.
    /// </summary>
    public ParseException(ParseErrors errors) :
      base(
        errors.WhenFirst()
        .Select(e => e.Message)
        .Else("Unknown parse error.")
      )
    {
      Errors = errors;
    }
  }
}
