using Base.Defs;
using PhoenixPoint.Tactical.UI;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    /// <summary>
    /// Movement markers: how many action point zones are drawn, and whether they are drawn while hovering an actor.
    /// </summary>
    [CreateAssetMenu(fileName = "MoveAbilitySceneViewDef", menuName = "Defs/UI/MoveAbilitySceneViewDef")]
    [DefTarget(typeof(MoveAbilitySceneViewElement))]
    public class MoveAbilitySceneViewDef : SceneViewElementDef
    {
        public int ActionZonesCount;
        public bool DrawActionMovementOnHoveringActor;
    }
}
