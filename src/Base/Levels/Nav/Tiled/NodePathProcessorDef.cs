/*
 * Definition type for path processors, as listed in NodeGraphBuilderDef.PathProcessors.
 */
using Base.Defs;

namespace Base.Levels.Nav.Tiled {
  public class NodePathProcessorDef : BaseDef {
  }
}
