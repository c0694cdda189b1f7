using System;
using System.Collections.Generic;
using System.Linq;

namespace TreeLanguage.Parsing
{
    public class ArithmeticParser
    {
        IOperatorToken CurrentOperator => CastCurrentToken<IOperatorToken>("Expected an operator.");
        INumberToken CurrentNumber => CastCurrentToken<INumberToken>("Expected a term.");

        IEnumerator<IToken> _Reader;
        IToken _CurrentToken;
        
        //states
        bool Done => (_CurrentToken == null);

        void MoveNext()
        {
            //we should run out eventually, which will just result in a null from here
            _CurrentToken = (_Reader.MoveNext()) ? (_Reader.Current) : (null);
        }

        T CastCurrentToken<T>(string error) where T : class
        {
            if (Done || !(_CurrentToken is T current))
                throw new Exception(error);

            return current;
        }

        /// <summary>
        /// This is precedence climbing. The strict &gt; sends an operator of equal precedence back
        /// to the caller, so 1-2-3 groups as ((1-2)-3). An empty token stream throws "Expected a
        /// term."
        /// </summary>
        INode GetRightNode(int precedence)
        {
            //move to next token
            MoveNext();
            //the first should be a number, we will start by defaulting to it. (maybe assert? meh.)
            INode left = new NumberNode(CurrentNumber);
            MoveNext();

            //lets check the validity of this further
            //It would be simpler if we could just peek instead of having to verify it is an operator...
            while (!Done && CurrentOperator.Precedence > precedence)
            {
                //collections of operations successions of operations, with some hierarchy
                left = new OperationNode(CurrentOperator, left, GetRightNode(CurrentOperator.Precedence));
            }

            return left;
        }

        /// <summary>
        /// Starting at -1 means an operator with precedence -1 or below ends the loop, and any
        /// tokens after it are left unread.
        /// </summary>
        public INode Parse(IEnumerable<IToken> tokens)
        {
            using (_Reader = tokens.GetEnumerator())
                return GetRightNode(-1);
        }
    }
}
