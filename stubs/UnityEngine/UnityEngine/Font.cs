// Stand-in of the Unity engine's Font: a plain named font asset; no glyphs are rasterised.
namespace UnityEngine
{
    public class Font : Object
    {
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
