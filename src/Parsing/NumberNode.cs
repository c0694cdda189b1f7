/*
 * Node types for arithmetic expression trees. A NumberNode wraps one number token. An
 * OperationNode joins an operator token with left and right subtrees, and the way OperationNodes
 * nest records which operations group first.
 */
namespace TreeLanguage.Parsing
{
    [System.Diagnostics.DebuggerDisplay("Number: {Number}")]
    public class NumberNode : INode
    {
        public INumberToken Number;

        public NumberNode(INumberToken number)
        {
            Number = number;
        }

        public override string ToString()
        {
            return Number.ToString();
        }
    }

    [System.Diagnostics.DebuggerDisplay("Operator: {Operator}")]
    public class OperationNode : INode
    {
        public IOperatorToken Operator;
        public INode Left;
        public INode Right;

        public OperationNode(IOperatorToken op, INode left, INode right)
        {
            Operator = op;
            Left = left;
            Right = right;
        }

        public override string ToString()
        {
            // Each operation is wrapped in brackets so the grouping shows, as in (a + (b * c)); a
            // null side or operator prints as empty text.
            return "(" + Left?.ToString() + " " + Operator?.ToString() + " " + Right?.ToString() + ")";
        }
    }
}
