// Stand-in of the Unity engine's TextGenerator: lays a text out as fixed-size character cells, four vertices a
// character (top left, top right, bottom right, bottom left), lines going down from the origin.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class TextGenerator
    {
        private readonly List<UIVertex> _verts = new List<UIVertex>();

        public IList<UIVertex> verts => _verts;

        internal void Populate(string text, float advance, float lineHeight)
        {
            _verts.Clear();
            float x = 0f;
            float y = 0f;
            foreach (char c in text)
            {
                _verts.Add(new UIVertex { position = new Vector3(x, y, 0f) });
                _verts.Add(new UIVertex { position = new Vector3(x + advance, y, 0f) });
                _verts.Add(new UIVertex { position = new Vector3(x + advance, y - lineHeight, 0f) });
                _verts.Add(new UIVertex { position = new Vector3(x, y - lineHeight, 0f) });
                if (c == '\n')
                {
                    x = 0f;
                    y -= lineHeight;
                }
                else
                {
                    x += advance;
                }
            }
        }
    }
}
