using UnityEngine;

namespace Base.Utils.PropertyAttributes
{
    /// <summary>
    /// Shows a flags enum field in the inspector as a mask of its values; the field itself keeps
    /// the combined value.
    /// </summary>
    public class EnumMaskAttribute : PropertyAttribute
    {
    }
}
