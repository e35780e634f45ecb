// Stand-in of the Unity engine's SerializeField: marks a private field as serialized, so Instantiate copies it.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class SerializeField : Attribute
    {
    }
}
