// Stand-in of the Unity engine's ExecuteInEditMode: lets a script run in the editor; there is no editor here, so it changes nothing.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
