using System;
using System.Collections.Generic;

namespace TreeLanguage.Parsing
{
  /// <summary>
  /// A scanned piece of the input: its type, text and the range [StartPos, EndPos).
  /// </summary>
  [Serializable]
  public class Token
  {
    public int StartPos;
    public int EndPos;
    public string Text = "";
    public TokenType Type;
    public List<Token> Skipped;

    public int Length => EndPos - StartPos;

    public Token()
    {
    }

    public Token(int start, int end)
    {
      StartPos = start;
      EndPos = end;
    }

    /// <summary>
    /// Widens the range so that it also covers the given token.
    /// </summary>
    public void UpdateRange(Token token)
    {
      StartPos = Math.Min(StartPos, token.StartPos);
      EndPos = Math.Max(EndPos, token.EndPos);
    }

    public override string ToString()
    {
      return Type + " '" + Text + "'";
    }
  }
}
