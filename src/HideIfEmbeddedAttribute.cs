/*
 * Marker property attribute with no fields or data of its own.
 */
using UnityEngine;

public class HideIfEmbeddedAttribute : PropertyAttribute
{

}
