// Stand-in of the Unity engine's FormerlySerializedAs: the old name of a renamed serialized field; kept, no saved data is read here.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
            this.oldName = oldName;
        }

        public string oldName { get; }
    }
}
