/*
 * Serializable pairing of a faction definition with the sprite used as encounter art for that
 * faction.
 */
using PhoenixPoint.Geoscape.Levels;
using System;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    [Serializable]
    public class EncounterPerFactionArt
    {
        public GeoFactionDef Faction;

        public UnityEngine.Sprite EncounterArt;

        public EncounterPerFactionArt()
        {
        }
    }
}
