using Base.Defs;
using PhoenixPoint.Tactical.UI.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    /// <summary>
    /// Markers of a cone attack, with the same valid and invalid target markers as shooting.
    /// </summary>
    [CreateAssetMenu(fileName = "ConeAbilitySceneViewElementDef", menuName = "Defs/UI/ConeAbilitySceneViewElementDef")]
    [DefTarget(typeof(ConeAbilitySceneViewElement))]
    public class ConeAbilitySceneViewElementDef : ShootAbilitySceneViewDef
    {
    }
}
