/*
 * Empty definition type that ConditionalDoorway reads back through its BaseDef cast.
 */
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
    public class ConditionalDoorwayDef : TacticalActorBaseDef
    {
    }
}
