/*
 * Regex-based tokenizer in which each token type has one compiled pattern. LookAhead tries the
 * types the caller expects plus the skip list, or every type when none are given, and keeps the
 * longest match at the current position. Ties in length go to the lower TokenType value.
 * Whitespace matched along the way is collected and attached to the next real token. Init must set
 * the input before any scan; LookAhead caches the token it finds, and Scan consumes it by moving
 * the positions to its end. The static fields read patterns from one shared instance so that other
 * code can test strings against the same rules.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Diagnostics;

namespace TreeLanguage.Parsing
{
  public class Scanner
  {
    /// <summary>
    /// Static field initializers run in textual order, so Instance has to be declared before the
    /// fields that read its Patterns.
    /// </summary>
    public static readonly Scanner Instance = new Scanner();
    /// <summary>
    /// Regex.ToString returns the pattern text, so True and False hold the literal words the
    /// scanner matches for booleans.
    /// </summary>
    public static readonly string True = Instance.Patterns[TokenType.BOOLEAN_TRUE].ToString();
    public static readonly string False = Instance.Patterns[TokenType.BOOLEAN_FALSE].ToString();
    /// <summary>
    /// The ^ and $ anchors force the whole string to match, whereas scanning accepts a match at the
    /// start only. Example: "foo1" matches, while "Foo" and "foo bar" do not.
    /// </summary>
    public static readonly Regex LocalNameRegex = new Regex($"^{Instance.Patterns[TokenType.LOCAL_VARIABLE_NAME]}$", RegexOptions.Compiled);
    /// <summary>
    /// NamespaceRegex and NamespaceMemberRegex are built from identical pattern text, so they
    /// accept exactly the same strings.
    /// </summary>
    public static readonly Regex NamespaceRegex = new Regex($"^{Instance.Patterns[TokenType.NAMESPACE]}$", RegexOptions.Compiled);
    public static readonly Regex NamespaceMemberRegex = new Regex($"^{Instance.Patterns[TokenType.NAMESPACE_MEMBER]}$", RegexOptions.Compiled);

    public const string CuteTrue = "true";
    public const string CuteFalse = "false";
    public const string IllegalVariableChar = "^";
    /// <summary>
    /// '_' may begin a local variable name and '@' may begin a namespace or class name in the
    /// patterns below.
    /// </summary>
    public const char AllowedParameterSymbol = '_';
    public const char AllowedGlobalSymbol = '@';

    public string Input;
    public int StartPos;
    public int EndPos;
    public int CurrentLine;
    public int CurrentColumn;
    public int CurrentPosition;
    /// <summary>
    /// Whitespace tokens gathered since the last real token. Each real token takes this list and
    /// the field gets a fresh one, so no two tokens share a list.
    /// </summary>
    public List<Token> Skipped;

    /// <summary>
    /// Patterns holds one regex per type; Tokens keeps the types in registration order and is the
    /// set tried when a caller expects nothing in particular.
    /// </summary>
    public Dictionary<TokenType, Regex> Patterns;

    /// <summary>
    /// Holds the token found by the last LookAhead until Scan or Init clears it.
    /// </summary>
    private Token LookAheadToken;
    private List<TokenType> Tokens;
    /// <summary>
    /// Types that are consumed silently between real tokens; only WHITESPACE is added.
    /// </summary>
    private List<TokenType> SkipList;

    /// <summary>
    /// Registration order does not decide which token wins; LookAhead chooses by match length and
    /// then by enum value.
    /// </summary>
    public Scanner()
    {
      Patterns = new Dictionary<TokenType, Regex>();
      Tokens = new List<TokenType>();
      LookAheadToken = null;
      Skipped = new List<Token>();
      SkipList = new List<TokenType>();
      SkipList.Add(TokenType.WHITESPACE);
      {
        // Matches runs of characters other than backslash and double quote, plus the escapes \",
        // \t, \r, \n and \\; it can also match zero characters.
        Regex r = new Regex(@"([^\\""]|\\""|\\t|\\r|\\n|\\\\)*",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.TEXT, r);
        Tokens.Add(TokenType.TEXT);
      }
      {
        Regex r = new Regex(@"\""",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.DOUBLEQUOTE, r);
        Tokens.Add(TokenType.DOUBLEQUOTE);
      }
      {
        Regex r = new Regex(@"\s+",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.WHITESPACE, r);
        Tokens.Add(TokenType.WHITESPACE);
      }
      {
        // "True" also matches the capitalised name patterns with the same length; when several of
        // these are expected, the lower TokenType value wins.
        Regex r = new Regex(@"True",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.BOOLEAN_TRUE, r);
        Tokens.Add(TokenType.BOOLEAN_TRUE);
      }
      {
        Regex r = new Regex(@"False",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.BOOLEAN_FALSE, r);
        Tokens.Add(TokenType.BOOLEAN_FALSE);
      }
      {
        // NAMESPACE, NAMESPACE_MEMBER and CLASS_NAME share this pattern, so the type produced
        // depends on which of them the caller expects.
        Regex r = new Regex(@"[A-Z@][a-zA-Z_@0-9]*",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.NAMESPACE, r);
        Tokens.Add(TokenType.NAMESPACE);
      }
      {
        Regex r = new Regex(@"[A-Z@][a-zA-Z_@0-9]*",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.NAMESPACE_MEMBER, r);
        Tokens.Add(TokenType.NAMESPACE_MEMBER);
      }
      {
        Regex r = new Regex(@"[A-Z@][a-zA-Z_@0-9]*",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.CLASS_NAME, r);
        Tokens.Add(TokenType.CLASS_NAME);
      }
      {
        // Local names start with a lowercase letter or underscore, for example "_tmp" or "count2".
        Regex r = new Regex(@"[a-z_][a-zA-Z_@0-9]*",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.LOCAL_VARIABLE_NAME, r);
        Tokens.Add(TokenType.LOCAL_VARIABLE_NAME);
      }
      {
        // Only lowercase letters and digits are allowed: "a1" matches whole, while "a_b" matches
        // just "a".
        Regex r = new Regex(@"[a-z][a-z0-9]*",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.TYPE_VAR_NAME, r);
        Tokens.Add(TokenType.TYPE_VAR_NAME);
      }
      {
        Regex r = new Regex(@"[A-Z][A-Za-z0-9_]*",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.NAMED_TYPE, r);
        Tokens.Add(TokenType.NAMED_TYPE);
      }
      {
        Regex r = new Regex(@"<",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.LT, r);
        Tokens.Add(TokenType.LT);
      }
      {
        Regex r = new Regex(@">",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.GT, r);
        Tokens.Add(TokenType.GT);
      }
      {
        // When both are expected, "->" beats the one-character "-" of OPERATOR because it is
        // longer.
        Regex r = new Regex(@"->",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.ARROW, r);
        Tokens.Add(TokenType.ARROW);
      }
      {
        Regex r = new Regex(@"\\",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.LAMBDA, r);
        Tokens.Add(TokenType.LAMBDA);
      }
      {
        // Two backslashes scan as one DOUBLE_LAMBDA token, not two LAMBDA tokens, because the
        // longer match wins.
        Regex r = new Regex(@"\\\\",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.DOUBLE_LAMBDA, r);
        Tokens.Add(TokenType.DOUBLE_LAMBDA);
      }
      {
        Regex r = new Regex(@"\.",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.DOT, r);
        Tokens.Add(TokenType.DOT);
      }
      {
        Regex r = new Regex(@"\(",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.LPARENTHESES, r);
        Tokens.Add(TokenType.LPARENTHESES);
      }
      {
        Regex r = new Regex(@"\)",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.RPARENTHESES, r);
        Tokens.Add(TokenType.RPARENTHESES);
      }
      {
        // An optional minus, no leading zeros and an optional fraction: "-12.5" matches whole,
        // "007" matches only "0", and "1." matches only "1".
        Regex r = new Regex(@"\-?(0|[1-9]\d*)(\.\d+)?",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.NUMBER, r);
        Tokens.Add(TokenType.NUMBER);
      }
      {
        Regex r = new Regex(@"=",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.EQUALS, r);
        Tokens.Add(TokenType.EQUALS);
      }
      {
        Regex r = new Regex(@":",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.COLON, r);
        Tokens.Add(TokenType.COLON);
      }
      {
        // With both expected, "::" is one DOUBLE_COLON, not two COLON tokens.
        Regex r = new Regex(@"::",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.DOUBLE_COLON, r);
        Tokens.Add(TokenType.DOUBLE_COLON);
      }
      {
        Regex r = new Regex(@";",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.SEMICOLON, r);
        Tokens.Add(TokenType.SEMICOLON);
      }
      {
        Regex r = new Regex(@"\[",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.LSQ_BRACKET, r);
        Tokens.Add(TokenType.LSQ_BRACKET);
      }
      {
        Regex r = new Regex(@"\]",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.RSQ_BRACKET, r);
        Tokens.Add(TokenType.RSQ_BRACKET);
      }
      {
        // Keywords are plain text, so "assert" starts with an AS match of two characters; an
        // expected local-name pattern wins instead because its match is longer.
        Regex r = new Regex(@"default",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.DEFAULT_KEYWORD, r);
        Tokens.Add(TokenType.DEFAULT_KEYWORD);
      }
      {
        Regex r = new Regex(@"as",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.AS, r);
        Tokens.Add(TokenType.AS);
      }
      {
        Regex r = new Regex(@"\{",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.LBRACKET, r);
        Tokens.Add(TokenType.LBRACKET);
      }
      {
        Regex r = new Regex(@"\}",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.RBRACKET, r);
        Tokens.Add(TokenType.RBRACKET);
      }
      {
        Regex r = new Regex(@"\,",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.COMMA, r);
        Tokens.Add(TokenType.COMMA);
      }
      {
        Regex r = new Regex(@"\#",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.CACHE_SYMBOL, r);
        Tokens.Add(TokenType.CACHE_SYMBOL);
      }
      {
        Regex r = new Regex(@"\!",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.EXCLAMATION, r);
        Tokens.Add(TokenType.EXCLAMATION);
      }
      {
        // Regex alternation takes the first alternative that succeeds, so longer forms come first:
        // ">>=" scans as one token rather than ">>" followed by "=".
        Regex r = new Regex(@"\|\>|\>\>\=|\>\>\-|\>\>|\*|\/|\%|\+|\-|\<\=|\>\=|\=\=|\!\=|\&\&|\|\||\<|\>",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.OPERATOR, r);
        Tokens.Add(TokenType.OPERATOR);
      }
      {
        // "<>" comes before "<" in this list, so "<>" is read as one operator.
        Regex r = new Regex(@"\<\=|\>\=|\=|\<\>|\<|\>|\+|\*|\-|\/|\%",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.OP, r);
        Tokens.Add(TokenType.OP);
      }
      {
        Regex r = new Regex(@"\$",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.DOLLAR_SIGN, r);
        Tokens.Add(TokenType.DOLLAR_SIGN);
      }
      {
        Regex r = new Regex(@"\&",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.AMPERSAND, r);
        Tokens.Add(TokenType.AMPERSAND);
      }
      {
        Regex r = new Regex(@"\*",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.ASTERISK, r);
        Tokens.Add(TokenType.ASTERISK);
      }
      {
        // Accepts "?", "…", a local-style name in angle brackets such as "<x>", or "<…>".
        Regex r = new Regex(@"\?|…|(\<[a-z_][a-zA-Z_@0-9]*\>)|(\<…\>)",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.PLACEHOLDER, r);
        Tokens.Add(TokenType.PLACEHOLDER);
      }
      {
        // Accepts "?", "…", or a bracketed name whose first character may be "…", such as "[x1]"
        // or "[…]".
        Regex r = new Regex(@"\?|…|(\[[…a-z_][a-zA-Z_@0-9]*\])",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.PARAM_PH, r);
        Tokens.Add(TokenType.PARAM_PH);
      }
      {
        // "." does not match a newline by default, so a comment runs from "--" to the end of its
        // line.
        Regex r = new Regex(@"\-\-.*",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.COMMENT, r);
        Tokens.Add(TokenType.COMMENT);
      }
      {
        Regex r = new Regex(@"\=\>",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.BIG_ARROW, r);
        Tokens.Add(TokenType.BIG_ARROW);
      }
      {
        Regex r = new Regex(@"\!class",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.CLASS_KEYWORD, r);
        Tokens.Add(TokenType.CLASS_KEYWORD);
      }
      {
        Regex r = new Regex(@"\!type",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.TYPE_KEYWORD, r);
        Tokens.Add(TokenType.TYPE_KEYWORD);
      }
      {
        Regex r = new Regex(@"\!implement",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.IMP_KEYWORD, r);
        Tokens.Add(TokenType.IMP_KEYWORD);
      }
      {
        Regex r = new Regex(@"\!get|\!set",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.GET_SET, r);
        Tokens.Add(TokenType.GET_SET);
      }
      {
        Regex r = new Regex(@"\$regionstart",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.REGIONSTART, r);
        Tokens.Add(TokenType.REGIONSTART);
      }
      {
        Regex r = new Regex(@"\$regionend",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.REGIONEND, r);
        Tokens.Add(TokenType.REGIONEND);
      }
      {
        // Matches one or more characters up to a line break.
        Regex r = new Regex(@"[^\r\n]+",
        RegexOptions.Compiled);
        Patterns.Add(TokenType.DATA, r);
        Tokens.Add(TokenType.DATA);
      }
    }

    /// <summary>
    /// Resets the positions and the cached token for a new input; Skipped is left as it is.
    /// </summary>
    public void Init(string input)
    {
      Input = input;
      StartPos = 0;
      EndPos = 0;
      CurrentLine = 0;
      CurrentColumn = 0;
      CurrentPosition = 0;
      LookAheadToken = null;
    }

    /// <summary>
    /// Builds a token over the current StartPos..EndPos with the given type, without reading any
    /// input.
    /// </summary>
    public Token GetToken(TokenType type)
    {
      return new Token(StartPos, EndPos)
      {
        Type = type
      };
    }

    /// <summary>
    /// Clearing the cache makes the next LookAhead scan from the new position. Both positions move
    /// to the end of the consumed token, past any whitespace skipped before it.
    /// </summary>
    public Token Scan(params TokenType[] expectedtokens)
    {
      Token token = LookAhead(expectedtokens);
      LookAheadToken = null;
      StartPos = token.EndPos;
      EndPos = token.EndPos;
      return token;
    }

    public Token LookAhead(params TokenType[] expectedtokens)
    {
      int i;
      int oldStartPos = StartPos;
      Token result = null;

      // A cached token is returned as is, even if this call expects different types. A cached
      // token of type _UNDETERMINED_ or _NONE_ is scanned again.
      if (LookAheadToken != null && LookAheadToken.Type != TokenType._UNDETERMINED_ && LookAheadToken.Type != TokenType._NONE_)
        return LookAheadToken;

      List<TokenType> symbols;
      // if we expect no particular tokens, then check against everything,
      // otherwise don't forget to add the skipped tokens
      if (expectedtokens.Length == 0)
        symbols = Tokens;
      else
      {
        // The skip list is added so that whitespace before an expected token is still consumed.
        symbols = new List<TokenType>(expectedtokens);
        symbols.AddRange(SkipList);
      }

      do
      {
        // A length of -1 means nothing has matched yet. Because int.MaxValue also passes the ">=
        // 0" type test below, the length check alone decides whether anything matched.
        int matchedSymbolLength = -1;
        TokenType matchedSymbol = (TokenType)int.MaxValue;
        String restOfInput = Input.Substring(oldStartPos);

        result = new Token(oldStartPos, EndPos);

        // find the longest match in the tokendef list
        for (i = 0; i < symbols.Count; i++)
        {
          // Match searches the whole remainder and returns the leftmost match, so Index == 0
          // rejects matches that start further on.
          Match match = Patterns[symbols[i]].Match(restOfInput);

          if (match.Success && match.Index == 0)
          {
            // Example: on "->x" with ARROW and OPERATOR expected, OPERATOR matches "-" (length 1)
            // and ARROW matches "->" (length 2), so ARROW is kept.
            if (match.Length > matchedSymbolLength || (symbols[i] < matchedSymbol && match.Length == matchedSymbolLength))
            {
              matchedSymbolLength = match.Length;
              matchedSymbol = symbols[i];
            }
          }
        }


        if ((int)matchedSymbol >= 0 && matchedSymbolLength >= 0)
        {
          result.EndPos = oldStartPos + matchedSymbolLength;
          result.Text = Input.Substring(result.StartPos, matchedSymbolLength);
          result.Type = matchedSymbol;
        }
        else if (result.StartPos < Input.Length)
        {
          // no token matched the current string so we
          // return the first character as an error token
          // so others can see something went wrong
          result.Text = Input.Substring(result.StartPos, 1);
          // leave the token type as "none".
        }

        /* at this point we have our next token */
        /* if the token is to be ignored (like whitespace), we move ahead */
        /* until we have a nonignorable token */
        if (SkipList.Contains(result.Type))
        {
          // The start moves past the whitespace and the loop scans again from there; the
          // whitespace token is kept in Skipped.
          oldStartPos = result.EndPos;
          Skipped.Add(result);
        }
        else
        {
          // The real token takes the whitespace collected before it.
          result.Skipped = Skipped;
          Skipped = new List<Token>();
        }
      }
      while (SkipList.Contains(result.Type));
      LookAheadToken = result;
      return result;
    }
    /// <summary>
    /// The Conditional attribute removes calls to this method from builds without DEBUG.
    /// </summary>
    [Conditional("DEBUG")]
    public static void AssertTokensArePatterns()
    {
      AssertTokenIsPattern(TokenType.BOOLEAN_TRUE);
      AssertTokenIsPattern(TokenType.BOOLEAN_FALSE);
      AssertTokenIsPattern(TokenType.LOCAL_VARIABLE_NAME);
      AssertTokenIsPattern(TokenType.NAMESPACE);
      AssertTokenIsPattern(TokenType.NAMESPACE_MEMBER);
    }

    private static void AssertTokenIsPattern(TokenType tokenType)
    {
      // Throws a plain Exception naming the type that has no pattern.
      if (!Instance.Patterns.ContainsKey(tokenType))
      {
        throw new Exception($"{tokenType} is not a regex pattern.");
      }
    }

  }
}
