/*
 * Holds the asset data that TacticalActorViewBase reads: the UI element prefab with its world and
 * screen offsets, the names of two lights to look up in the addon hierarchy, and cursor and view
 * element settings.
 */
using Base.Defs;
using Base.Entities;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.View;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.Entities
{
    [CreateAssetMenu(fileName = "TacticalActorViewBaseDef", menuName = "Defs/Entities/TacticalActorViewBase")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class TacticalActorViewBaseDef : ViewComponentDef
    {
        public GameObject UIElementPrefab;
        /// <summary>
        /// A zero override means not set, and the matching regular offset is used instead.
        /// </summary>
        public Vector3 UIElementWorldOffsetOverride { get; set; } = Vector3.zero;
        public Vector3 UIElementScreenOffsetOverride { get; set; } = Vector3.zero;

        /// <summary>
        /// FormerlySerializedAs keeps values saved under the former healthbar field names.
        /// </summary>
        [FormerlySerializedAs("HealthbarWorldOffset")]
        public Vector3 UIElementWorldOffset = Vector3.zero;

        [FormerlySerializedAs("HealthbarScreenOffset")]
        public Vector3 UIElementScreenOffset = Vector3.zero;

        /// <summary>
        /// Looked up by name in the addon hierarchy when the actor enters play; if nothing matches,
        /// that light is simply not used.
        /// </summary>
        public string LineOfSightLightName = "Character_Radius_Point Light";
        public string UpperHighlighLightName = "Character_UpperHighlight_Light";

        public GroundMarkerType HoverUICursor;
        public GroundMarkerType FriendlySelectionUICursor;

        public ViewElementDef ViewElementDef;
    }
}
