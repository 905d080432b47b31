// Stand-in for SourceGrid2's grid selection: the selected cell positions.
using System.Collections.Generic;
using System.Linq;
using SourceGrid2.Cells;

namespace SourceGrid2
{
    public class Selection
    {
        private readonly Grid _grid;
        private readonly List<Position> _positions = new List<Position>();

        internal Selection(Grid grid)
        {
            _grid = grid;
        }

        public int Count
        {
            get { return _positions.Count; }
        }

        public int[] SelectedRows
        {
            get { return _positions.Select(p => p.Row).Distinct().OrderBy(r => r).ToArray(); }
        }

        public bool Contains(Position position)
        {
            return position != null && _positions.Contains(position);
        }

        public void Add(Position position)
        {
            if (position != null && !Contains(position) && _grid.IsValid(position))
            {
                _positions.Add(position);
                _grid.Invalidate();
            }
        }

        public void Clear()
        {
            _positions.Clear();
            _grid.Invalidate();
        }

        public ICellVirtual[] GetCells()
        {
            return _positions.Select(p => (ICellVirtual)_grid[p.Row, p.Column]).Where(c => c != null).ToArray();
        }

        internal void Trim()
        {
            _positions.RemoveAll(p => !_grid.IsValid(p));
        }
    }
}
