using System;
using UnityEngine;

namespace PhoenixPoint.Geoscape.UI
{
    /// <summary>
    /// The portrait of the leader that an encounter names by key.
    /// </summary>
    [Serializable]
    public class CollectionByEventTypeLeaderEntry
    {
        public string LeaderKey;

        public Sprite LeaderImage;
    }
}
