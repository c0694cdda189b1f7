/*
 * A serializable List of ParseError values that adds nothing to the list beyond its type name.
 */
using System;
using System.Collections.Generic;

namespace TreeLanguage.Parsing
{
  [Serializable]
  public class ParseErrors: List<ParseError>
  {
    public ParseErrors ()
		{
		}

  }
}
