// Stand-in of the Unity engine's SpaceAttribute: editor spacing above a field; nothing is drawn.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class SpaceAttribute : PropertyAttribute
    {
    }
}
