using System;
using LordaRio.UI.Controls;
using TinyPG.Sql;

namespace TinyPG.Controls
{
    /// <summary>
    /// Popup for the SQL search editor: the list is filled by SqlSearchController.UpdateSqlAutoComplete from Parser.GetNextTokens
    /// </summary>
    public class SqlAutoComplete : AutoComplete
    {
        /// <summary>
        /// True while the popup itself changes the editor's text: the editor's SelectionChanged handlers skip the update then
        /// </summary>
        public bool SuspendEditorSelectionChanged { get; private set; }

        public TokenType NextTokenType { get; set; }

        public SqlAutoComplete(RichTextBoxPlain editor) : base(editor)
        {
        }

        /// <summary>
        /// A field or an operator is expected: the query cannot end here, so the list opens before anything is typed
        /// </summary>
        protected override bool ShowOnEmptyWord
        {
            get { return NextTokenType == TokenType.FIELDNAME || NextTokenType == TokenType.EQUALS; }
        }

        /// <summary>
        /// The longest end of the text that begins a word of the list; tokens need no spaces between them
        /// and field names may contain spaces
        /// </summary>
        protected override string CurrentWord()
        {
            string text = TextBeforeCaret();
            int longest = 0;
            foreach (object item in WordList.Items)
                longest = Math.Max(longest, item.ToString().Length);
            for (int length = Math.Min(longest, text.Length); length > 0; length--)
            {
                string word = text.Substring(text.Length - length);
                if (FindItem(word) >= 0)
                    return word;
            }
            return text.Length > 0 && char.IsLetterOrDigit(text[text.Length - 1]) ? null : "";
        }

        protected override void InsertSelectedWord()
        {
            SuspendEditorSelectionChanged = true;
            try
            {
                base.InsertSelectedWord();
            }
            finally
            {
                SuspendEditorSelectionChanged = false;
            }
        }
    }
}
