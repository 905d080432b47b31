using System.Collections.Generic;

namespace TinyPG.Sql
{
    /// <summary>
    /// Recursive-descent parser of the WHERE part of the SQL search:
    ///   Start       := OrExpr EOF
    ///   OrExpr      := AndExpr (OR AndExpr)*
    ///   AndExpr     := CompareExpr (AND CompareExpr)*
    ///   CompareExpr := FIELDNAME (EQUALS|NOTEQUALS|SMALLER|LARGER|SMALLERTHAN|LARGERTHAN|LIKE) VALUE
    ///                | BROPEN OrExpr BRCLOSE
    /// </summary>
    public class Parser
    {
        private static readonly TokenType[] CompareOperators =
        {
            TokenType.EQUALS, TokenType.NOTEQUALS, TokenType.SMALLER, TokenType.LARGER,
            TokenType.SMALLERTHAN, TokenType.LARGERTHAN, TokenType.LIKE
        };

        private readonly Scanner _scanner;
        private ParseTree _tree;

        // GetNextTokens mode: parsing stops where the input ends
        private bool _completing;
        // the tokens expected where parsing stopped
        private TokenType[] _expected;
        // the tokens expected at the position of the last look-ahead, and the last accepted token
        private int _lookPosition;
        private TokenType[] _lookExpected;
        private TokenType[] _lastExpected;
        private Token _lastToken;

        /// <summary>
        /// Main token type expected after the text given to GetNextTokens
        /// </summary>
        public TokenType NextTokenType { get; private set; }

        public Parser(Scanner scanner)
        {
            _scanner = scanner;
        }

        /// <summary>
        /// FIELDNAME matches the longest of these names (optionally in [brackets])
        /// </summary>
        public void UpdateScannerRules(List<string> fieldNames)
        {
            _scanner.FieldNames = new List<string>(fieldNames);
        }

        public ParseTree Parse(string input)
        {
            _completing = false;
            return ParseStart(input);
        }

        /// <summary>
        /// Words that may follow the text before the caret. A last token not closed by a space
        /// is the word being typed: the words that may stand in its place are returned.
        /// </summary>
        public List<string> GetNextTokens(string textBeforeCaret)
        {
            string text = textBeforeCaret ?? "";
            _completing = true;
            _lastToken = null;
            ParseTree tree = ParseStart(text);
            _completing = false;

            TokenType[] expected = _expected;
            if (tree.Errors.Count == 0 && _lastToken != null && !char.IsWhiteSpace(text[text.Length - 1]) && !IsClosed(_lastToken))
                expected = _lastExpected;

            NextTokenType = expected[0];
            List<string> words = new List<string>();
            foreach (TokenType type in expected)
            {
                if (type == TokenType.FIELDNAME)
                    words.AddRange(_scanner.FieldNames);
                else if (type != TokenType.BROPEN && Scanner.Symbols.ContainsKey(type))
                    words.Add(Scanner.Symbols[type]);
            }
            return words;
        }

        private static bool IsClosed(Token token)
        {
            return token.Type == TokenType.EQUALS || token.Type == TokenType.NOTEQUALS ||
                   token.Type == TokenType.SMALLERTHAN || token.Type == TokenType.LARGERTHAN ||
                   "()]'".IndexOf(token.Text[token.Text.Length - 1]) >= 0;
        }

        private ParseTree ParseStart(string input)
        {
            _scanner.Init(input);
            _tree = new ParseTree();
            _expected = null;
            _lookPosition = -1;
            ParseNode node = AddNode(_tree, TokenType.Start);
            if (ParseOrExpr(node, 0))
                Expect(node, TokenType.EOF);
            return _tree;
        }

        private bool ParseOrExpr(ParseNode parent, int depth)
        {
            ParseNode node = AddNode(parent, TokenType.OrExpr);
            if (!ParseAndExpr(node, depth))
                return false;
            Token token;
            while ((token = LookAhead(TokenType.OR, End(depth))) != null && token.Type == TokenType.OR)
            {
                Accept(node, token);
                if (!ParseAndExpr(node, depth))
                    return false;
            }
            return token != null;
        }

        private bool ParseAndExpr(ParseNode parent, int depth)
        {
            ParseNode node = AddNode(parent, TokenType.AndExpr);
            if (!ParseCompareExpr(node, depth))
                return false;
            Token token;
            while ((token = LookAhead(TokenType.AND, TokenType.OR, End(depth))) != null && token.Type == TokenType.AND)
            {
                Accept(node, token);
                if (!ParseCompareExpr(node, depth))
                    return false;
            }
            return token != null;
        }

        private bool ParseCompareExpr(ParseNode parent, int depth)
        {
            ParseNode node = AddNode(parent, TokenType.CompareExpr);
            if (!Expect(node, TokenType.FIELDNAME, TokenType.BROPEN))
                return false;
            if (node.Nodes[0].Token.Type == TokenType.BROPEN)
                return ParseOrExpr(node, depth + 1) && Expect(node, TokenType.BRCLOSE);
            return Expect(node, CompareOperators) && Expect(node, TokenType.VALUE);
        }

        private static TokenType End(int depth)
        {
            return depth > 0 ? TokenType.BRCLOSE : TokenType.EOF;
        }

        private static ParseNode AddNode(ParseNode parent, TokenType type)
        {
            ParseNode node = parent.CreateNode(new Token { Type = type }, type.ToString());
            parent.Nodes.Add(node);
            return node;
        }

        private bool Expect(ParseNode node, params TokenType[] expected)
        {
            Token token = LookAhead(expected);
            if (token == null)
                return false;
            Accept(node, token);
            return true;
        }

        private Token LookAhead(params TokenType[] expected)
        {
            bool atEnd = _scanner.AtEnd();
            if (_scanner.Position != _lookPosition)
            {
                _lookPosition = _scanner.Position;
                _lookExpected = expected;
            }
            if (_completing && atEnd)
            {
                _expected = _lookExpected;
                return null;
            }
            Token token = _scanner.LookAhead(expected);
            if (token == null)
            {
                _expected = _lookExpected;
                string found = atEnd ? "end of query" : "'" + _scanner.Input.Substring(_scanner.Position) + "'";
                _tree.Errors.Add(new ParseError(string.Format("Unexpected {0} at {1}, expected {2}",
                    found, _scanner.Position, string.Join(", ", expected)), _scanner.Position));
            }
            return token;
        }

        private void Accept(ParseNode node, Token token)
        {
            node.Nodes.Add(node.CreateNode(token, token.Text));
            _lastToken = token;
            _lastExpected = _lookExpected;
            _scanner.Skip(token);
        }
    }
}
