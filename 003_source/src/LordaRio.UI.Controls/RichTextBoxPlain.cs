using System.Windows.Forms;
using TinyPG.Controls;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Editor of the search queries; while its autocomplete list is open the list's keys stay with the editor
    /// </summary>
    public class RichTextBoxPlain : RichTextBox
    {
        public AutoComplete AutoCompleteControl { get; set; }

        protected override bool IsInputKey(Keys keyData)
        {
            if (AutoCompleteControl != null && AutoCompleteControl.Visible)
            {
                switch (keyData)
                {
                    case Keys.Enter: case Keys.Escape: case Keys.Tab:
                    case Keys.Up: case Keys.Down: case Keys.PageUp: case Keys.PageDown:
                        return true;
                }
            }
            return base.IsInputKey(keyData);
        }
    }
}
