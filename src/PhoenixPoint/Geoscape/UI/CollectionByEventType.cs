using System;
using System.Collections.Generic;

namespace PhoenixPoint.Geoscape.UI
{
    /// <summary>
    /// Encounter art of one site owner: backgrounds by flavour type, backgrounds by asset key and
    /// leader portraits.
    /// </summary>
    [Serializable]
    public class CollectionByEventType
    {
        public List<CollectionByEventTypeEntry> TypeEntries = new List<CollectionByEventTypeEntry>();

        public List<CollectionByEventTypeKeyEntry> KeyEntries = new List<CollectionByEventTypeKeyEntry>();

        public List<CollectionByEventTypeLeaderEntry> LeaderEntries = new List<CollectionByEventTypeLeaderEntry>();
    }
}
