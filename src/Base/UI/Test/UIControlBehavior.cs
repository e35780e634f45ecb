/*
 * Component holding a module definitions path and an array of UILayerDef entries, as public fields
 * Unity can set in the inspector.
 */
using Base.View;
using UnityEngine;

namespace Base.UI.Test
{
    public class UIControlBehavior : MonoBehaviour
    {
        public string ModuleDefsPath;
        public UILayerDef[] LayerDefs;
    }
}
