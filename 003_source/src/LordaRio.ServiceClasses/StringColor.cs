using System.Drawing;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Piece of a parsed message and its colour.
    /// </summary>
    public class StringColor
    {
        public string Text { get; set; }

        public Color TextColor { get; set; }

        public bool ColorSet { get; set; }
    }
}
