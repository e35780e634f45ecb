using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using UnityEngine;

namespace Base.UI
{
    /// <summary>
    /// Runs early so the DefRepository is resolved before other scripts ask for layers.
    /// </summary>
    [DefaultExecutionOrder(-97)]
    [RequireComponent(typeof(DefRepository))]
    [RequireComponent(typeof(Game))]
    public sealed class UILoader : MonoBehaviour
    {
        public readonly List<UILayer> UILayers = new List<UILayer>();

        private DefRepository _defs;

        private void Awake()
        {
            _defs = GetComponent<DefRepository>();
        }

        public void UnloadLayers()
        {
            SetLoadedLayers(Enumerable.Empty<UILayerDef>());
        }

        /// <summary>
        /// One layer per def; repeated requests return the same instance.
        /// </summary>
        public UILayer GetOrCreateLayer(UILayerDef layerDef)
        {
            var layer = UILayers.FirstOrDefault(l => l.UILayerDef == layerDef);
            if (layer == null)
            {
                layer = _defs.Instantiate<UILayer>(layerDef);
                UILayers.Add(layer);
            }
            return layer;
        }

        // for layers in the list, ensure they exist and are loaded; for ones not in the list, ensure they've been unloaded, if they'd loaded in the past
        public void SetLoadedLayers(IEnumerable<UILayerDef> layerDefs)
        {
            // Creates missing layers first, so every listed def has a layer before the load pass.
            var loaded = layerDefs.Select(layerDef => GetOrCreateLayer(layerDef)).ToList();

            // Layers are never removed from the list; unlisted ones are unloaded but kept for
            // reuse.
            foreach (var layer in UILayers)
            {
                layer.SetLoaded(loaded.Contains(layer));
            }
        }
    }
}
