/*
 * Base for steps that take a found list of path elements with its NodePath and return a processed
 * list; Init stores the def and ignores the repository.
 */
using System.Collections.Generic;
using Base.Defs;

namespace Base.Levels.Nav.Tiled {
  public abstract class NodePathProcessor : Defineable {
    public BaseDef BaseDef { get; set; }
    public NodePathProcessorDef NodePathProcessorDef => this.Def<NodePathProcessorDef>();

    public void Init(BaseDef def, DefRepository repo) {
      BaseDef = def;
    }

    public abstract List<Pathfinder<GraphNode>.PathElement> ProcessPath(
        NodePath nodePath,
        List<Pathfinder<GraphNode>.PathElement> pathTiles);
  }
}
