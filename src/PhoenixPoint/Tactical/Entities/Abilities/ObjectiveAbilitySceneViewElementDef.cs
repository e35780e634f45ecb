using Base.Defs;
using PhoenixPoint.Tactical.UI;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    /// <summary>
    /// Markers of the positions from which an objective can be used.
    /// </summary>
    [CreateAssetMenu(fileName = "ObjectiveAbilitySceneViewElementDef", menuName = "Defs/UI/ObjectiveAbilitySceneViewElementDef")]
    [DefTarget(typeof(ObjectiveAbilitySceneViewElement))]
    public class ObjectiveAbilitySceneViewElementDef : SceneViewElementDef
    {
    }
}
