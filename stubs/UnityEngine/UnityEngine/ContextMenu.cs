// Stand-in of the Unity engine's ContextMenu: an editor context menu command of a script; kept, no menu exists.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public readonly string menuItem;

        public ContextMenu(string itemName)
        {
            menuItem = itemName;
        }
    }
}
