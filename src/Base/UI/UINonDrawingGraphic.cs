/*
 * A Graphic that renders an empty mesh and skips material and vertex rebuilds, while keeping its
 * rect and raycast role.
 */
using UnityEngine.UI;

namespace Base.UI
{
    public class UINonDrawingGraphic : MaskableGraphic
    {
        public override void SetMaterialDirty() { }

        public override void SetVerticesDirty() { }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }
}
