// Stand-in of the engine maker's post-processing stack (UnityEngine.Rendering.PostProcessing PostProcessLayer): the camera's post-processing layer, keeping its fog settings.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessLayer : MonoBehaviour
    {
        public Fog fog = new Fog();

        [Serializable]
        public sealed class Fog
        {
            public bool enabled = true;
            public bool excludeSkybox = true;
        }
    }
}
