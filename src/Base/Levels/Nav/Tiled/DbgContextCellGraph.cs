using Base.Utils.Dbg;

namespace Base.Levels.Nav.Tiled
{
    /// <summary>
    /// Debug drawing switches for a cell graph, with the rays cast while it is generated.
    /// </summary>
    public class DbgContextCellGraph : DbgContextNodeGraph
    {
        [DbgContextField]
        public bool GenerationRays;
        [DbgContextField]
        public bool DrawCellDirections;

        public DbgContextCellGraph(DbgContext parent, string name, bool enableDraw = false) : base(parent, name, enableDraw)
        {
        }
    }
}
