/*
 * Root node of a parse tree: it carries the error list and skipped tokens. PrintTree writes one
 * node text per line, indenting each level two spaces deeper than its parent. Eval evaluates the
 * first child.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace TreeLanguage.Parsing
{
  [Serializable]
  public class ParseTree : ParseNode
  {
    public ParseErrors Errors;
    public List<Token> Skipped;


    /// <summary>
    /// The root token gets type Start and text "Root"; Skipped is not set here and stays null.
    /// </summary>
    public ParseTree (): base (new Token (), "ParseTree")
    {
      Token.Type = TokenType.Start;
      Token.Text = "Root";
      Errors = new ParseErrors();
    }

    public string PrintTree()
    {
      StringBuilder sb = new StringBuilder();
      int indent = 0;
      PrintNode(sb, this, indent);
      return sb.ToString();
    }
    private void PrintNode(StringBuilder sb, ParseNode node, int indent)
    {
      // Depth sets the indent: the root prints at column 0, its children after 2 spaces,
      // grandchildren after 4.
      string indenting = "".PadLeft(indent, ' ');
      sb.Append(indenting);

      sb.AppendLine(node.Text);

      foreach (var child in node.Nodes)
      {
        PrintNode(sb, child, indent + 2);
      }
    }

    /// <summary>
    /// Evaluation is delegated to Nodes[0], with this tree passed along, so the tree must have at
    /// least one child.
    /// </summary>
    public object Eval(params object[] paramlist)
    {
      return Nodes[0].Eval(this, paramlist);
    }
  }
}
