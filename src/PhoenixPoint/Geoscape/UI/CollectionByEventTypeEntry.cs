using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Geoscape.UI
{
    /// <summary>
    /// The backgrounds of one flavour type, of which one is picked at random.
    /// </summary>
    [Serializable]
    public class CollectionByEventTypeEntry
    {
        public EncounterFlavorType Flavor;

        public List<Sprite> Collection = new List<Sprite>();
    }
}
