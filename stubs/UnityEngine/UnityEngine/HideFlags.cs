// Stand-in of the Unity engine's HideFlags: editor visibility and saving flags of an object; kept, not acted on.
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        NotEditable = 2,
        DontSave = 4,
        HideAndDontSave = HideInHierarchy | NotEditable | DontSave,
    }
}
