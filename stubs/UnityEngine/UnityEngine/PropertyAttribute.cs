// Stand-in of the Unity engine's PropertyAttribute: the base of the attributes that change how the editor shows a field; nothing draws here.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }
}
