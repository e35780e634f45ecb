// Stand-in of the Unity engine's ExecuteAlways: lets a script run in the editor too; there is no editor here, so it changes nothing.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class ExecuteAlways : Attribute
    {
    }
}
