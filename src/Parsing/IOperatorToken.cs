/*
 * A token that is an operator and carries its precedence as an integer.
 */
using System.Collections.Immutable;
using TreeLanguage.Core;
using Utilities;

namespace TreeLanguage.Parsing
{
    public interface IOperatorToken : IToken
    {
        int Precedence { get; }
    }
}
