// Stand-in of the Unity engine's VertexHelper: the vertices a Graphic builds for its mesh.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        private readonly List<UIVertex> _vertices = new List<UIVertex>();

        public int currentVertCount => _vertices.Count;

        public void Clear()
        {
            _vertices.Clear();
        }
    }
}
