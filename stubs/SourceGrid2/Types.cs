// Stand-in for SourceGrid2's small types (Position, RectangleBorder, MenuCollection, enums, event args).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SourceGrid2.Cells;

namespace SourceGrid2
{
    public class Position
    {
        public Position(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; }
        public int Column { get; }

        public override bool Equals(object obj)
        {
            Position other = obj as Position;
            return other != null && other.Row == Row && other.Column == Column;
        }

        public override int GetHashCode()
        {
            return Row * 397 ^ Column;
        }
    }

    public struct RectangleBorder
    {
        public static readonly RectangleBorder NoBorder = new RectangleBorder(Color.Empty, 0);

        public RectangleBorder(Color color, int width)
        {
            Color = color;
            Width = width;
        }

        public Color Color { get; }
        public int Width { get; }
    }

    public class MenuCollection : List<MenuItem>
    {
    }

    public class RowInfoCollection
    {
        internal RowInfoCollection(Grid grid)
        {
            Grid = grid;
        }

        public Grid Grid { get; }
    }

    [Flags]
    public enum ContextMenuStyle
    {
        None = 0,
        CellContextMenu = 1
    }

    public enum FocusStyle
    {
        None = 0
    }

    [Flags]
    public enum GridSpecialKeys
    {
        None = 0,
        Ctrl_C = 1,
        Arrows = 2,
        Enter = 4
    }

    public class PositionCancelEventArgs : CancelEventArgs
    {
        public PositionCancelEventArgs(Position position, ICellVirtual cell)
        {
            Position = position;
            Cell = cell;
        }

        public Position Position { get; }
        public ICellVirtual Cell { get; }
    }

    public class ScrollPositionChangedEventArgs : EventArgs
    {
        public ScrollPositionChangedEventArgs(int newValue, int oldValue)
        {
            NewValue = newValue;
            OldValue = oldValue;
        }

        public int NewValue { get; }
        public int OldValue { get; }
    }
}
