// Stand-in of the Unity engine's CreateAssetMenuAttribute: the editor menu entry that creates an asset of a ScriptableObject type; kept, no menu exists.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }

        public string fileName { get; set; }

        public int order { get; set; }
    }
}
