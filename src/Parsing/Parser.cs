/*
 * Recursive-descent parser that turns an input string into a ParseTree of labelled nodes, with one
 * private method per grammar rule. Each rule method asks the Scanner for a token typed after the
 * rule and hangs a new node from the parent it is given. It then picks alternatives with LookAhead
 * over the token types that can start them, consumes terminals with Scan, recurses into sub-rules,
 * and finally widens the parent's token range to cover the new node. A mismatch does not stop the
 * parse: it is recorded as a ParseError in the tree field's Errors list, the failing rule returns
 * early, and its caller carries on. The public entry points reset the scanner, point the tree
 * field at the tree being built, run one rule as the root and copy the scanner's Skipped value
 * onto the tree.
 */
using System;
using System.Collections.Immutable;

namespace TreeLanguage.Parsing
{
    /// <summary>
    /// Keeps one Scanner for its whole life and one current tree per call, and every rule method
    /// reads both fields, so calls on one instance must run one after another.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Token source for all rule methods. Init is called on it for each new input, and every
        /// LookAhead and Scan goes through it, so its position is the parser's only cursor.
        /// </summary>
        Scanner scanner;
        /// <summary>
        /// The tree currently being built. Rule methods add errors to this field's Errors list, not
        /// to a tree reached through the node they are given, so it must point at the running
        /// parse's tree before any rule method runs.
        /// </summary>
        ParseTree tree;

        /// <summary>
        /// Parses the input as a single NODE_TERM and returns a fresh ParseTreeEx. The static
        /// helpers that follow all have this shape and differ only in which rule method is passed
        /// as the root.
        /// </summary>
        public static ParseTreeEx ParseNodeTerm(Parser parser, string input)
        => parser.Parse(input, parser.ParseNODE_TERM);
        /// <summary>
        /// Runs the same Start rule as the instance Parse(string), but the result is a ParseTreeEx
        /// built by the private helper rather than a plain ParseTree.
        /// </summary>
        public static ParseTreeEx ParseStart(Parser parser, string input)
        => parser.Parse(input, parser.ParseStart);
        /// <summary>
        /// Root is TERM, so input such as a NUMBER or a bracketed DO_BLOCK parses as one
        /// expression; tokens after that first term are not read by this rule.
        /// </summary>
        public static ParseTreeEx ParseTerm(Parser parser, string input)
        => parser.Parse(input, parser.ParseTERM);
        /// <summary>
        /// Runs ParseASSIGNMENT, the same root as ParseAssignment below, so it expects a
        /// GLOBAL_VARIABLE_NAME, an optional DOUBLE_COLON with a type, then EQUALS and a TERM.
        /// </summary>
        public static ParseTreeEx ParseGlobalName(Parser parser, string input)
        => parser.Parse(input, parser.ParseASSIGNMENT);
        /// <summary>
        /// Root is DO_BLOCK_ITEM_OUTPUT: either one ARGUMENT or an LBRACKET-enclosed run of
        /// arguments.
        /// </summary>
        public static ParseTreeEx ParseDoBlockItemOutput(Parser parser, string input)
        => parser.Parse(input, parser.ParseDO_BLOCK_ITEM_OUTPUT);
        /// <summary>
        /// Root is OUTPUT: one ARGUMENT or a parenthesised ARGUMENTS list.
        /// </summary>
        public static ParseTreeEx ParseOutput(Parser parser, string input)
        => parser.Parse(input, parser.ParseOUTPUT);
        /// <summary>
        /// Runs ParseARGUMENT, so the input is one PLACEHOLDER, one PARAM_PH, or a
        /// LOCAL_VARIABLE_NAME with an optional AMPERSAND or ASTERISK in front.
        /// </summary>
        public static ParseTreeEx ParseParameter(Parser parser, string input)
        => parser.Parse(input, parser.ParseARGUMENT);
        /// <summary>
        /// Root is STRING: DOUBLEQUOTE, optional TEXT, DOUBLEQUOTE.
        /// </summary>
        public static ParseTreeEx ParseString(Parser parser, string input)
        => parser.Parse(input, parser.ParseSTRING);
        /// <summary>
        /// Root is DO_BLOCK_ITEM, so a REGIONSTART with a STRING, a lone REGIONEND, or a TERM with
        /// an optional ARROW and output is accepted.
        /// </summary>
        public static ParseTreeEx ParseDoBlockItem(Parser parser, string input)
        => parser.Parse(input, parser.ParseDO_BLOCK_ITEM);

        /// <summary>
        /// Root is GLOBAL_VARIABLE_NAME: NAMESPACE, optionally followed by DOT and
        /// NAMESPACE_MEMBER.
        /// </summary>
        public static ParseTreeEx ParseGlobalVariableName(Parser parser, string input) 
        => parser.Parse(input, parser.ParseGLOBAL_VARIABLE_NAME);
        /// <summary>
        /// Shared body of the static entry points. It builds a ParseTreeEx and stores it in the
        /// tree field before the root rule runs, so that errors land in it. It then resets the
        /// scanner and hands the tree itself to the rule as the parent node, so the root rule's
        /// node is added directly under the tree.
        /// </summary>
        private ParseTreeEx Parse(string input, Action<ParseNode> parseNode)
        {
            this.tree = new ParseTreeEx(input);
            scanner.Init(input);
            parseNode(tree);
            // Copied after the root rule returns, so the tree carries the scanner's Skipped value
            // for this input.
            tree.Skipped = scanner.Skipped;
            // The field is typed ParseTree, so the cast recovers the ParseTreeEx created above. No
            // rule method assigns the field, so it still holds that object here.
            return (ParseTreeEx)tree;
        }
        /// <summary>
        /// Root is ASSIGNMENT, the same rule ParseGlobalName runs.
        /// </summary>
        public static ParseTreeEx ParseAssignment(Parser parser, string input) 
        => parser.Parse(input, parser.ParseASSIGNMENT);
        /// <summary>
        /// Root is GLOBAL_TYPE. It accepts either the CACHE_SYMBOL form with LBRACKET constraints
        /// or the form with LSQ_BRACKET constraints and a QTYPE.
        /// </summary>
        public static ParseTreeEx ParseGlobalType(Parser parser, string input) 
        => parser.Parse(input, parser.ParseGLOBAL_TYPE);
        /// <summary>
        /// Runs ParseQEQUIVALENCE: an optional QCONSTRAINTS block, a QTYPE, EQUALS and a second
        /// QTYPE.
        /// </summary>
        public static ParseTreeEx ParseEquivalence(Parser parser, string input) 
        => parser.Parse(input, parser.ParseQEQUIVALENCE);
        /// <summary>
        /// Root is TYPE, whose optional COLON suffix pulls in a full TERM.
        /// </summary>
        public static ParseTreeEx ParseType(Parser parser, string input) 
        => parser.Parse(input, parser.ParseTYPE);
        /// <summary>
        /// Root is TYPEDEF, so the input must begin with TYPE_KEYWORD.
        /// </summary>
        public static ParseTreeEx ParseTypedef(Parser parser, string input) 
        => parser.Parse(input, parser.ParseTYPEDEF);
        /// <summary>
        /// The scanner is kept for every later call. Each parse calls Init on it, so one instance
        /// can parse many inputs in sequence.
        /// </summary>
        public Parser(Scanner scanner)
        {
            this.scanner = scanner;
        }
        /// <summary>
        /// Full-program parse into a plain ParseTree. The new tree is stored in the field here and
        /// again by the overload, so the field matches the tree being returned.
        /// </summary>
        public ParseTree Parse(string input)
        {
            tree = new ParseTree();
            return Parse(input, tree);
        }
        /// <summary>
        /// Lets the caller supply the tree to fill. The scanner reset and the field assignment can
        /// come in either order here; what matters is that both happen before ParseStart, since
        /// every rule reads the scanner and writes errors through the field. The Start node is
        /// added under the given tree, and that same tree is returned.
        /// </summary>
        public ParseTree Parse(string input, ParseTree tree)
        {
            scanner.Init(input);
            this.tree = tree;
            ParseStart(tree);
            tree.Skipped = scanner.Skipped;
            return tree;
        }
        /// <summary>
        /// Parses CLASS_NAME followed by TYPE_VAR_NAME into a CONSTRAINT node. Each terminal is
        /// added as a child before its type is checked, so a wrong token still appears in the tree
        /// next to its error entry. The early return then skips widening the parent's range.
        /// </summary>
        private void ParseCONSTRAINT(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.CONSTRAINT);
            var node = parent.CreateNode(t, "CONSTRAINT");
            parent.Nodes.Add(node);
            // Scan is asked for CLASS_NAME, and the check below treats a token of any other type
            // as a mismatch. The UnexpectedToken error records that token's start position and
            // length, with newlines removed from the quoted text.
            var cur = scanner.Scan(TokenType.CLASS_NAME);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if(cur.Type != TokenType.CLASS_NAME)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.CLASS_NAME.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            cur = scanner.Scan(TokenType.TYPE_VAR_NAME);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.TYPE_VAR_NAME)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.TYPE_VAR_NAME.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            // Runs only when both terminals matched, and extends the parent's range to cover this
            // node. Every rule method ends this way on its normal path, which is how ranges grow
            // outward from the leaves to the root.
            parent.Token.UpdateRange(node.Token);
        }

        /// <summary>
        /// Parses LBRACKET, one or more CONSTRAINT entries separated by COMMA, then RBRACKET and
        /// BIG_ARROW. For LBRACKET CLASS_NAME TYPE_VAR_NAME COMMA CLASS_NAME TYPE_VAR_NAME RBRACKET
        /// BIG_ARROW the node ends with six children: LBRACKET, a CONSTRAINT, COMMA, another
        /// CONSTRAINT, RBRACKET and BIG_ARROW.
        /// </summary>
        private void ParseCONSTRAINTS(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.CONSTRAINTS);
            var node = parent.CreateNode(t, "CONSTRAINTS");
            parent.Nodes.Add(node);
            var cur = scanner.Scan(TokenType.LBRACKET);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.LBRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LBRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            // The first constraint is parsed unconditionally, so brackets with nothing between
            // them yield a CLASS_NAME error from ParseCONSTRAINT. That error does not stop this
            // method, which goes on to look for COMMA and RBRACKET.
            ParseCONSTRAINT(node);
            // A COMMA here is the only thing that continues the list. Any other token ends it, and
            // control moves to the closing RBRACKET.
            cur = this.scanner.LookAhead(TokenType.COMMA);
            while (cur.Type == TokenType.COMMA)
            {
                cur = scanner.Scan(TokenType.COMMA);
                child = node.CreateNode(cur, cur.ToString());
                node.Token.UpdateRange(cur);
                node.Nodes.Add(child);
                if (cur.Type != TokenType.COMMA)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.COMMA.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                    return;
                }
                ParseCONSTRAINT(node);
                cur = this.scanner.LookAhead(TokenType.COMMA);
            }
            // After the list, RBRACKET and then BIG_ARROW are required. If BIG_ARROW is missing,
            // the node stays in the tree with its error, but the parent's range is not widened.
            cur = scanner.Scan(TokenType.RBRACKET);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.RBRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.RBRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            cur = scanner.Scan(TokenType.BIG_ARROW);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if(cur.Type != TokenType.BIG_ARROW)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.BIG_ARROW.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses LT, one or more TYPE entries with no separator, then GT. Because the do-while
        /// runs ParseTYPE before any check, LT followed by a token that cannot start a TYPE yields
        /// the SyntaxError from ParseTYPE's default branch before GT is scanned.
        /// </summary>
        private void ParseCOMPOSITE_TYPE(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.COMPOSITE_TYPE);
            var node = parent.CreateNode(t, "COMPOSITE_TYPE");
            parent.Nodes.Add(node);
            var cur = scanner.Scan(TokenType.LT);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.LT)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LT.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            do
            {
                ParseTYPE(node);
                // Another TYPE follows only when the next token can start one: NAMED_TYPE,
                // TYPE_VAR_NAME, or LT for a nested composite. These are the same three types
                // ParseTYPE switches on.
                cur = scanner.LookAhead(TokenType.NAMED_TYPE, TokenType.TYPE_VAR_NAME, TokenType.LT);
            } while (cur.Type == TokenType.NAMED_TYPE || cur.Type == TokenType.TYPE_VAR_NAME || cur.Type == TokenType.LT);
            cur = scanner.Scan(TokenType.GT);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.GT)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.GT.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            parent.Token.UpdateRange(node.Token);
        }

        /// <summary>
        /// Parses a NAMED_TYPE, a TYPE_VAR_NAME or a nested COMPOSITE_TYPE, then an optional COLON
        /// and TERM. Nesting comes from the recursion TYPE, COMPOSITE_TYPE, TYPE: for example, LT
        /// NAMED_TYPE LT TYPE_VAR_NAME GT GT gives a composite that holds a named type and an inner
        /// composite.
        /// </summary>
        private void ParseTYPE(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.TYPE);
            var node = parent.CreateNode(t, "TYPE");
            parent.Nodes.Add(node);
            // LookAhead only picks the branch; each terminal branch then calls Scan for that same
            // type.
            var cur = scanner.LookAhead(TokenType.NAMED_TYPE, TokenType.TYPE_VAR_NAME, TokenType.LT);
            switch (cur.Type)
            {
                case TokenType.NAMED_TYPE:
                    cur = scanner.Scan(TokenType.NAMED_TYPE);
                    var child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.NAMED_TYPE)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.NAMED_TYPE.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                case TokenType.TYPE_VAR_NAME:
                    cur = scanner.Scan(TokenType.TYPE_VAR_NAME);
                    child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.TYPE_VAR_NAME)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.TYPE_VAR_NAME.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                // LT starts a composite, which is parsed as a child node of this TYPE rather than
                // flattened into it.
                case TokenType.LT:
                    ParseCOMPOSITE_TYPE(node);
                    break;
                // An unusable first token records a SyntaxError that names no expected type.
                // Unlike the Scan mismatches, this branch does not return, so the optional COLON
                // is still tested afterwards.
                default:
                    this.tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found.", ParseError.ErrorTypes.SyntaxError, 0, cur.StartPos, cur.StartPos, cur.Length));
                    break;
            }
            // The suffix check runs for every branch that did not return. When COLON is present a
            // whole TERM follows, so input such as TYPE_VAR_NAME COLON NUMBER gives a TYPE node
            // holding the name, COLON and a TERM.
            cur = scanner.LookAhead(TokenType.COLON);
            if (cur.Type == TokenType.COLON) {
                cur = scanner.Scan(TokenType.COLON);
                var child2 = node.CreateNode(cur, cur.ToString());
                node.Token.UpdateRange(cur);
                node.Nodes.Add(child2);
                if (cur.Type != TokenType.COLON)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.COLON.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                    return;
                }
                ParseTERM(node);
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses one of two bracketed lists of QNAMED entries. The first is LPARENTHESES, zero or
        /// more QNAMED, an optional ARROW with a result QTYPE, then RPARENTHESES. The second is
        /// LBRACKET, zero or more QNAMED, then RBRACKET. Unlike COMPOSITE_TYPE, both lists may be
        /// empty.
        /// </summary>
        private void ParseQCOMPOSITE(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.QCOMPOSITE);
            var node = parent.CreateNode(t, "QCOMPOSITE");
            parent.Nodes.Add(node);
            var cur = scanner.LookAhead(TokenType.LPARENTHESES, TokenType.LBRACKET);
            switch (cur.Type) {
                case TokenType.LPARENTHESES:
                    cur = scanner.Scan(TokenType.LPARENTHESES);
                    var child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.LPARENTHESES)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LPARENTHESES.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    // QNAMED starts with a QTYPE, whose starting types are NAMED_TYPE,
                    // TYPE_VAR_NAME and the two opening brackets. The loop therefore runs while
                    // the next token could begin another entry.
                    cur = this.scanner.LookAhead(TokenType.NAMED_TYPE, TokenType.TYPE_VAR_NAME, TokenType.LPARENTHESES, TokenType.LBRACKET);
                    while (cur.Type == TokenType.NAMED_TYPE || cur.Type == TokenType.TYPE_VAR_NAME || cur.Type == TokenType.LPARENTHESES || cur.Type == TokenType.LBRACKET)
                    {
                        ParseQNAMED(node);
                        cur = this.scanner.LookAhead(TokenType.NAMED_TYPE, TokenType.TYPE_VAR_NAME, TokenType.LPARENTHESES, TokenType.LBRACKET);
                    }
                    // Only the parenthesised form accepts ARROW. For LPARENTHESES NAMED_TYPE
                    // NAMED_TYPE ARROW TYPE_VAR_NAME RPARENTHESES the node gets these children:
                    // LPARENTHESES, two QNAMED nodes, ARROW, a QTYPE node and RPARENTHESES.
                    cur = scanner.LookAhead(TokenType.ARROW);
                    if (cur.Type == TokenType.ARROW) {
                        cur = scanner.Scan(TokenType.ARROW);
                        child = node.CreateNode(cur, cur.ToString());
                        node.Token.UpdateRange(cur);
                        node.Nodes.Add(child);
                        if (cur.Type != TokenType.ARROW)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.ARROW.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                            return;
                        }
                        ParseQTYPE(node);
                    }
                    // RPARENTHESES closes the parenthesised form whether or not an ARROW clause
                    // was present.
                    cur = scanner.Scan(TokenType.RPARENTHESES);
                    child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.RPARENTHESES)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.RPARENTHESES.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                // The bracketed form has no ARROW clause and closes with RBRACKET.
                case TokenType.LBRACKET:
                    cur = scanner.Scan(TokenType.LBRACKET);
                    child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.LBRACKET)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LBRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    cur = this.scanner.LookAhead(TokenType.NAMED_TYPE, TokenType.TYPE_VAR_NAME, TokenType.LPARENTHESES, TokenType.LBRACKET);
                    while (cur.Type == TokenType.NAMED_TYPE || cur.Type == TokenType.TYPE_VAR_NAME || cur.Type == TokenType.LPARENTHESES || cur.Type == TokenType.LBRACKET)
                    {
                        ParseQNAMED(node);
                        cur = this.scanner.LookAhead(TokenType.NAMED_TYPE, TokenType.TYPE_VAR_NAME, TokenType.LPARENTHESES, TokenType.LBRACKET);
                    }
                    cur = scanner.Scan(TokenType.RBRACKET);
                    child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.RBRACKET)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.RBRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found.", ParseError.ErrorTypes.SyntaxError, 0, cur.StartPos, cur.StartPos, cur.Length));
                    break;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses a NAMED_TYPE, a TYPE_VAR_NAME, or a QCOMPOSITE when the next token is
        /// LPARENTHESES or LBRACKET. QNAMED, QEQUIVALENCE, GLOBAL_TYPE, CLASS defaults and
        /// IMPLEMENT all use it for their types. Recursion through QCOMPOSITE and QNAMED lets these
        /// types nest to any depth. Unlike TYPE, it has no COLON suffix; QNAMED adds its own.
        /// </summary>
        private void ParseQTYPE(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.QTYPE);
            var node = parent.CreateNode(t, "QTYPE");
            parent.Nodes.Add(node);
            var cur = scanner.LookAhead(TokenType.NAMED_TYPE, TokenType.TYPE_VAR_NAME, TokenType.LPARENTHESES, TokenType.LBRACKET);
            switch (cur.Type)
            {
                case TokenType.NAMED_TYPE:
                    cur = scanner.Scan(TokenType.NAMED_TYPE);
                    var child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.NAMED_TYPE)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.NAMED_TYPE.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                case TokenType.TYPE_VAR_NAME:
                    cur = scanner.Scan(TokenType.TYPE_VAR_NAME);
                    child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.TYPE_VAR_NAME)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.TYPE_VAR_NAME.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                case TokenType.LPARENTHESES:
                case TokenType.LBRACKET:
                    ParseQCOMPOSITE(node);
                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found.", ParseError.ErrorTypes.SyntaxError, 0, cur.StartPos, cur.StartPos, cur.Length));
                    break;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Wraps a QTYPE with an optional COLON LOCAL_VARIABLE_NAME suffix. For example, NAMED_TYPE
        /// COLON LOCAL_VARIABLE_NAME gives a QNAMED holding a QTYPE node, COLON and the name. The
        /// QTYPE result is not checked here, so its errors stay inside that child and this method
        /// still looks for the COLON.
        /// </summary>
        private void ParseQNAMED(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.QNAMED);
            var node = parent.CreateNode(t, "QNAMED");
            parent.Nodes.Add(node);
            ParseQTYPE(node);
            var cur = scanner.LookAhead(TokenType.COLON);
            if (cur.Type == TokenType.COLON) {
                cur = scanner.Scan(TokenType.COLON);
                var child = node.CreateNode(cur, cur.ToString());
                node.Token.UpdateRange(cur);
                node.Nodes.Add(child);
                if (cur.Type != TokenType.COLON)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.COLON.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                    return;
                }
                // Once COLON is taken the name is mandatory. A missing LOCAL_VARIABLE_NAME returns
                // before the parent's range is widened.
                cur = scanner.Scan(TokenType.LOCAL_VARIABLE_NAME);
                child = node.CreateNode(cur, cur.ToString());
                node.Token.UpdateRange(cur);
                node.Nodes.Add(child);
                if (cur.Type != TokenType.LOCAL_VARIABLE_NAME)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LOCAL_VARIABLE_NAME.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                    return;
                }
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Same token pattern as CONSTRAINT, CLASS_NAME then TYPE_VAR_NAME, but labelled
        /// QCONSTRAINT and called only from QCONSTRAINTS.
        /// </summary>
        private void ParseQCONSTRAINT(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.QCONSTRAINT);
            var node = parent.CreateNode(t, "QCONSTRAINT");
            parent.Nodes.Add(node);
            var cur = scanner.Scan(TokenType.CLASS_NAME);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.CLASS_NAME)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.CLASS_NAME.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            cur = scanner.Scan(TokenType.TYPE_VAR_NAME);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.TYPE_VAR_NAME)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.TYPE_VAR_NAME.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses LSQ_BRACKET, one or more QCONSTRAINT entries with no separator, RSQ_BRACKET and
        /// BIG_ARROW. Because entries follow each other directly, LSQ_BRACKET CLASS_NAME
        /// TYPE_VAR_NAME CLASS_NAME TYPE_VAR_NAME RSQ_BRACKET BIG_ARROW gives two QCONSTRAINT
        /// children between the brackets.
        /// </summary>
        private void ParseQCONSTRAINTS(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.QCONSTRAINTS);
            var node = parent.CreateNode(t, "QCONSTRAINTS");
            parent.Nodes.Add(node);
            var cur = scanner.Scan(TokenType.LSQ_BRACKET);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.LSQ_BRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LSQ_BRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            // At least one constraint is parsed. The loop repeats only while the next token is
            // CLASS_NAME, the first terminal of QCONSTRAINT.
            do
            {
                ParseQCONSTRAINT(node);
                cur = scanner.LookAhead(TokenType.CLASS_NAME);
            } while (cur.Type == TokenType.CLASS_NAME);
            cur = scanner.Scan(TokenType.RSQ_BRACKET);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.RSQ_BRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.RSQ_BRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            // As in CONSTRAINTS, BIG_ARROW is required after the closing bracket, so callers see
            // the constraint block and its arrow as one node.
            cur = scanner.Scan(TokenType.BIG_ARROW);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if(cur.Type != TokenType.BIG_ARROW)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.BIG_ARROW.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses an optional QCONSTRAINTS block, a left QTYPE, EQUALS and a right QTYPE. The
        /// constraint block is taken only when LSQ_BRACKET is next; QTYPE never starts with that
        /// token, so the choice is unambiguous.
        /// </summary>
        private void ParseQEQUIVALENCE(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.QEQUIVALENCE);
            var node = parent.CreateNode(t, "QEQUIVALENCE");
            parent.Nodes.Add(node);
            var cur = scanner.LookAhead(TokenType.LSQ_BRACKET);
            if(cur.Type == TokenType.LSQ_BRACKET)
            {
                ParseQCONSTRAINTS(node);
            }
            ParseQTYPE(node);
            // EQUALS separates the two sides. If it is missing the method returns, and the
            // right-hand QTYPE is not attempted.
            cur = scanner.Scan(TokenType.EQUALS);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if(cur.Type != TokenType.EQUALS)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.EQUALS.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            ParseQTYPE(node);
            parent.Token.UpdateRange(node.Token);
        }

        /// <summary>
        /// Chooses between two type syntaxes by the first token. CACHE_SYMBOL selects the form with
        /// comma-separated CONSTRAINTS and a TYPE. Any token that can start QCONSTRAINTS or QTYPE
        /// selects the other form, which may end with COLON and a TERM. ASSIGNMENT and DECLARATION
        /// both call this after DOUBLE_COLON.
        /// </summary>
        private void ParseGLOBAL_TYPE(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.GLOBAL_TYPE);
            var node = parent.CreateNode(t, "GLOBAL_TYPE");
            parent.Nodes.Add(node);
            // The lookahead set is CACHE_SYMBOL plus the first tokens of the second form:
            // LSQ_BRACKET for its constraint block and the four token types that can start a
            // QTYPE.
            var cur = scanner.LookAhead(TokenType.CACHE_SYMBOL, TokenType.LSQ_BRACKET, TokenType.NAMED_TYPE, TokenType.TYPE_VAR_NAME, TokenType.LPARENTHESES, TokenType.LBRACKET);
            switch (cur.Type)
            {
                case TokenType.CACHE_SYMBOL:
                    cur = scanner.Scan(TokenType.CACHE_SYMBOL);
                    var child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.CACHE_SYMBOL)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.CACHE_SYMBOL.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                     // In the CACHE_SYMBOL form the constraint block is recognised by LBRACKET,
                     // because it is parsed by CONSTRAINTS. The TYPE that follows starts with
                     // NAMED_TYPE, TYPE_VAR_NAME or LT, never LBRACKET, so the test does not steal
                     // the type's first token.
                     cur = scanner.LookAhead(TokenType.LBRACKET);
                    if (cur.Type == TokenType.LBRACKET)
                    {
                        ParseCONSTRAINTS(node);
                    }
                    // TYPE is parsed here rather than QTYPE, so TYPE's own optional COLON TERM
                    // suffix applies to this form.
                    ParseTYPE(node);
                    break;
                case TokenType.LSQ_BRACKET:
                case TokenType.NAMED_TYPE:
                case TokenType.TYPE_VAR_NAME:
                case TokenType.LPARENTHESES:
                case TokenType.LBRACKET:
                    // Constraints are optional in this form too. Without LSQ_BRACKET, the first
                    // token must start the QTYPE.
                    cur = scanner.LookAhead(TokenType.LSQ_BRACKET);
                    if(cur.Type == TokenType.LSQ_BRACKET)
                    {
                        ParseQCONSTRAINTS(node);
                    }
                    ParseQTYPE(node);
                    // COLON after the QTYPE introduces a TERM, mirroring TYPE's suffix, so both
                    // forms can end with COLON and a TERM.
                    cur = scanner.LookAhead(TokenType.COLON);
                    if (cur.Type == TokenType.COLON) {
                        cur = scanner.Scan(TokenType.COLON);
                        child = node.CreateNode(cur, cur.ToString());
                        node.Token.UpdateRange(cur);
                        node.Nodes.Add(child);
                        if (cur.Type != TokenType.COLON)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.COLON.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                            return;
                        }
                        ParseTERM(node);
                    }
                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found.", ParseError.ErrorTypes.SyntaxError, 0, cur.StartPos, cur.StartPos, cur.Length));
                    break;
            }
            parent.Token.UpdateRange(node.Token);
        }
        
        /// <summary>
        /// Parses DOUBLEQUOTE, an optional TEXT token, then DOUBLEQUOTE. An empty string is two
        /// DOUBLEQUOTE children with no TEXT child between them, so code reading the text must not
        /// assume a middle child exists.
        /// </summary>
        private void ParseSTRING(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.STRING);
            var node = parent.CreateNode(t, "STRING");
            parent.Nodes.Add(node);
            var cur = scanner.Scan(TokenType.DOUBLEQUOTE);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.DOUBLEQUOTE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.DOUBLEQUOTE.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            // LookAhead decides whether TEXT is present before the closing quote is required.
            cur = scanner.LookAhead(TokenType.TEXT);
            if (cur.Type == TokenType.TEXT) {
                cur = scanner.Scan(TokenType.TEXT);
                child = node.CreateNode(cur, cur.ToString());
                node.Token.UpdateRange(cur);
                node.Nodes.Add(child);
                if (cur.Type != TokenType.TEXT)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.TEXT.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                    return;
                }
            }
            cur = scanner.Scan(TokenType.DOUBLEQUOTE);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if(cur.Type != TokenType.DOUBLEQUOTE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.DOUBLEQUOTE.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses NAMESPACE and, when DOT follows, a NAMESPACE_MEMBER. A bare NAMESPACE is
        /// accepted, so on success the node has either one child or three: NAMESPACE, DOT and
        /// NAMESPACE_MEMBER.
        /// </summary>
        private void ParseGLOBAL_VARIABLE_NAME(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.GLOBAL_VARIABLE_NAME);
            var node = parent.CreateNode(t, "GLOBAL_VARIABLE_NAME");
            parent.Nodes.Add(node);
            var cur = scanner.Scan(TokenType.NAMESPACE);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.NAMESPACE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.NAMESPACE.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            // Once DOT is seen it is taken as part of this name, and a NAMESPACE_MEMBER must then
            // follow.
            cur = scanner.LookAhead(TokenType.DOT);
            if (cur.Type == TokenType.DOT)
            {
                cur = scanner.Scan(TokenType.DOT);
                child = node.CreateNode(cur, cur.ToString());
                node.Token.UpdateRange(cur);
                node.Nodes.Add(child);
                if (cur.Type != TokenType.DOT)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.DOT.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                    return;
                }
                cur = scanner.Scan(TokenType.NAMESPACE_MEMBER);
                child = node.CreateNode(cur, cur.ToString());
                node.Token.UpdateRange(cur);
                node.Nodes.Add(child);
                if (cur.Type != TokenType.NAMESPACE_MEMBER)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.NAMESPACE_MEMBER.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                    return;
                }
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses COLON followed by a TERM. ParseTERM sends a term starting with COLON here, so
        /// COLON COLON NUMBER nests one TYPEOF inside the TERM of another.
        /// </summary>
        private void ParseTYPEOF(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.TYPEOF);
            var node = parent.CreateNode(t, "TYPEOF");
            parent.Nodes.Add(node);
            var cur = scanner.Scan(TokenType.COLON);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.COLON)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.COLON.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            ParseTERM(node);
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Wraps one BOOLEAN_TRUE or BOOLEAN_FALSE token in a BOOLEAN node, so both literal kinds
        /// appear under the same label in the tree.
        /// </summary>
        private void ParseBOOLEAN(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.BOOLEAN);
            var node = parent.CreateNode(t, "BOOLEAN");
            parent.Nodes.Add(node);
            var cur = scanner.LookAhead(TokenType.BOOLEAN_TRUE, TokenType.BOOLEAN_FALSE);
            switch (cur.Type)
            {
                case TokenType.BOOLEAN_TRUE:
                    cur = scanner.Scan(TokenType.BOOLEAN_TRUE);
                    var child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.BOOLEAN_TRUE)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.BOOLEAN_TRUE.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                case TokenType.BOOLEAN_FALSE:
                    cur = scanner.Scan(TokenType.BOOLEAN_FALSE);
                    child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.BOOLEAN_FALSE)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.BOOLEAN_FALSE.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found.", ParseError.ErrorTypes.SyntaxError, 0, cur.StartPos, cur.StartPos, cur.Length));
                    break;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses what follows ARROW in a do-block item: one ARGUMENT when the next token can start
        /// one, or LBRACKET, zero or more ARGUMENTs and RBRACKET. For LBRACKET LOCAL_VARIABLE_NAME
        /// AMPERSAND LOCAL_VARIABLE_NAME RBRACKET the node holds LBRACKET, two ARGUMENT nodes and
        /// RBRACKET.
        /// </summary>
        private void ParseDO_BLOCK_ITEM_OUTPUT(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.DO_BLOCK_ITEM_OUTPUT);
            var node = parent.CreateNode(t, "DO_BLOCK_ITEM_OUTPUT");
            parent.Nodes.Add(node);
            // The five token types that can start an ARGUMENT, plus LBRACKET, are the only tokens
            // accepted. The cases below send the five to ParseARGUMENT and LBRACKET to the
            // bracketed list.
            var cur = scanner.LookAhead(TokenType.PLACEHOLDER, TokenType.PARAM_PH, TokenType.ASTERISK, TokenType.AMPERSAND, TokenType.LOCAL_VARIABLE_NAME, TokenType.LBRACKET);
            switch (cur.Type)
            {
                case TokenType.LOCAL_VARIABLE_NAME:
                case TokenType.PLACEHOLDER:
                case TokenType.PARAM_PH:
                case TokenType.ASTERISK:
                case TokenType.AMPERSAND:
                    ParseARGUMENT(node);
                    break;
                case TokenType.LBRACKET:
                    cur = scanner.Scan(TokenType.LBRACKET);
                    var child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.LBRACKET)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LBRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    // The loop condition is ARGUMENT's set of starting types, so brackets with
                    // nothing inside go straight to the RBRACKET scan and are accepted.
                    cur = this.scanner.LookAhead(TokenType.PLACEHOLDER, TokenType.PARAM_PH, TokenType.ASTERISK, TokenType.AMPERSAND, TokenType.LOCAL_VARIABLE_NAME);
                    while (cur.Type == TokenType.PLACEHOLDER || cur.Type == TokenType.PARAM_PH || cur.Type == TokenType.ASTERISK || cur.Type == TokenType.AMPERSAND || cur.Type == TokenType.LOCAL_VARIABLE_NAME)
                    {
                        ParseARGUMENT(node);
                        cur = this.scanner.LookAhead(TokenType.PLACEHOLDER, TokenType.PARAM_PH, TokenType.ASTERISK, TokenType.AMPERSAND, TokenType.LOCAL_VARIABLE_NAME);
                    }
                    cur = scanner.Scan(TokenType.RBRACKET);
                    child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.RBRACKET)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.RBRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found.", ParseError.ErrorTypes.SyntaxError, 0, cur.StartPos, cur.StartPos, cur.Length));
                    break;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses one entry of a DO_BLOCK: REGIONSTART followed by a STRING, a lone REGIONEND, or a
        /// TERM with an optional ARROW and DO_BLOCK_ITEM_OUTPUT. The lookahead set is TERM's
        /// sixteen starting types plus the two region markers. DO_BLOCK uses the same eighteen
        /// types to decide whether another item follows.
        /// </summary>
        private void ParseDO_BLOCK_ITEM(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.DO_BLOCK_ITEM);
            var node = parent.CreateNode(t, "DO_BLOCK_ITEM");
            parent.Nodes.Add(node);
            var cur = scanner.LookAhead(TokenType.REGIONSTART, TokenType.REGIONEND, TokenType.LBRACKET, TokenType.LPARENTHESES, TokenType.LAMBDA, TokenType.DOUBLE_LAMBDA, TokenType.NAMESPACE, TokenType.LOCAL_VARIABLE_NAME, TokenType.DOUBLEQUOTE, TokenType.NUMBER, TokenType.BOOLEAN_TRUE, TokenType.BOOLEAN_FALSE, TokenType.LSQ_BRACKET, TokenType.PLACEHOLDER, TokenType.OPERATOR, TokenType.COLON, TokenType.CACHE_SYMBOL, TokenType.GET_SET);
            switch (cur.Type)
            {
                // A region start must be followed by a STRING, so REGIONSTART DOUBLEQUOTE TEXT
                // DOUBLEQUOTE becomes a REGIONSTART child plus a STRING child.
                case TokenType.REGIONSTART:
                    cur = scanner.Scan(TokenType.REGIONSTART);
                    var child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.REGIONSTART)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.REGIONSTART.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    ParseSTRING(node);
                    break;
                // REGIONEND stands alone, with nothing after it in the item.
                case TokenType.REGIONEND:
                    cur = scanner.Scan(TokenType.REGIONEND);
                    child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.REGIONEND)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.REGIONEND.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                case TokenType.LBRACKET:
                case TokenType.LPARENTHESES:
                case TokenType.LAMBDA:
                case TokenType.DOUBLE_LAMBDA:
                case TokenType.NAMESPACE:
                case TokenType.LOCAL_VARIABLE_NAME:
                case TokenType.DOUBLEQUOTE:
                case TokenType.NUMBER:
                case TokenType.BOOLEAN_TRUE:
                case TokenType.BOOLEAN_FALSE:
                case TokenType.LSQ_BRACKET:
                case TokenType.PLACEHOLDER:
                case TokenType.OPERATOR:
                case TokenType.COLON:
                case TokenType.CACHE_SYMBOL:
                case TokenType.GET_SET:
                    // Every remaining case is a token that can start a TERM, so the term parser is
                    // entered directly and dispatches again on the same token.
                    ParseTERM(node);
                    // ARROW after the term is optional; when it is present, an output must follow.
                    // For NUMBER ARROW LOCAL_VARIABLE_NAME the item holds a TERM, ARROW, and a
                    // DO_BLOCK_ITEM_OUTPUT containing one ARGUMENT.
                    cur = scanner.LookAhead(TokenType.ARROW);
                    if (cur.Type == TokenType.ARROW) {
                        cur = scanner.Scan(TokenType.ARROW);
                        child = node.CreateNode(cur, cur.ToString());
                        node.Token.UpdateRange(cur);
                        node.Nodes.Add(child);
                        if (cur.Type != TokenType.ARROW)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.ARROW.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                            return;
                        }
                        ParseDO_BLOCK_ITEM_OUTPUT(node);
                    }
                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found.", ParseError.ErrorTypes.SyntaxError, 0, cur.StartPos, cur.StartPos, cur.Length));
                    break;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses LBRACKET, one or more DO_BLOCK_ITEM entries, then RBRACKET. ParseTERM sends
        /// LBRACKET here, so a bracketed block is itself a term, and blocks can nest inside the
        /// items of other blocks.
        /// </summary>
        private void ParseDO_BLOCK(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.DO_BLOCK);
            var node = parent.CreateNode(t, "DO_BLOCK");
            parent.Nodes.Add(node);
            var cur = scanner.Scan(TokenType.LBRACKET);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.LBRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LBRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            // The first item is parsed without checking the next token. Brackets that hold no item
            // therefore record a SyntaxError from ParseDO_BLOCK_ITEM before the closing bracket is
            // scanned.
            ParseDO_BLOCK_ITEM(node);
            cur = this.scanner.LookAhead(TokenType.REGIONSTART, TokenType.REGIONEND, TokenType.LBRACKET, TokenType.LPARENTHESES, TokenType.LAMBDA, TokenType.DOUBLE_LAMBDA, TokenType.NAMESPACE, TokenType.LOCAL_VARIABLE_NAME, TokenType.DOUBLEQUOTE, TokenType.NUMBER, TokenType.BOOLEAN_TRUE, TokenType.BOOLEAN_FALSE, TokenType.LSQ_BRACKET, TokenType.PLACEHOLDER, TokenType.OPERATOR, TokenType.COLON, TokenType.CACHE_SYMBOL, TokenType.GET_SET);
            // Uses the same eighteen types as ParseDO_BLOCK_ITEM's own lookahead. Keep the two
            // lists in step when adding an item kind, since the loop continues only for tokens
            // listed here.
            while (cur.Type == TokenType.REGIONSTART || cur.Type == TokenType.REGIONEND || cur.Type == TokenType.LBRACKET || cur.Type == TokenType.LPARENTHESES || cur.Type == TokenType.LAMBDA || cur.Type == TokenType.DOUBLE_LAMBDA || cur.Type == TokenType.NAMESPACE || cur.Type == TokenType.LOCAL_VARIABLE_NAME || cur.Type == TokenType.DOUBLEQUOTE || cur.Type == TokenType.NUMBER || cur.Type == TokenType.BOOLEAN_TRUE || cur.Type == TokenType.BOOLEAN_FALSE || cur.Type == TokenType.LSQ_BRACKET || cur.Type == TokenType.PLACEHOLDER || cur.Type == TokenType.OPERATOR || cur.Type == TokenType.COLON || cur.Type == TokenType.CACHE_SYMBOL || cur.Type == TokenType.GET_SET)
            {
                ParseDO_BLOCK_ITEM(node);
                cur = this.scanner.LookAhead(TokenType.REGIONSTART, TokenType.REGIONEND, TokenType.LBRACKET, TokenType.LPARENTHESES, TokenType.LAMBDA, TokenType.DOUBLE_LAMBDA, TokenType.NAMESPACE, TokenType.LOCAL_VARIABLE_NAME, TokenType.DOUBLEQUOTE, TokenType.NUMBER, TokenType.BOOLEAN_TRUE, TokenType.BOOLEAN_FALSE, TokenType.LSQ_BRACKET, TokenType.PLACEHOLDER, TokenType.OPERATOR, TokenType.COLON, TokenType.CACHE_SYMBOL, TokenType.GET_SET);
            }
            cur = scanner.Scan(TokenType.RBRACKET);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.RBRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.RBRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses LPARENTHESES, one or more TERMs with no separator, then RPARENTHESES.
        /// LPARENTHESES LOCAL_VARIABLE_NAME NUMBER NUMBER RPARENTHESES gives three TERM children
        /// between the parentheses. The first term is mandatory; later ones are read while the next
        /// token can start a TERM.
        /// </summary>
        private void ParseINVOCATION(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.INVOCATION);
            var node = parent.CreateNode(t, "INVOCATION");
            parent.Nodes.Add(node);
            var cur = scanner.Scan(TokenType.LPARENTHESES);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.LPARENTHESES)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LPARENTHESES.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            ParseTERM(node);
            // This set matches ParseTERM's own sixteen starting types. A change to TERM's
            // alternatives needs the same change here, in ARRAY, and in the DO_BLOCK lists.
            cur = this.scanner.LookAhead(TokenType.LBRACKET, TokenType.LPARENTHESES, TokenType.LAMBDA, TokenType.DOUBLE_LAMBDA, TokenType.NAMESPACE, TokenType.LOCAL_VARIABLE_NAME, TokenType.DOUBLEQUOTE, TokenType.NUMBER, TokenType.BOOLEAN_TRUE, TokenType.BOOLEAN_FALSE, TokenType.LSQ_BRACKET, TokenType.PLACEHOLDER, TokenType.OPERATOR, TokenType.COLON, TokenType.CACHE_SYMBOL, TokenType.GET_SET);
            while (cur.Type == TokenType.LBRACKET || cur.Type == TokenType.LPARENTHESES || cur.Type == TokenType.LAMBDA || cur.Type == TokenType.DOUBLE_LAMBDA || cur.Type == TokenType.NAMESPACE || cur.Type == TokenType.LOCAL_VARIABLE_NAME || cur.Type == TokenType.DOUBLEQUOTE || cur.Type == TokenType.NUMBER || cur.Type == TokenType.BOOLEAN_TRUE || cur.Type == TokenType.BOOLEAN_FALSE || cur.Type == TokenType.LSQ_BRACKET || cur.Type == TokenType.PLACEHOLDER || cur.Type == TokenType.OPERATOR || cur.Type == TokenType.COLON || cur.Type == TokenType.CACHE_SYMBOL || cur.Type == TokenType.GET_SET)
            {
                ParseTERM(node);
                cur = this.scanner.LookAhead(TokenType.LBRACKET, TokenType.LPARENTHESES, TokenType.LAMBDA, TokenType.DOUBLE_LAMBDA, TokenType.NAMESPACE, TokenType.LOCAL_VARIABLE_NAME, TokenType.DOUBLEQUOTE, TokenType.NUMBER, TokenType.BOOLEAN_TRUE, TokenType.BOOLEAN_FALSE, TokenType.LSQ_BRACKET, TokenType.PLACEHOLDER, TokenType.OPERATOR, TokenType.COLON, TokenType.CACHE_SYMBOL, TokenType.GET_SET);
            }
            cur = scanner.Scan(TokenType.RPARENTHESES);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.RPARENTHESES)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.RPARENTHESES.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses one argument: a PLACEHOLDER, a PARAM_PH, or a LOCAL_VARIABLE_NAME with at most
        /// one AMPERSAND or ASTERISK in front. Abstraction parameters, do-block outputs, OUTPUT,
        /// ARGUMENTS and STRUCT_MEMBER all share it, and their loops all test the same five
        /// starting types.
        /// </summary>
        private void ParseARGUMENT(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.ARGUMENT);
            var node = parent.CreateNode(t, "ARGUMENT");
            parent.Nodes.Add(node);
            var cur = scanner.LookAhead(TokenType.PLACEHOLDER, TokenType.PARAM_PH, TokenType.ASTERISK, TokenType.AMPERSAND, TokenType.LOCAL_VARIABLE_NAME);
            switch (cur.Type)
            {
                case TokenType.PLACEHOLDER:
                    cur = scanner.Scan(TokenType.PLACEHOLDER);
                    var child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.PLACEHOLDER)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.PLACEHOLDER.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                case TokenType.PARAM_PH:
                    cur = scanner.Scan(TokenType.PARAM_PH);
                    child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.PARAM_PH)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.PARAM_PH.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                // These three cases share one path: an optional prefix, then a mandatory name.
                // AMPERSAND LOCAL_VARIABLE_NAME gives two children; a bare LOCAL_VARIABLE_NAME
                // gives one.
                case TokenType.ASTERISK:
                case TokenType.AMPERSAND:
                case TokenType.LOCAL_VARIABLE_NAME:
                    // At most one prefix is taken. After it the method requires
                    // LOCAL_VARIABLE_NAME, so a second prefix in a row records an UnexpectedToken
                    // error at the point where the name is expected.
                    cur = scanner.LookAhead(TokenType.ASTERISK, TokenType.AMPERSAND);
                    if (cur.Type == TokenType.ASTERISK || cur.Type == TokenType.AMPERSAND) {
                        cur = scanner.LookAhead(TokenType.ASTERISK, TokenType.AMPERSAND);
                        switch (cur.Type)
                        {
                            case TokenType.AMPERSAND:
                                cur = scanner.Scan(TokenType.AMPERSAND);
                                 child = node.CreateNode(cur, cur.ToString());
                                node.Token.UpdateRange(cur);
                                node.Nodes.Add(child);
                                if (cur.Type != TokenType.AMPERSAND)
                                {
                                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.AMPERSAND.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                                    return;
                                }
            
                                break;
                            case TokenType.ASTERISK:
                                cur = scanner.Scan(TokenType.ASTERISK);
                                 child = node.CreateNode(cur, cur.ToString());
                                node.Token.UpdateRange(cur);
                                node.Nodes.Add(child);
                                if (cur.Type != TokenType.ASTERISK)
                                {
                                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.ASTERISK.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                                    return;
                                }
            
                                break;
                            default:
                                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found.", ParseError.ErrorTypes.SyntaxError, 0, cur.StartPos, cur.StartPos, cur.Length));
                                break;
                        }
                    }
                    // Reached both with and without a prefix. A prefix followed by anything other
                    // than a name records the mismatch here.
                    cur = scanner.Scan(TokenType.LOCAL_VARIABLE_NAME);
                    child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.LOCAL_VARIABLE_NAME)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LOCAL_VARIABLE_NAME.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found.", ParseError.ErrorTypes.SyntaxError, 0, cur.StartPos, cur.StartPos, cur.Length));
                    break;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses LAMBDA or DOUBLE_LAMBDA, zero or more ARGUMENTs, DOT, then a body TERM. For
        /// LAMBDA LOCAL_VARIABLE_NAME PLACEHOLDER DOT NUMBER the node holds LAMBDA, two ARGUMENT
        /// nodes, DOT and a TERM. The body TERM may itself be another ABSTRACTION.
        /// </summary>
        private void ParseABSTRACTION(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.ABSTRACTION);
            var node = parent.CreateNode(t, "ABSTRACTION");
            parent.Nodes.Add(node);
            var cur = scanner.LookAhead(TokenType.LAMBDA, TokenType.DOUBLE_LAMBDA);
            switch (cur.Type)
            {
                case TokenType.LAMBDA:
                    cur = scanner.Scan(TokenType.LAMBDA);
                    var child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.LAMBDA)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LAMBDA.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                case TokenType.DOUBLE_LAMBDA:
                    cur = scanner.Scan(TokenType.DOUBLE_LAMBDA);
                    child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.DOUBLE_LAMBDA)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.DOUBLE_LAMBDA.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found.", ParseError.ErrorTypes.SyntaxError, 0, cur.StartPos, cur.StartPos, cur.Length));
                    break;
            }
            // The parameter list may be empty. The loop stops at the first token that cannot start
            // an ARGUMENT, and DOT is then required.
            cur = this.scanner.LookAhead(TokenType.PLACEHOLDER, TokenType.PARAM_PH, TokenType.ASTERISK, TokenType.AMPERSAND, TokenType.LOCAL_VARIABLE_NAME);
            while (cur.Type == TokenType.PLACEHOLDER || cur.Type == TokenType.PARAM_PH || cur.Type == TokenType.ASTERISK || cur.Type == TokenType.AMPERSAND || cur.Type == TokenType.LOCAL_VARIABLE_NAME)
            {
                ParseARGUMENT(node);
                cur = this.scanner.LookAhead(TokenType.PLACEHOLDER, TokenType.PARAM_PH, TokenType.ASTERISK, TokenType.AMPERSAND, TokenType.LOCAL_VARIABLE_NAME);
            }
            // If DOT is missing the method returns before the body, leaving the abstraction
            // without a TERM child.
            cur = scanner.Scan(TokenType.DOT);
            var child2 = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child2);
            if (cur.Type != TokenType.DOT)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.DOT.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            ParseTERM(node);
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses LSQ_BRACKET, zero or more TERMs with no separator, then RSQ_BRACKET. LSQ_BRACKET
        /// NUMBER BOOLEAN_TRUE RSQ_BRACKET gives two TERM children between the brackets.
        /// </summary>
        private void ParseARRAY(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.ARRAY);
            var node = parent.CreateNode(t, "ARRAY");
            parent.Nodes.Add(node);
            var cur = scanner.Scan(TokenType.LSQ_BRACKET);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.LSQ_BRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LSQ_BRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            // Uses the same sixteen TERM starting types as INVOCATION, but tests them before the
            // first term, which is why an array with no elements is accepted here.
            cur = this.scanner.LookAhead(TokenType.LBRACKET, TokenType.LPARENTHESES, TokenType.LAMBDA, TokenType.DOUBLE_LAMBDA, TokenType.NAMESPACE, TokenType.LOCAL_VARIABLE_NAME, TokenType.DOUBLEQUOTE, TokenType.NUMBER, TokenType.BOOLEAN_TRUE, TokenType.BOOLEAN_FALSE, TokenType.LSQ_BRACKET, TokenType.PLACEHOLDER, TokenType.OPERATOR, TokenType.COLON, TokenType.CACHE_SYMBOL, TokenType.GET_SET);
            while (cur.Type == TokenType.LBRACKET || cur.Type == TokenType.LPARENTHESES || cur.Type == TokenType.LAMBDA || cur.Type == TokenType.DOUBLE_LAMBDA || cur.Type == TokenType.NAMESPACE || cur.Type == TokenType.LOCAL_VARIABLE_NAME || cur.Type == TokenType.DOUBLEQUOTE || cur.Type == TokenType.NUMBER || cur.Type == TokenType.BOOLEAN_TRUE || cur.Type == TokenType.BOOLEAN_FALSE || cur.Type == TokenType.LSQ_BRACKET || cur.Type == TokenType.PLACEHOLDER || cur.Type == TokenType.OPERATOR || cur.Type == TokenType.COLON || cur.Type == TokenType.CACHE_SYMBOL || cur.Type == TokenType.GET_SET)
            {
                ParseTERM(node);
                cur = this.scanner.LookAhead(TokenType.LBRACKET, TokenType.LPARENTHESES, TokenType.LAMBDA, TokenType.DOUBLE_LAMBDA, TokenType.NAMESPACE, TokenType.LOCAL_VARIABLE_NAME, TokenType.DOUBLEQUOTE, TokenType.NUMBER, TokenType.BOOLEAN_TRUE, TokenType.BOOLEAN_FALSE, TokenType.LSQ_BRACKET, TokenType.PLACEHOLDER, TokenType.OPERATOR, TokenType.COLON, TokenType.CACHE_SYMBOL, TokenType.GET_SET);
            }
            cur = scanner.Scan(TokenType.RSQ_BRACKET);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.RSQ_BRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.RSQ_BRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Chooses between a global name and a plain LOCAL_VARIABLE_NAME leaf. A global name begins
        /// with NAMESPACE and may carry DOT NAMESPACE_MEMBER, and it becomes a nested
        /// GLOBAL_VARIABLE_NAME node. Code that reads a VARIABLE must therefore handle both shapes.
        /// </summary>
        private void ParseVARIABLE(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.VARIABLE);
            var node = parent.CreateNode(t, "VARIABLE");
            parent.Nodes.Add(node);
            var cur = scanner.LookAhead(TokenType.NAMESPACE, TokenType.LOCAL_VARIABLE_NAME);
            switch (cur.Type)
            {
                case TokenType.NAMESPACE:
                    ParseGLOBAL_VARIABLE_NAME(node);
                    break;
                case TokenType.LOCAL_VARIABLE_NAME:
                    cur = scanner.Scan(TokenType.LOCAL_VARIABLE_NAME);
                    var child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.LOCAL_VARIABLE_NAME)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LOCAL_VARIABLE_NAME.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found.", ParseError.ErrorTypes.SyntaxError, 0, cur.StartPos, cur.StartPos, cur.Length));
                    break;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses CACHE_SYMBOL followed by one of two bodies. The first is LBRACKET, zero or more
        /// STRUCT_MEMBERs, RBRACKET. The second is LPARENTHESES, a TERM, zero or more
        /// STRUCT_MEMBERs, RPARENTHESES. ParseTERM sends CACHE_SYMBOL here when it starts a term,
        /// while GLOBAL_TYPE handles the same token in type position.
        /// </summary>
        private void ParseNAMED_TERM(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.NAMED_TERM);
            var node = parent.CreateNode(t, "NAMED_TERM");
            parent.Nodes.Add(node);
            var cur = scanner.Scan(TokenType.CACHE_SYMBOL);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.CACHE_SYMBOL)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.CACHE_SYMBOL.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            // After CACHE_SYMBOL only LBRACKET or LPARENTHESES is accepted. Any other token
            // records a SyntaxError, and the node keeps only the CACHE_SYMBOL child.
            cur = scanner.LookAhead(TokenType.LBRACKET, TokenType.LPARENTHESES);
            switch (cur.Type)
            {
                case TokenType.LBRACKET:
                    cur = scanner.Scan(TokenType.LBRACKET);
                    child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.LBRACKET)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LBRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    // Each STRUCT_MEMBER starts with an ARGUMENT, so members are detected by
                    // ARGUMENT's five starting types. LBRACKET RBRACKET right after CACHE_SYMBOL
                    // gives a body with no members.
                    cur = this.scanner.LookAhead(TokenType.PLACEHOLDER, TokenType.PARAM_PH, TokenType.ASTERISK, TokenType.AMPERSAND, TokenType.LOCAL_VARIABLE_NAME);
                    while (cur.Type == TokenType.PLACEHOLDER || cur.Type == TokenType.PARAM_PH || cur.Type == TokenType.ASTERISK || cur.Type == TokenType.AMPERSAND || cur.Type == TokenType.LOCAL_VARIABLE_NAME)
                    {
                        ParseSTRUCT_MEMBER(node);
                        cur = this.scanner.LookAhead(TokenType.PLACEHOLDER, TokenType.PARAM_PH, TokenType.ASTERISK, TokenType.AMPERSAND, TokenType.LOCAL_VARIABLE_NAME);
                    }
                    cur = scanner.Scan(TokenType.RBRACKET);
                    child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.RBRACKET)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.RBRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                case TokenType.LPARENTHESES:
                    cur = scanner.Scan(TokenType.LPARENTHESES);
                    child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.LPARENTHESES)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LPARENTHESES.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    // The parenthesised body needs a leading TERM before any members. For
                    // CACHE_SYMBOL LPARENTHESES LOCAL_VARIABLE_NAME LOCAL_VARIABLE_NAME COLON
                    // NUMBER RPARENTHESES, the TERM takes the first name through VARIABLE. The
                    // second name then starts a STRUCT_MEMBER whose value TERM is the NUMBER.
                    ParseTERM(node);
                    cur = this.scanner.LookAhead(TokenType.PLACEHOLDER, TokenType.PARAM_PH, TokenType.ASTERISK, TokenType.AMPERSAND, TokenType.LOCAL_VARIABLE_NAME);
                    while (cur.Type == TokenType.PLACEHOLDER || cur.Type == TokenType.PARAM_PH || cur.Type == TokenType.ASTERISK || cur.Type == TokenType.AMPERSAND || cur.Type == TokenType.LOCAL_VARIABLE_NAME)
                    {
                        ParseSTRUCT_MEMBER(node);
                        cur = this.scanner.LookAhead(TokenType.PLACEHOLDER, TokenType.PARAM_PH, TokenType.ASTERISK, TokenType.AMPERSAND, TokenType.LOCAL_VARIABLE_NAME);
                    }
                    cur = scanner.Scan(TokenType.RPARENTHESES);
                    child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.RPARENTHESES)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.RPARENTHESES.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found.", ParseError.ErrorTypes.SyntaxError, 0, cur.StartPos, cur.StartPos, cur.Length));
                    break;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses an ARGUMENT, COLON and a value TERM. COLON is mandatory here, unlike the optional
        /// COLON suffixes in TYPE and QNAMED.
        /// </summary>
        private void ParseSTRUCT_MEMBER(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.STRUCT_MEMBER);
            var node = parent.CreateNode(t, "STRUCT_MEMBER");
            parent.Nodes.Add(node);
            // The member name is a full ARGUMENT, so it may be a PLACEHOLDER or PARAM_PH, or carry
            // an AMPERSAND or ASTERISK prefix.
            ParseARGUMENT(node);
            var cur = scanner.Scan(TokenType.COLON);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.COLON)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.COLON.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            ParseTERM(node);
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses GET_SET followed by one TERM. ParseTERM sends GET_SET here, so GET_SET GET_SET
        /// NUMBER nests one CAST inside another.
        /// </summary>
        private void ParseCAST(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.CAST);
            var node = parent.CreateNode(t, "CAST");
            parent.Nodes.Add(node);
            var cur = scanner.Scan(TokenType.GET_SET);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.GET_SET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.GET_SET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            ParseTERM(node);
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Central dispatch for expressions. It looks at one of sixteen starting token types and
        /// either calls that token's sub-rule (DO_BLOCK, INVOCATION, ABSTRACTION, VARIABLE, STRING,
        /// BOOLEAN, ARRAY, TYPEOF, NAMED_TERM, CAST) or scans a NUMBER, PLACEHOLDER or OPERATOR
        /// leaf itself. No token type leads to two alternatives, so one token of lookahead is
        /// enough, and the result sits under a TERM wrapper node.
        /// </summary>
        private void ParseTERM(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.TERM);
            var node = parent.CreateNode(t, "TERM");
            parent.Nodes.Add(node);
            var cur = scanner.LookAhead(TokenType.LBRACKET, TokenType.LPARENTHESES, TokenType.LAMBDA, TokenType.DOUBLE_LAMBDA, TokenType.NAMESPACE, TokenType.LOCAL_VARIABLE_NAME, TokenType.DOUBLEQUOTE, TokenType.NUMBER, TokenType.BOOLEAN_TRUE, TokenType.BOOLEAN_FALSE, TokenType.LSQ_BRACKET, TokenType.PLACEHOLDER, TokenType.OPERATOR, TokenType.COLON, TokenType.CACHE_SYMBOL, TokenType.GET_SET);
            switch (cur.Type)
            {
                case TokenType.LBRACKET:
                    ParseDO_BLOCK(node);
                    break;
                case TokenType.LPARENTHESES:
                    ParseINVOCATION(node);
                    break;
                case TokenType.LAMBDA:
                case TokenType.DOUBLE_LAMBDA:
                    ParseABSTRACTION(node);
                    break;
                case TokenType.NAMESPACE:
                case TokenType.LOCAL_VARIABLE_NAME:
                    ParseVARIABLE(node);
                    break;
                case TokenType.DOUBLEQUOTE:
                    ParseSTRING(node);
                    break;
                // NUMBER, PLACEHOLDER and OPERATOR have no rule of their own, so their tokens
                // become direct children of the TERM node.
                case TokenType.NUMBER:
                    cur = scanner.Scan(TokenType.NUMBER);
                    var child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.NUMBER)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.NUMBER.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                case TokenType.BOOLEAN_TRUE:
                case TokenType.BOOLEAN_FALSE:
                    ParseBOOLEAN(node);
                    break;
                case TokenType.LSQ_BRACKET:
                    ParseARRAY(node);
                    break;
                case TokenType.PLACEHOLDER:
                    cur = scanner.Scan(TokenType.PLACEHOLDER);
                    child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.PLACEHOLDER)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.PLACEHOLDER.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                case TokenType.OPERATOR:
                    cur = scanner.Scan(TokenType.OPERATOR);
                    child = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child);
                    if (cur.Type != TokenType.OPERATOR)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.OPERATOR.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                case TokenType.COLON:
                    ParseTYPEOF(node);
                    break;
                case TokenType.CACHE_SYMBOL:
                    ParseNAMED_TERM(node);
                    break;
                case TokenType.GET_SET:
                    ParseCAST(node);
                    break;
                // An unusable token leaves a TERM node with no children and a SyntaxError. The
                // caller is not told and goes on to its next expected token.
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found.", ParseError.ErrorTypes.SyntaxError, 0, cur.StartPos, cur.StartPos, cur.Length));
                    break;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses a GLOBAL_VARIABLE_NAME, an optional DOUBLE_COLON with a GLOBAL_TYPE, then EQUALS
        /// and the value TERM. NAMESPACE EQUALS NUMBER gives name, EQUALS and TERM children.
        /// NAMESPACE DOUBLE_COLON NAMED_TYPE EQUALS NUMBER adds DOUBLE_COLON and a GLOBAL_TYPE in
        /// between.
        /// </summary>
        private void ParseASSIGNMENT(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.ASSIGNMENT);
            var node = parent.CreateNode(t, "ASSIGNMENT");
            parent.Nodes.Add(node);
            ParseGLOBAL_VARIABLE_NAME(node);
            // The type annotation is taken only when DOUBLE_COLON is next. This optional part,
            // together with EQUALS, is what sets ASSIGNMENT apart from DECLARATION, which requires
            // the annotation and has no value.
            var cur = scanner.LookAhead(TokenType.DOUBLE_COLON);
            if (cur.Type == TokenType.DOUBLE_COLON) {
                cur = scanner.Scan(TokenType.DOUBLE_COLON);
                var child = node.CreateNode(cur, cur.ToString());
                node.Token.UpdateRange(cur);
                node.Nodes.Add(child);
                if (cur.Type != TokenType.DOUBLE_COLON)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.DOUBLE_COLON.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                    return;
                }
                ParseGLOBAL_TYPE(node);
            }
            // EQUALS is required whether or not a type was given; without it the value TERM is not
            // parsed.
            cur = scanner.Scan(TokenType.EQUALS);
            var child2 = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child2);
            if (cur.Type != TokenType.EQUALS)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.EQUALS.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            ParseTERM(node);
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses a GLOBAL_VARIABLE_NAME, a mandatory DOUBLE_COLON and a GLOBAL_TYPE, with no
        /// value. Within this class only CLASS bodies use it, looping while the next token is
        /// NAMESPACE.
        /// </summary>
        private void ParseDECLARATION(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.DECLARATION);
            var node = parent.CreateNode(t, "DECLARATION");
            parent.Nodes.Add(node);
            ParseGLOBAL_VARIABLE_NAME(node);
            // DOUBLE_COLON is scanned unconditionally, so a class-body entry written as NAMESPACE
            // EQUALS and a term fails here rather than being read as an assignment.
            var cur = scanner.Scan(TokenType.DOUBLE_COLON);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.DOUBLE_COLON)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.DOUBLE_COLON.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            ParseGLOBAL_TYPE(node);
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses CLASS_KEYWORD, CLASS_NAME, an optional QCONSTRAINTS block, a TYPE_VAR_NAME, an
        /// optional DEFAULT_KEYWORD with a QTYPE, and an LBRACKET-enclosed list of DECLARATIONs.
        /// Each required terminal returns early on a mismatch. An error in the header therefore
        /// leaves the body unparsed and hands the remaining tokens back to ParseStart's loop.
        /// </summary>
        private void ParseCLASS(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.CLASS);
            var node = parent.CreateNode(t, "CLASS");
            parent.Nodes.Add(node);
            var cur = scanner.Scan(TokenType.CLASS_KEYWORD);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.CLASS_KEYWORD)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.CLASS_KEYWORD.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            cur = scanner.Scan(TokenType.CLASS_NAME);
             child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.CLASS_NAME)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.CLASS_NAME.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            // Constraints sit between the class name and its type variable and are recognised by
            // LSQ_BRACKET.
            cur = scanner.LookAhead(TokenType.LSQ_BRACKET);
            if (cur.Type == TokenType.LSQ_BRACKET) {
                ParseQCONSTRAINTS(node);
            }
            // The type variable is required whether or not constraints were present.
            cur = scanner.Scan(TokenType.TYPE_VAR_NAME);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.TYPE_VAR_NAME)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.TYPE_VAR_NAME.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            // An optional default clause: DEFAULT_KEYWORD must be followed by a QTYPE. A QTYPE may
            // start with LBRACKET, so DEFAULT_KEYWORD followed directly by LBRACKET reads that
            // bracket as a QCOMPOSITE, not as the class body, and the body's own LBRACKET is then
            // still required.
            cur = scanner.LookAhead(TokenType.DEFAULT_KEYWORD);
            if (cur.Type == TokenType.DEFAULT_KEYWORD) {
                cur = scanner.Scan(TokenType.DEFAULT_KEYWORD);
                child = node.CreateNode(cur, cur.ToString());
                node.Token.UpdateRange(cur);
                node.Nodes.Add(child);
                if (cur.Type != TokenType.DEFAULT_KEYWORD)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.DEFAULT_KEYWORD.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                    return;
                }
                ParseQTYPE(node);
            }
            cur = scanner.Scan(TokenType.LBRACKET);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.LBRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LBRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            // The body holds only DECLARATIONs, each starting with NAMESPACE; an empty body is
            // accepted.
            cur = this.scanner.LookAhead(TokenType.NAMESPACE);
            while (cur.Type == TokenType.NAMESPACE)
            {
                ParseDECLARATION(node);
                cur = this.scanner.LookAhead(TokenType.NAMESPACE);
            }
            cur = scanner.Scan(TokenType.RBRACKET);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.RBRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.RBRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses TYPE_KEYWORD, a QEQUIVALENCE, and an LBRACKET-enclosed run of ASSIGNMENTs.
        /// TYPE_KEYWORD NAMED_TYPE EQUALS TYPE_VAR_NAME LBRACKET RBRACKET gives the keyword, a
        /// QEQUIVALENCE with a QTYPE on each side of EQUALS, then LBRACKET and RBRACKET.
        /// </summary>
        private void ParseTYPEDEF(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.TYPEDEF);
            var node = parent.CreateNode(t, "TYPEDEF");
            parent.Nodes.Add(node);
            var cur = scanner.Scan(TokenType.TYPE_KEYWORD);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.TYPE_KEYWORD)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.TYPE_KEYWORD.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            // The equivalence ends with a QTYPE right before the body's LBRACKET, and QTYPE
            // accepts LBRACKET as the start of a QCOMPOSITE. If the right-hand side is missing,
            // the body's bracket is therefore read as that type.
            ParseQEQUIVALENCE(node);
            cur = scanner.Scan(TokenType.LBRACKET);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.LBRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LBRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            // Body entries are ASSIGNMENTs, each started by NAMESPACE; IMPLEMENT uses the same
            // loop.
            cur = this.scanner.LookAhead(TokenType.NAMESPACE);
            while (cur.Type == TokenType.NAMESPACE)
            {
                ParseASSIGNMENT(node);
                cur = this.scanner.LookAhead(TokenType.NAMESPACE);
            }
            cur = scanner.Scan(TokenType.RBRACKET);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.RBRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.RBRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses IMP_KEYWORD, CLASS_NAME, an optional QCONSTRAINTS block, a QTYPE, and an
        /// LBRACKET-enclosed run of ASSIGNMENTs. Its header differs from CLASS: it takes a QTYPE
        /// instead of a TYPE_VAR_NAME and has no default clause. Its body has the same shape as
        /// TYPEDEF's.
        /// </summary>
        private void ParseIMPLEMENT(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.IMPLEMENT);
            var node = parent.CreateNode(t, "IMPLEMENT");
            parent.Nodes.Add(node);
            var cur = scanner.Scan(TokenType.IMP_KEYWORD);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.IMP_KEYWORD)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.IMP_KEYWORD.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            cur = scanner.Scan(TokenType.CLASS_NAME);
             child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.CLASS_NAME)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.CLASS_NAME.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            // Optional constraints are recognised by LSQ_BRACKET, a token no QTYPE starts with.
            cur = scanner.LookAhead(TokenType.LSQ_BRACKET);
            if (cur.Type == TokenType.LSQ_BRACKET) {
                ParseQCONSTRAINTS(node);
            }
            // This QTYPE comes right before the body's LBRACKET, and a QTYPE may itself start with
            // LBRACKET. So IMP_KEYWORD CLASS_NAME LBRACKET reads that bracket as a QCOMPOSITE
            // type, after which another LBRACKET is still required for the body.
            ParseQTYPE(node);
            cur = scanner.Scan(TokenType.LBRACKET);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.LBRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LBRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            cur = this.scanner.LookAhead(TokenType.NAMESPACE);
            while (cur.Type == TokenType.NAMESPACE)
            {
                ParseASSIGNMENT(node);
                cur = this.scanner.LookAhead(TokenType.NAMESPACE);
            }
            cur = scanner.Scan(TokenType.RBRACKET);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.RBRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.RBRACKET.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Parses LPARENTHESES, zero or more ARGUMENTs, then RPARENTHESES. Within this class it is
        /// OUTPUT's multi-value form and is reached only through ParseOUTPUT.
        /// </summary>
        private void ParseARGUMENTS(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.ARGUMENTS);
            var node = parent.CreateNode(t, "ARGUMENTS");
            parent.Nodes.Add(node);
            var cur = scanner.Scan(TokenType.LPARENTHESES);
            var child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.LPARENTHESES)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.LPARENTHESES.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            cur = this.scanner.LookAhead(TokenType.PLACEHOLDER, TokenType.PARAM_PH, TokenType.ASTERISK, TokenType.AMPERSAND, TokenType.LOCAL_VARIABLE_NAME);
            while (cur.Type == TokenType.PLACEHOLDER || cur.Type == TokenType.PARAM_PH || cur.Type == TokenType.ASTERISK || cur.Type == TokenType.AMPERSAND || cur.Type == TokenType.LOCAL_VARIABLE_NAME)
            {
                ParseARGUMENT(node);
                cur = this.scanner.LookAhead(TokenType.PLACEHOLDER, TokenType.PARAM_PH, TokenType.ASTERISK, TokenType.AMPERSAND, TokenType.LOCAL_VARIABLE_NAME);
            }
            cur = scanner.Scan(TokenType.RPARENTHESES);
            child = node.CreateNode(cur, cur.ToString());
            node.Token.UpdateRange(cur);
            node.Nodes.Add(child);
            if (cur.Type != TokenType.RPARENTHESES)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.RPARENTHESES.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                return;
            }
            parent.Token.UpdateRange(node.Token);
        }

        /// <summary>
        /// Parses either one ARGUMENT or a parenthesised ARGUMENTS list, chosen by whether
        /// LPARENTHESES is next. It serves as the optional tail of NODE_TERM and as the root of the
        /// ParseOutput entry point.
        /// </summary>
        private void ParseOUTPUT(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.OUTPUT);
            var node = parent.CreateNode(t, "OUTPUT");
            parent.Nodes.Add(node);
            var cur = scanner.LookAhead(TokenType.PLACEHOLDER, TokenType.PARAM_PH, TokenType.ASTERISK, TokenType.AMPERSAND, TokenType.LOCAL_VARIABLE_NAME, TokenType.LPARENTHESES);
            switch (cur.Type)
            {
                case TokenType.LOCAL_VARIABLE_NAME:
                case TokenType.PLACEHOLDER:
                case TokenType.PARAM_PH:
                case TokenType.ASTERISK:
                case TokenType.AMPERSAND:
                    ParseARGUMENT(node);
                    break;
                case TokenType.LPARENTHESES:
                    ParseARGUMENTS(node);
                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found.", ParseError.ErrorTypes.SyntaxError, 0, cur.StartPos, cur.StartPos, cur.Length));
                    break;
            }
            parent.Token.UpdateRange(node.Token);
        }

        /// <summary>
        /// Parses one node term. It accepts a PARAM_PH, NUMBER or OP leaf, a STRING, or a VARIABLE,
        /// each optionally followed by an OUTPUT; or REGIONSTART with a DATA token; or a lone
        /// REGIONEND. This grammar is separate from TERM: it uses OP rather than OPERATOR and has
        /// no blocks, lambdas or arrays. Within this class it is reached only through
        /// ParseNodeTerm.
        /// </summary>
        private void ParseNODE_TERM(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.NODE_TERM);
            var node = parent.CreateNode(t, "NODE_TERM");
            parent.Nodes.Add(node);
            var cur = scanner.LookAhead(TokenType.PARAM_PH, TokenType.DOUBLEQUOTE, TokenType.NUMBER, TokenType.OP, TokenType.NAMESPACE, TokenType.LOCAL_VARIABLE_NAME, TokenType.REGIONSTART, TokenType.REGIONEND);
            switch (cur.Type)
            {
                case TokenType.DOUBLEQUOTE:
                case TokenType.NAMESPACE:
                case TokenType.LOCAL_VARIABLE_NAME:
                case TokenType.NUMBER:
                case TokenType.OP:
                case TokenType.PARAM_PH:
                    // A second lookahead, over the six value starters without the region markers,
                    // picks which kind of value is parsed; the outer case has already limited the
                    // token to these six.
                    cur = scanner.LookAhead(TokenType.PARAM_PH, TokenType.DOUBLEQUOTE, TokenType.NUMBER, TokenType.OP, TokenType.NAMESPACE, TokenType.LOCAL_VARIABLE_NAME);
                    switch (cur.Type)
                    {
                        case TokenType.PARAM_PH:
                            cur = scanner.Scan(TokenType.PARAM_PH);
                            var child = node.CreateNode(cur, cur.ToString());
                            node.Token.UpdateRange(cur);
                            node.Nodes.Add(child);
                            if (cur.Type != TokenType.PARAM_PH)
                            {
                                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.PARAM_PH.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                                return;
                            }
                            break;
                        case TokenType.DOUBLEQUOTE:
                            ParseSTRING(node);
                            break;
                        case TokenType.NUMBER:
                            cur = scanner.Scan(TokenType.NUMBER);
                            child = node.CreateNode(cur, cur.ToString());
                            node.Token.UpdateRange(cur);
                            node.Nodes.Add(child);
                            if (cur.Type != TokenType.NUMBER)
                            {
                                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.NUMBER.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                                return;
                            }
                            break;
                        case TokenType.OP:
                            cur = scanner.Scan(TokenType.OP);
                            child = node.CreateNode(cur, cur.ToString());
                            node.Token.UpdateRange(cur);
                            node.Nodes.Add(child);
                            if (cur.Type != TokenType.OP)
                            {
                                tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.OP.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                                return;
                            }
                            break;
                        case TokenType.NAMESPACE:
                        case TokenType.LOCAL_VARIABLE_NAME:
                            ParseVARIABLE(node);
                            break;
                        default:
                            tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found.", ParseError.ErrorTypes.SyntaxError, 0, cur.StartPos, cur.StartPos, cur.Length));
                            break;
                    }
                    // OUTPUT is attached only when the next token can start it.
                    // LOCAL_VARIABLE_NAME LOCAL_VARIABLE_NAME gives a VARIABLE followed by an
                    // OUTPUT holding one ARGUMENT, while a lone NUMBER has no OUTPUT child.
                    cur = scanner.LookAhead(TokenType.PLACEHOLDER, TokenType.PARAM_PH, TokenType.ASTERISK, TokenType.AMPERSAND, TokenType.LOCAL_VARIABLE_NAME, TokenType.LPARENTHESES);
                    if (cur.Type == TokenType.PLACEHOLDER|| cur.Type == TokenType.PARAM_PH|| cur.Type == TokenType.ASTERISK|| cur.Type == TokenType.AMPERSAND|| cur.Type == TokenType.LOCAL_VARIABLE_NAME|| cur.Type == TokenType.LPARENTHESES)
                    {
                        ParseOUTPUT(node);
                    }
                    break;
                // Unlike DO_BLOCK_ITEM, where REGIONSTART takes a STRING, here it must be followed
                // by a DATA token.
                case TokenType.REGIONSTART:
                    cur = scanner.Scan(TokenType.REGIONSTART);
                     var child2 = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child2);
                    if (cur.Type != TokenType.REGIONSTART)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.REGIONSTART.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    cur = scanner.Scan(TokenType.DATA);
                     var child3 = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child3);
                    if (cur.Type != TokenType.DATA)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.DATA.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                case TokenType.REGIONEND:
                    cur = scanner.Scan(TokenType.REGIONEND);
                     var child4 = node.CreateNode(cur, cur.ToString());
                    node.Token.UpdateRange(cur);
                    node.Nodes.Add(child4);
                    if (cur.Type != TokenType.REGIONEND)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.REGIONEND.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                        return;
                    }
                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found.", ParseError.ErrorTypes.SyntaxError, 0, cur.StartPos, cur.StartPos, cur.Length));
                    break;
            }
            parent.Token.UpdateRange(node.Token);
        }
        /// <summary>
        /// Root rule for whole programs. It parses one or more top-level items, each picked by its
        /// first token: CLASS_KEYWORD, TYPE_KEYWORD, IMP_KEYWORD, NAMESPACE for an ASSIGNMENT, or a
        /// COMMENT kept as a leaf. The loop ends at the first token that cannot begin an item, and
        /// no error is recorded here for input after that point.
        /// </summary>
        private void ParseStart(ParseNode parent)
        {
            var t = scanner.GetToken(TokenType.Start);
            var node = parent.CreateNode(t, "Start");
            parent.Nodes.Add(node);
            Token cur;
            // The body runs before the condition, so input whose first token starts no item
            // records one SyntaxError from the default branch. The repeated lookahead then ends
            // the loop.
            do {
                cur = scanner.LookAhead(TokenType.CLASS_KEYWORD, TokenType.TYPE_KEYWORD, TokenType.IMP_KEYWORD, TokenType.NAMESPACE, TokenType.COMMENT);
                switch (cur.Type)
                {
                    case TokenType.CLASS_KEYWORD:
                        ParseCLASS(node);
                        break;
                    case TokenType.TYPE_KEYWORD:
                        ParseTYPEDEF(node);
                        break;
                    case TokenType.IMP_KEYWORD:
                        ParseIMPLEMENT(node);
                        break;
                    case TokenType.NAMESPACE:
                        ParseASSIGNMENT(node);
                        break;
                    // Comments are scanned as top-level tokens and kept as direct children of
                    // Start, in order among the items around them.
                    case TokenType.COMMENT:
                        cur = scanner.Scan(TokenType.COMMENT);
                        var child = node.CreateNode(cur, cur.ToString());
                        node.Token.UpdateRange(cur);
                        node.Nodes.Add(child);
                        if (cur.Type != TokenType.COMMENT)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found. Expected " + TokenType.COMMENT.ToString(), ParseError.ErrorTypes.UnexpectedToken, 0, cur.StartPos, cur.StartPos, cur.Length));
                            return;
                        }
                        break;
                    default:
                        tree.Errors.Add(new ParseError("Unexpected token '" + cur.Text.Replace("\n","") + "' found.", ParseError.ErrorTypes.SyntaxError, 0, cur.StartPos, cur.StartPos, cur.Length));
                        break;
                }
                // Uses the same five types as the switch. Adding a top-level form means extending
                // both this set and the lookahead at the top of the loop.
                cur = this.scanner.LookAhead(TokenType.CLASS_KEYWORD, TokenType.TYPE_KEYWORD, TokenType.IMP_KEYWORD, TokenType.NAMESPACE, TokenType.COMMENT);
            } while (cur.Type == TokenType.CLASS_KEYWORD || cur.Type == TokenType.TYPE_KEYWORD || cur.Type == TokenType.IMP_KEYWORD || cur.Type == TokenType.NAMESPACE || cur.Type == TokenType.COMMENT);
            // Widens the parent, which is the tree itself when called from Parse, to cover
            // everything parsed.
            parent.Token.UpdateRange(node.Token);
        }
    }
}
