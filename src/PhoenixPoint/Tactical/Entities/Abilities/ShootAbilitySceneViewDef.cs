using Base.Defs;
using PhoenixPoint.Tactical.UI;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    /// <summary>
    /// Shooting markers, with other hover and line markers for a target that cannot be hit.
    /// </summary>
    [CreateAssetMenu(fileName = "ShootAbilitySceneViewDef", menuName = "Defs/UI/ShootAbilitySceneViewDef")]
    [DefTarget(typeof(ShootAbilitySceneViewElement))]
    public class ShootAbilitySceneViewDef : SceneViewElementDef
    {
        public GroundMarkerType HoverMarkerInvalidTarget;
        public GroundMarkerType LineToCursorInvalidTarget;
    }
}
