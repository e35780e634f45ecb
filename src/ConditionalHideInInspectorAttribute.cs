/*
 * Property attribute holding another property's name, a comparison value, an inversion flag and a
 * float tolerance; compareValue defaults to null.
 */
using UnityEngine;

public class ConditionalHideInInspectorAttribute : PropertyAttribute
{
    public string PropertyName;

    public object CompareValue;

    public bool Inverse;

    public float Epsilon = 0.00001f;

    public ConditionalHideInInspectorAttribute(string propertyName, object compareValue = null)
    {
        PropertyName = propertyName;
        CompareValue = compareValue;
    }
}
