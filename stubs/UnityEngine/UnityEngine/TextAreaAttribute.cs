// Stand-in of the Unity engine's TextAreaAttribute: shows a string field as a text area in the editor; nothing is drawn.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class TextAreaAttribute : PropertyAttribute
    {
    }
}
