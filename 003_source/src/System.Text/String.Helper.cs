/*
 * Small string helpers: character reversal, indented two-column lines built from four-space indent
 * units, and an AddComment pair that returns an empty string for any input.
 */
namespace System.Text
{
    public static class Helper
    {
        /// <summary>
        /// Reverses UTF-16 code units one by one, so surrogate pairs come out in reversed order.
        /// </summary>
        public static string Reverse(string text)
        {
            var charArray = new char[text.Length];
            for (int i = text.Length-1, j=0; i >= 0; i--, j++)
            {
                charArray[j] = text[i];
            }
            return new string(charArray);
        }

        public static string Outline(string text1, int indent1, string text2, int indent2)
        {
            string temp = Indent(indent1);
            temp += text1;
            // Pads to column (indent2 * 4) mod 256: indent1 1, text1 "Id" and indent2 5 give "
            // Id" padded to 20 characters before text2. Longer text is not cut, and a negative
            // indent2 makes the width negative, so PadRight throws ArgumentOutOfRangeException.
            temp = temp.PadRight((indent2 * 4) % 256, ' ');
            temp += text2;
            return temp;
        }

        public static string Indent(int indentcount)
        {
            string temp = "";
            for (int i = 0; i < indentcount; i++)
                temp += "    ";
            return temp;
        }

        public static string AddComment(string comment)
        {
            return AddComment("//", comment);
        }

        public static string AddComment(string commenter, string comment)
        {
            return "";
        }
    }
}
