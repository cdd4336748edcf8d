/*
 * Holds a fixed title together with a Cell value that names the grid's cell type.
 */
namespace Synorix.NesTracker.Data
{
    class GridDefinition
    {
        public readonly string Title;
        public readonly Cell CellType;

        public GridDefinition(string title, Cell cellType)
        {
            this.Title = title;
            this.CellType = cellType;
        }
    }
}
