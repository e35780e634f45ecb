/*
 * Empty definition type that BreachEntrance reads back through its BaseDef cast.
 */
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
    public class BreachEntranceDef : TacticalActorBaseDef
    {
    }
}
