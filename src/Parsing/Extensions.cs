using System;
using System.Collections.Generic;
using System.Linq;

namespace TreeLanguage.Parsing
{
    public static class Extensions
    {
        /// <summary>
        /// Only leaf texts are joined, in child order, so a branch's own Token.Text is never used.
        /// A null child anywhere throws ArgumentNullException.
        /// </summary>
        static string FullTextRec(ParseNode node)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            //for leaf nodes, just return its text
            if (!node.Nodes.Any())
                return node.Token.Text;

            //generate the string recursively if we're in a branch node
            return string.Join("", node.Nodes.Select(FullTextRec));
        }

        /// <summary>
        /// Recursively collects all the text underneath the parse tree starting at 'node'.
        /// </summary>
        public static string FullText(this ParseNode node)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            return FullTextRec(node);
        }

        /// <summary>
        /// Finds the first child node of type 'tokenType'.
        /// </summary>
        public static ParseNode Child(this ParseNode node, TokenType tokenType)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            // Returns null when no child matches.
            return node.Nodes.FirstOrDefault(n => n.Token.Type == tokenType);
        }

        /// <summary>
        /// Finds the first child node of a type contained in 'tokenTypes'.
        /// </summary>
        public static ParseNode Child(this ParseNode node, params TokenType[] tokenTypes)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            // An empty tokenTypes matches nothing and returns null.
            return node.Nodes.FirstOrDefault(n => tokenTypes.Contains(n.Token.Type));
        }

        /// <summary>
        /// Finds the first child node of type 'tokenType'.
        /// </summary>
        public static ParseNodeEx Child(this ParseNodeEx node, TokenType tokenType)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            // The cast passes null through, but it throws InvalidCastException if the first match
            // is a plain ParseNode.
            return (ParseNodeEx)Child((ParseNode)node, tokenType);
        }

        /// <summary>
        /// Finds the first child node of a type contained in 'tokenTypes'.
        /// </summary>
        public static ParseNodeEx Child(this ParseNodeEx node, params TokenType[] tokenTypes)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            return (ParseNodeEx)Child((ParseNode)node, tokenTypes);
        }

        /// <summary>
        /// Returns whether or not a node has any child of type 'tokenType'.
        /// </summary>
        public static bool HasChild(this ParseNode node, TokenType tokenType)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            return node.Nodes.Any(n => n.Token.Type == tokenType);
        }

        /// <summary>
        /// Yeilds all children of a type contained in 'tokenTypes'
        /// </summary>
        public static IEnumerable<ParseNode> Children(this ParseNode node, params TokenType[] tokenTypes)
        {
            if (node == null)
                throw new System.ArgumentNullException(nameof(node));

            // Filtering is deferred. The null check runs now, but Nodes is read only when the
            // result is enumerated, so later changes to Nodes show up.
            return node.Nodes.Where(n => tokenTypes.Contains(n.Token.Type)); ;
        }

        /// <summary>
        /// Yeilds all children of type 'tokenType'
        /// </summary>
        public static IEnumerable<ParseNode> Children(this ParseNode node, TokenType tokenType)
        {
            if (node == null)
                throw new System.ArgumentNullException(nameof(node));

            return node.Nodes.Where(n => n.Token.Type == tokenType); ;
        }

        /// <summary>
        /// Yeilds all children of a type contained in 'tokenTypes'
        /// </summary>
        public static IEnumerable<ParseNodeEx> Children(this ParseNodeEx node, params TokenType[] tokenTypes)
        {
            if (node == null)
                throw new System.ArgumentNullException(nameof(node));

            // Cast runs during enumeration, so a plain ParseNode child of a matching type throws
            // at that point, not here.
            return Children((ParseNode)node, tokenTypes).Cast<ParseNodeEx>();
        }

        /// <summary>
        /// Yeilds all children of type 'tokenType'
        /// </summary>
        public static IEnumerable<ParseNodeEx> Children(this ParseNodeEx node, TokenType tokenType)
        {
            if (node == null)
                throw new System.ArgumentNullException(nameof(node));

            return Children((ParseNode)node, tokenType).Cast<ParseNodeEx>();
        }


    }
}
