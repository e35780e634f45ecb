using Base.Defs;
using PhoenixPoint.Tactical.UI;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    /// <summary>
    /// Marker of an area around the actor; its radius comes from the origin or the target data, as UseOriginData selects.
    /// </summary>
    [CreateAssetMenu(fileName = "AreaOfEffectAbilitySceneViewDef", menuName = "Defs/UI/AreaOfEffectAbilitySceneViewDef")]
    [DefTarget(typeof(AreaOfEffectAbilitySceneViewElement))]
    public class AreaOfEffectAbilitySceneViewDef : SceneViewElementDef
    {
        public GroundMarkerType TargetRadiusMarker;
        public bool UseOriginData;
    }
}
