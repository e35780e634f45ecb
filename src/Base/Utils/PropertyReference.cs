/*
 * Holds a path as a list of steps, each pairing a target object with a reflected member and an
 * index value; the path is empty when it has no steps.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Base.Utils
{
    public class PropertyReference
    {
        public object Target;
        public MemberInfo Member;
        public object Index;
    }

    public class PropertyPathReference
    {
        public List<PropertyReference> Properties = new List<PropertyReference>();

        public void Clear()
        {
            Properties.Clear();
        }

        public bool IsEmpty => Properties.Count == 0;
    }
}
