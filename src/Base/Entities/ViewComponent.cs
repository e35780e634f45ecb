/*
 * Gives a behaviour typed access to its view def.
 */
using Base.Defs;

namespace Base.Entities
{
    public class ViewComponent : DefineableBehavior
    {
        public ViewComponentDef ViewComponentDef => this.Def<ViewComponentDef>();
    }
}
