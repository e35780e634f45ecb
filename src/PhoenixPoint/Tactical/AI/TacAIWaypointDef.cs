/*
 * Definition asset for TacAIWaypoint actors, with no fields of its own.
 */
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI
{
    [CreateAssetMenu(fileName = "TacAIWaypointDef", menuName = "Defs/AI/TacAIWaypointDef")]
    public class TacAIWaypointDef : TacticalActorBaseDef
    {
    }
}
