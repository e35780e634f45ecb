// Stand-in of the Unity engine's TextAsset: a text file of the player's data.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset() : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            bytes = Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] content)
        {
            bytes = content;
        }

        public string text => Encoding.UTF8.GetString(bytes);

        public byte[] bytes { get; }

        public override string ToString() => text;
    }
}
