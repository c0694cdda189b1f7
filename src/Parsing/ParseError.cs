/*
 * Serializable record of one parse failure: its message, its kind, and its location as line,
 * column, character position and length. Every field is set once in the constructor and can't be
 * reassigned afterwards.
 */
using System;

namespace TreeLanguage.Parsing
{
  [Serializable]
  public class ParseError
  {
    public enum ErrorTypes
    {
      UnexpectedToken,
      SyntaxError
    }

    public readonly string Message;
    public readonly ErrorTypes Type;
    public readonly int Line;
    public readonly int Column;
    public readonly int Position;
    public readonly int Length;

    public ParseError(string message, ErrorTypes type, int line, int column, int position, int length)
    {
      Message = message;
      Type = type;
      Line = line;
      Column = column;
      Position = position;
      Length = length;
    }
  }
}
