/*
 * Converts between raw text and backslash-escaped text with two regex patterns, each paired with a
 * lookup table that the static constructor fills. Escaping and unescaping replace every match with
 * its table entry, and stripping reuses the escape pattern with a third table. Each pattern and
 * its table must list the same sequences, because a match with no entry throws.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LordaRio.ServiceClasses
{
    public class StringEscaper
    {
        /// <summary>
        /// Matches one character at a time: the seven control characters, backslash, double quote
        /// and NUL. Inside a character class \b means backspace, and the doubled quote is a single
        /// quote mark in a verbatim string.
        /// </summary>
        private const string _escapeRegex = @"[\a\b\f\n\r\t\v\\""\x00]";

        /// <summary>
        /// Matches a backslash followed by one code letter; it also accepts \' even though
        /// EscapeString never produces it.
        /// </summary>
        private const string _unescapeRegex = 
            @"\\[abfnrtv'\\""0]";

        private static readonly IDictionary<string, string> _escapeDict;
        private static readonly IDictionary<string, string> _unescapeDict;
        private static readonly IDictionary<string, string> _replaceDict;

        public static string EscapeString(string input)
        {
            return Regex.Replace(input, _escapeRegex,
                                 new MatchEvaluator(EscapeMatch));
        }

        /// <summary>
        /// Matches are found left to right without overlap, so a doubled backslash is consumed
        /// first: the text \\n becomes a backslash followed by n, not a newline.
        /// </summary>
        public static string UnescapeString(string input)
        {
            return Regex.Replace(input, _unescapeRegex,
                                 new MatchEvaluator(UnescapeMatch));
        }

        /// <summary>
        /// Removes control characters, NUL and backslashes; double quotes match the pattern but map
        /// to themselves, so they stay.
        /// </summary>
        public static string StripSpecialChars(string input)
        {
            return Regex.Replace(input, _escapeRegex,
                                 new MatchEvaluator(ReplaceMatch));
        }

        /// <summary>
        /// Example: 'a' gives 'a' and a single quote gives '\''. Other characters, including
        /// control characters, are not escaped.
        /// </summary>
        public static string CharLiteral(char c)
        {
            return c == '\'' ? @"'\''" : string.Format("'{0}'", c);
        }

        private static string EscapeMatch(Match m)
        {
            string match = m.ToString();
            if (_escapeDict.ContainsKey(match))
            {
                return _escapeDict[match];
            }
            // Reached only when a pattern matches something missing from its table.
            throw new NotSupportedException();
        }

        private static string UnescapeMatch(Match m)
        {
            string match = m.ToString();
            if (_unescapeDict.ContainsKey(match))
            {
                return _unescapeDict[match];
            }
            throw new NotSupportedException();
        }

        private static string ReplaceMatch(Match m)
        {
            string match = m.ToString();
            if (_replaceDict.ContainsKey(match))
            {
                return _replaceDict[match];
            }
            throw new NotSupportedException();
        }

        static StringEscaper()
        {
            _escapeDict = new Dictionary<string, string>();
            _unescapeDict = new Dictionary<string, string>();
            _replaceDict = new Dictionary<string, string>();

            // Keys are raw characters and values are two-character escapes; for example, a newline
            // becomes a backslash followed by n.
            _escapeDict.Add("\a", @"\a"); _escapeDict.Add("\b", @"\b");
            _escapeDict.Add("\f", @"\f"); _escapeDict.Add("\n", @"\n");
            _escapeDict.Add("\r", @"\r"); _escapeDict.Add("\t", @"\t");
            _escapeDict.Add("\v", @"\v"); _escapeDict.Add("\\", @"\\");
            _escapeDict.Add("\0", @"\0"); _escapeDict.Add("\"", @"\""");

            _unescapeDict.Add(@"\a", "\a"); _unescapeDict.Add(@"\b", "\b");
            _unescapeDict.Add(@"\f", "\f"); _unescapeDict.Add(@"\n", "\n");
            _unescapeDict.Add(@"\r", "\r"); _unescapeDict.Add(@"\t", "\t");
            _unescapeDict.Add(@"\v", "\v"); _unescapeDict.Add(@"\\", "\\");
            _unescapeDict.Add(@"\0", "\0"); _unescapeDict.Add(@"\""", "\"");
            _unescapeDict.Add(@"\'", "'");

            _replaceDict.Add("\a", ""); _replaceDict.Add("\b", "");
            _replaceDict.Add("\f", ""); _replaceDict.Add("\n", "");
            _replaceDict.Add("\r", ""); _replaceDict.Add("\t", "");
            _replaceDict.Add("\v", ""); _replaceDict.Add("\\", "");
            _replaceDict.Add("\0", ""); _replaceDict.Add("\"", "\"");
        }
    }
}
