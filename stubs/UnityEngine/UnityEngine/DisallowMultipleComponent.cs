// Stand-in of the Unity engine's DisallowMultipleComponent: AddComponent refuses a second component of a type that has it.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }
}
