// Stand-in of the Unity engine's SelectionBase: makes an object the one picked in the editor's scene view; kept, no editor exists.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class SelectionBase : Attribute
    {
    }
}
