using System.Collections.Generic;

namespace TinyPG.Sql
{
    public class ParseNode
    {
        public ParseNode Parent;
        public Token Token;
        public string Text;
        public readonly List<ParseNode> Nodes = new List<ParseNode>();

        protected ParseNode(Token token, string text)
        {
            Token = token;
            Text = text;
        }

        public ParseNode CreateNode(Token token, string text)
        {
            return new ParseNode(token, text) { Parent = this };
        }

        /// <summary>
        /// Deep copy of the subtree, with the same parent
        /// </summary>
        public ParseNode Clone()
        {
            ParseNode clone = new ParseNode(new Token { Type = Token.Type, Text = Token.Text }, Text) { Parent = Parent };
            foreach (ParseNode node in Nodes)
            {
                ParseNode child = node.Clone();
                child.Parent = clone;
                clone.Nodes.Add(child);
            }
            return clone;
        }

        /// <summary>
        /// Removes the separators of the given type that separate nothing: leading, trailing and repeated ones
        /// </summary>
        public void Trim(TokenType separator)
        {
            for (int i = Nodes.Count - 1; i >= 0; i--)
            {
                if (Nodes[i].Token.Type == separator &&
                    (i == 0 || i == Nodes.Count - 1 || Nodes[i - 1].Token.Type == separator))
                    Nodes.RemoveAt(i);
            }
        }

        /// <summary>
        /// Query text of the subtree: the texts of its tokens joined by spaces
        /// </summary>
        public override string ToString()
        {
            if (Nodes.Count == 0)
                return Token.Text ?? "";

            List<string> parts = new List<string>();
            foreach (ParseNode node in Nodes)
            {
                string part = node.ToString();
                if (part.Length > 0)
                    parts.Add(part);
            }
            return string.Join(" ", parts);
        }
    }
}
