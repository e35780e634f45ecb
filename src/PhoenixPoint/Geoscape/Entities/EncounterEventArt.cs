/*
 * Holds the two sprites chosen for an encounter: background and leader portrait.
 */
namespace PhoenixPoint.Geoscape.Entities
{
    public class EncounterEventArt
    {
        public UnityEngine.Sprite EventBackground;
        public UnityEngine.Sprite EventLeader;
    }
}
