using System;
using UnityEngine;

namespace Base.UI
{
    /// <summary>
    /// Marker attribute with no data; one per field or property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class LinkableUIAsset : Attribute
    {
		
    }
}
