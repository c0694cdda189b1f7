/*
 * A parse tree that keeps the full input string, and nodes that use their token positions to cut
 * their own source text out of it. The tree sets itself as Tree on the nodes it creates, and each
 * node passes the same Tree on to its children, so every node reads one shared Input.
 */
using System.Diagnostics;
namespace TreeLanguage.Parsing
{
    public class ParseTreeEx : ParseTree
    {
        public readonly string Input;

        public ParseTreeEx(string input) : base()
        {
            Input = input;
        }

        public override ParseNode CreateNode(Token token, string text)
        {
            // Top-level nodes take the tree as both Tree and Parent.
            return new ParseNodeEx(token, text) { Tree = this, Parent = this };
        }
    }

    [DebuggerDisplay("{FullText}")]
    public class ParseNodeEx : ParseNode
    {
        public ParseTreeEx Tree;

        public string FullText
        {
            get
            {
                // EndPos is exclusive: StartPos 4 and EndPos 9 give length 5, which is characters
                // 4 through 8 of Input.
                return Tree.Input.Substring(Token.StartPos, Token.EndPos - Token.StartPos);
            }
        }

        public ParseNodeEx(Token token, string text) : base(token, text)
        { }

        public override ParseNode CreateNode(Token token, string text)
        {
            return new ParseNodeEx(token, text) { Tree = Tree, Parent = this };
        }
    }
}
