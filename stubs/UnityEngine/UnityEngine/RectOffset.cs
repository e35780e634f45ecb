// Stand-in of the Unity engine's RectOffset: the four insets (padding or border) of a rectangle.
using System;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }

        public override string ToString() => "RectOffset (l:" + left + " r:" + right + " t:" + top + " b:" + bottom + ")";
    }
}
