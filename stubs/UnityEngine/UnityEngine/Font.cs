// Stand-in of the Unity engine's Font: a plain named font asset; no glyphs are rasterised.
namespace UnityEngine
{
    public class Font : Object
    {
        public Font() { }

        public Font(string name)
        {
            this.name = name;
        }

        public int fontSize { get; set; } = 14;
        public bool dynamic => true;
        public Material material { get; set; }
        public string[] fontNames { get; set; } = new string[0];
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }
}
