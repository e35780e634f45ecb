using System;
using UnityEngine;

namespace Base.UI
{
    /// <summary>
    /// Marks a field or property that the UI prefab links; one per field or property. A field
    /// that is not Required may stay unlinked.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class LinkableUIAsset : Attribute
    {
        public readonly bool Required = true;

        public LinkableUIAsset()
        {
        }

        public LinkableUIAsset(bool required)
        {
            Required = required;
        }
    }
}
