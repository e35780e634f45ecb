using System;
using UnityEngine;

namespace PhoenixPoint.Geoscape.UI
{
    /// <summary>
    /// A background named by an asset key, which an encounter's flavour can name.
    /// </summary>
    [Serializable]
    public class CollectionByEventTypeKeyEntry
    {
        public string AssetKey;

        public Sprite Asset;
    }
}
