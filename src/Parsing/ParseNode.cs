/*
 * A general parse tree node that holds a Token, a text string, a list of children and a link to
 * its parent. Children are made through CreateNode, which subclasses override to build their own
 * node type while still setting Parent. NodeAt walks down from a node to the innermost leaf that
 * covers a character position. Eval looks at the token's type and calls one virtual Eval method
 * per grammar rule. GetValue lets those methods pick the n-th child of a given type and evaluate
 * it, so evaluation recurses through the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Utilities;



namespace TreeLanguage.Parsing
{
    /// <summary>
    /// XmlInclude lets the XML serializer accept ParseTree instances wherever a ParseNode is
    /// declared, such as inside the Nodes list.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ParseTree))]
    public class ParseNode
    {
        /// <summary>
        /// Backing fields for Text and Nodes; nodes is set once in the constructor and then only
        /// changed in place.
        /// </summary>
        protected string text;
        protected List<ParseNode> nodes;

        /// <summary>
        /// Parent points back up the tree, so each child and its parent refer to each other;
        /// leaving it out of XML keeps the serializer from following that cycle.
        /// </summary>
        [XmlIgnore]
        public ParseNode Parent;

        /// <summary>
        /// The token that defines this ParseNode.
        /// </summary>
        public Token Token;
        
        /// <summary>
        /// Returns the IParseNode of the bottom-most element in the tree that encloses 'index'.
        /// </summary>
        public IMaybe<ParseNode> NodeAt(int index)
        {
            // Token positions are treated as a half-open range: a leaf with StartPos 3 and EndPos
            // 7 covers indexes 3 through 6, and index 7 belongs to whatever follows. A node that
            // starts after index can't hold it, so the search stops here.
            if (Token.StartPos <= index)
            {
                // Only a leaf can return itself; a branch always hands the search to its children,
                // so the result is the deepest covering node.
                if (Nodes.Count == 0 && Token.EndPos > index)
                    return Maybe.Just<ParseNode>(this);

                // Every child is asked in order, and Maybe.IfFirst picks from their results. A
                // leaf whose range ends at or before index reaches this line with no children to
                // ask.
                return Maybe.IfFirst(Nodes.Select((node) => node.NodeAt(index)));
            }

            // Reached when the node starts after index.
            return Maybe.Nothing<ParseNode>();
        }

        /// <summary>
        /// Child nodes.
        /// </summary>
        public List<ParseNode> Nodes
        {
            // The getter returns the live list, so adding to it changes the tree directly; an XML
            // deserializer can also fill it this way even though the property has no setter.
            get { return nodes; }
        }

        /// <summary>
        /// Excluded from XML, so text is not written out or restored by the serializer.
        /// </summary>
        [XmlIgnore]
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        
        /// <summary>
        /// The new child's Parent is set to this node, but the child is not added to Nodes here;
        /// the caller has to do that.
        /// </summary>
        public virtual ParseNode CreateNode(Token token, string text)
        {
            return new ParseNode(token, text) { Parent = this };
        }

        /// <summary>
        /// Protected, so nodes are built through CreateNode or a subclass constructor.
        /// </summary>
        protected ParseNode(Token token, string text)
        {
            Token = token;
            this.text = text;
            // Starts empty, so Nodes is never null and leaf tests such as Nodes.Count == 0 are
            // always safe.
            nodes = new List<ParseNode>();
        }
        /// <summary>
        /// Wrapper that copies index, so the caller's variable is left unchanged.
        /// </summary>
        protected object GetValue(ParseTree tree, TokenType type, int index)
        {
            return GetValue(tree, type, ref index);
        }
        /// <summary>
        /// index counts matching direct children from zero. Only children whose type equals type
        /// lower it, and the child that takes it below zero is evaluated. Because index is passed
        /// by ref, a failed search leaves it reduced by the number of matches found, and a success
        /// leaves it at -1.
        /// </summary>
        protected object GetValue(ParseTree tree, TokenType type, ref int index)
        {
            object result = null;
            // A negative index can never pick a child, so null comes back at once.
            if (index < 0)
                return result;

            foreach (ParseNode item in nodes)
            {
                if (item.Token.Type == type)
                {
                    // Example: index 1 with children A, B, A and type A. The first A lowers index
                    // to 0, B is skipped, and the second A lowers it to -1 and is evaluated.
                    index--;

                    if (index < 0)
                    {
                        // The chosen child runs its own Eval, so getting a value can recurse
                        // through the whole subtree below it.
                        result = item.Eval(tree);
                        break;
                    }
                }
            }
            // Null when fewer than index + 1 children match, or when the matched child's Eval
            // itself gives null.
            return result;
        }

        /// <summary>
        /// Sends the node to the Eval method for its token type, passing tree and paramlist through
        /// unchanged. Only the types listed get their own method; any other type, such as a
        /// terminal token, falls to the default case and yields its text.
        /// </summary>
        internal object Eval(ParseTree tree, params object[] paramlist)
        {
            object result = null;
            switch (Token.Type)
            {
                case TokenType.CONSTRAINT:
                    {
                        result = EvalCONSTRAINT(tree, paramlist);
                        break;
                    }
                case TokenType.CONSTRAINTS:
                    {
                        result = EvalCONSTRAINTS(tree, paramlist);
                        break;
                    }
                case TokenType.COMPOSITE_TYPE:
                    {
                        result = EvalCOMPOSITE_TYPE(tree, paramlist);
                        break;
                    }
                case TokenType.TYPE:
                    {
                        result = EvalTYPE(tree, paramlist);
                        break;
                    }
                case TokenType.QCOMPOSITE:
                    {
                        result = EvalQCOMPOSITE(tree, paramlist);
                        break;
                    }
                case TokenType.QTYPE:
                    {
                        result = EvalQTYPE(tree, paramlist);
                        break;
                    }
                case TokenType.QNAMED:
                    {
                        result = EvalQNAMED(tree, paramlist);
                        break;
                    }
                case TokenType.QCONSTRAINT:
                    {
                        result = EvalQCONSTRAINT(tree, paramlist);
                        break;
                    }
                case TokenType.QCONSTRAINTS:
                    {
                        result = EvalQCONSTRAINTS(tree, paramlist);
                        break;
                    }
                case TokenType.QEQUIVALENCE:
                    {
                        result = EvalQEQUIVALENCE(tree, paramlist);
                        break;
                    }
                case TokenType.GLOBAL_TYPE:
                    {
                        result = EvalGLOBAL_TYPE(tree, paramlist);
                        break;
                    }
                case TokenType.STRING:
                    {
                        result = EvalSTRING(tree, paramlist);
                        break;
                    }
                case TokenType.GLOBAL_VARIABLE_NAME:
                    {
                        result = EvalGLOBAL_VARIABLE_NAME(tree, paramlist);
                        break;
                    }
                case TokenType.TYPEOF:
                    {
                        result = EvalTYPEOF(tree, paramlist);
                        break;
                    }
                case TokenType.BOOLEAN:
                    {
                        result = EvalBOOLEAN(tree, paramlist);
                        break;
                    }
                case TokenType.DO_BLOCK_ITEM_OUTPUT:
                    {
                        result = EvalDO_BLOCK_ITEM_OUTPUT(tree, paramlist);
                        break;
                    }
                case TokenType.DO_BLOCK_ITEM:
                    {
                        result = EvalDO_BLOCK_ITEM(tree, paramlist);
                        break;
                    }
                case TokenType.DO_BLOCK:
                    {
                        result = EvalDO_BLOCK(tree, paramlist);
                        break;
                    }
                case TokenType.INVOCATION:
                    {
                        result = EvalINVOCATION(tree, paramlist);
                        break;
                    }
                case TokenType.ARGUMENT:
                    {
                        result = EvalARGUMENT(tree, paramlist);
                        break;
                    }
                case TokenType.ABSTRACTION:
                    {
                        result = EvalABSTRACTION(tree, paramlist);
                        break;
                    }
                case TokenType.ARRAY:
                    {
                        result = EvalARRAY(tree, paramlist);
                        break;
                    }
                case TokenType.VARIABLE:
                    {
                        result = EvalVARIABLE(tree, paramlist);
                        break;
                    }
                case TokenType.NAMED_TERM:
                    {
                        result = EvalNAMED_TERM(tree, paramlist);
                        break;
                    }
                case TokenType.STRUCT_MEMBER:
                    {
                        result = EvalSTRUCT_MEMBER(tree, paramlist);
                        break;
                    }
                case TokenType.CAST:
                    {
                        result = EvalCAST(tree, paramlist);
                        break;
                    }
                case TokenType.TERM:
                    {
                        result = EvalTERM(tree, paramlist);
                        break;
                    }
                case TokenType.ASSIGNMENT:
                    {
                        result = EvalASSIGNMENT(tree, paramlist);
                        break;
                    }
                case TokenType.DECLARATION:
                    {
                        result = EvalDECLARATION(tree, paramlist);
                        break;
                    }
                case TokenType.CLASS:
                    {
                        result = EvalCLASS(tree, paramlist);
                        break;
                    }
                case TokenType.TYPEDEF:
                    {
                        result = EvalTYPEDEF(tree, paramlist);
                        break;
                    }
                case TokenType.IMPLEMENT:
                    {
                        result = EvalIMPLEMENT(tree, paramlist);
                        break;
                    }
                case TokenType.ARGUMENTS:
                    {
                        result = EvalARGUMENTS(tree, paramlist);
                        break;
                    }
                case TokenType.OUTPUT:
                    {
                        result = EvalOUTPUT(tree, paramlist);
                        break;
                    }
                case TokenType.NODE_TERM:
                    {
                        result = EvalNODE_TERM(tree, paramlist);
                        break;
                    }
                // Start is the only case whose base method returns a value instead of throwing.
                case TokenType.Start:
                    {
                        result = EvalStart(tree, paramlist);
                        break;
                    }
                default:
                    {
                        // This uses Token.Text, not this node's own text field.
                        result = Token.Text;
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// This and each Eval method down to EvalNODE_TERM throw NotImplementedException unless a
        /// subclass overrides it. So Eval on a node of one of these types only works when the node
        /// came from a subclass's CreateNode that overrides the method.
        /// </summary>
        protected virtual object EvalCONSTRAINT(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalCONSTRAINTS(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalCOMPOSITE_TYPE(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalTYPE(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalQCOMPOSITE(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalQTYPE(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalQNAMED(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalQCONSTRAINT(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalQCONSTRAINTS(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalQEQUIVALENCE(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalGLOBAL_TYPE(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalSTRING(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalGLOBAL_VARIABLE_NAME(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalTYPEOF(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalBOOLEAN(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalDO_BLOCK_ITEM_OUTPUT(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalDO_BLOCK_ITEM(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalDO_BLOCK(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalINVOCATION(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }        
        protected virtual object EvalARGUMENT(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalABSTRACTION(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalARRAY(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalVARIABLE(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalNAMED_TERM(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalSTRUCT_MEMBER(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalCAST(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalTERM(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalASSIGNMENT(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalDECLARATION(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalCLASS(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalTYPEDEF(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalIMPLEMENT(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalARGUMENTS(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalOUTPUT(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        protected virtual object EvalNODE_TERM(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// When not overridden, the root evaluates to this message instead of throwing, so
        /// evaluating a whole tree with no semantics gives readable text.
        /// </summary>
        protected virtual object EvalStart(ParseTree tree, params object[] paramlist)
        {
            return "Could not interpret input; no semantics implemented.";
        }    
    }
}
