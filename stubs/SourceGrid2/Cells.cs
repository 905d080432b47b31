// Stand-in for SourceGrid2's cells (Cells.ICellVirtual, Cells.ICell, Cells.Real.Cell).
using SourceGrid2.VisualModels;

namespace SourceGrid2.Cells
{
    public interface ICellVirtual
    {
        Common VisualModel { get; set; }
    }

    public interface ICell : ICellVirtual
    {
        object Tag { get; set; }
        string DisplayText { get; }
        void Invalidate();
    }
}

namespace SourceGrid2.Cells.Real
{
    public class Cell : ICell
    {
        private Grid _grid;

        public Cell(object value, object editor, Common visualModel)
        {
            Value = value;
            VisualModel = visualModel ?? new Common(false);
        }

        public object Value { get; set; }
        public object Tag { get; set; }
        public string ToolTipText { get; set; }
        public int RowSpan { get; set; } = 1;
        public MenuCollection ContextMenuItems { get; set; }
        public Common VisualModel { get; set; }

        public string DisplayText
        {
            get { return Value == null ? string.Empty : Value.ToString(); }
        }

        public void Invalidate()
        {
            _grid?.Invalidate();
        }

        internal void BindToGrid(Grid grid)
        {
            _grid = grid;
        }
    }
}
