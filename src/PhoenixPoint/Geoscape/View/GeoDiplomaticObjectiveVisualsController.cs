/*
 * Sets a renderer's material to match the faction a diplomatic objective involves, found by the
 * faction's def in FactionToVisualsMapping.
 */
using PhoenixPoint.Geoscape.Levels;
using System;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View
{
    public class GeoDiplomaticObjectiveVisualsController : MonoBehaviour
    {
        [Serializable()]
        public class FactionToVisuals
        {
            public GeoFactionDef FactionDef;
            public Material Material;
            public Sprite Marker;
        }
        public Renderer Renderer;

        public FactionToVisuals[] FactionToVisualsMapping;

        public void SetDiplomaticObjective(GeoFaction withFaction)
        {
            // First throws InvalidOperationException when no mapping entry matches the faction's
            // def.
            FactionToVisuals visuals = FactionToVisualsMapping.First(fv => fv.FactionDef == withFaction.Def);
            Renderer.material = visuals.Material;
        }
    }
}
