using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Base.Levels.Layers
{
    /// <summary>
    /// Switches the optional layers of a level scene by tag: SetLayerTags shows each layer whose
    /// tag is among the given tags and hides every other one.
    /// </summary>
    public class SceneLayerManager : MonoBehaviour
    {
        [Serializable]
        public class SceneLayer
        {
            public string Tag;
            public GameObject Root;
        }

        public List<SceneLayer> Layers = new List<SceneLayer>();

        public void SetLayerTags(IEnumerable<string> tags)
        {
            HashSet<string> activeTags = new HashSet<string>(tags ?? Enumerable.Empty<string>());
            foreach (SceneLayer layer in Layers.Where(l => l.Root != null))
            {
                layer.Root.SetActive(activeTags.Contains(layer.Tag));
            }
        }
    }
}
