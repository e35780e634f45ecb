// Stand-in of the Unity engine's RequireComponent: components that AddComponent adds first when the GameObject lacks them.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Unity has public fields m_Type0 to m_Type2; here one internal array holds them.
        /// </summary>
        internal readonly Type[] RequiredTypes;

        public RequireComponent(Type requiredComponent)
        {
            RequiredTypes = new[] { requiredComponent };
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            RequiredTypes = new[] { requiredComponent, requiredComponent2 };
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
        {
            RequiredTypes = new[] { requiredComponent, requiredComponent2, requiredComponent3 };
        }
    }
}
