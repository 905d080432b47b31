using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TinyPG.Sql
{
    /// <summary>
    /// Context-dependent scanner: at each position it matches only the tokens the parser expects there, longest match wins
    /// </summary>
    public class Scanner
    {
        internal static readonly Dictionary<TokenType, string> Symbols = new Dictionary<TokenType, string>
        {
            { TokenType.EQUALS, "=" },
            { TokenType.NOTEQUALS, "<>" },
            { TokenType.SMALLER, "<" },
            { TokenType.LARGER, ">" },
            { TokenType.SMALLERTHAN, "<=" },
            { TokenType.LARGERTHAN, ">=" },
            { TokenType.LIKE, "LIKE" },
            { TokenType.AND, "AND" },
            { TokenType.OR, "OR" },
            { TokenType.BROPEN, "(" },
            { TokenType.BRCLOSE, ")" }
        };

        // quoted string with backslash escapes, or a bare literal (number, date, NULL, ...)
        private static readonly Regex ValueRegex = new Regex(@"\G(?:'(?:[^'\\]|\\.)*'|[^\s()'<>=]+)");
        // field name before the field names of the table are known
        private static readonly Regex IdentifierRegex = new Regex(@"\G(?:\[[^\]]+\]|[A-Za-z_@#][\w@#$]*)");

        internal List<string> FieldNames = new List<string>();
        internal string Input = "";
        internal int Position;

        internal void Init(string input)
        {
            Input = input ?? "";
            Position = 0;
        }

        internal bool AtEnd()
        {
            SkipWhitespace();
            return Position >= Input.Length;
        }

        /// <summary>
        /// The longest token of the expected types at the current position, or null
        /// </summary>
        internal Token LookAhead(TokenType[] expected)
        {
            SkipWhitespace();
            Token best = null;
            int bestLength = -1;
            foreach (TokenType type in expected)
            {
                int length = Match(type);
                if (length > bestLength)
                {
                    bestLength = length;
                    best = new Token { Type = type, Text = Input.Substring(Position, length) };
                }
            }
            // keywords are case-insensitive: keep them in their canonical spelling
            if (best != null && Symbols.ContainsKey(best.Type))
                best.Text = Symbols[best.Type];
            return best;
        }

        internal void Skip(Token token)
        {
            Position += token.Text.Length;
        }

        private void SkipWhitespace()
        {
            while (Position < Input.Length && char.IsWhiteSpace(Input[Position]))
                Position++;
        }

        private int Match(TokenType type)
        {
            switch (type)
            {
                case TokenType.EOF:
                    return Position == Input.Length ? 0 : -1;
                case TokenType.VALUE:
                    return MatchRegex(ValueRegex);
                case TokenType.FIELDNAME:
                    if (FieldNames.Count == 0)
                        return MatchRegex(IdentifierRegex);
                    int longest = -1;
                    foreach (string name in FieldNames)
                    {
                        longest = Math.Max(longest, MatchText(name, StringComparison.Ordinal));
                        longest = Math.Max(longest, MatchText("[" + name + "]", StringComparison.Ordinal));
                    }
                    return longest;
                default:
                    return MatchText(Symbols[type], StringComparison.OrdinalIgnoreCase);
            }
        }

        private int MatchRegex(Regex regex)
        {
            Match match = regex.Match(Input, Position);
            return match.Success && match.Length > 0 ? match.Length : -1;
        }

        private int MatchText(string text, StringComparison comparison)
        {
            if (string.IsNullOrEmpty(text) || Position + text.Length > Input.Length)
                return -1;
            return string.Compare(Input, Position, text, 0, text.Length, comparison) == 0 ? text.Length : -1;
        }
    }
}
