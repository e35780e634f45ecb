/*
 * A reachable position paired with the path length to it, with helpers that compare that length
 * against an actor's move-and-act range and split the move range into numbered zones. Each
 * comparison allows a 1E-05 tolerance. GetActorActionZoneNumber walks zones upward from 1, testing
 * each with IsPositionInActionZoneRange.
 */
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using Base.Utils.Maths;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  public class MoveAbilityTargetData
  {
    public Vector3 Position;
    public float PathLength;

    public MoveAbilityTargetData()
    {
    }

    public MoveAbilityTargetData(Vector3 position, float pathLength)
    {
      this.Position = position;
      this.PathLength = pathLength;
    }

    public TacticalAbilityTarget ToTarget()
    {
      return new TacticalAbilityTarget(this.Position);
    }

    /// <summary>
    /// Uses the actor's currently selected equipment to derive the range.
    /// </summary>
    public bool IsActorInActionRange(TacticalActor actor)
    {
      return this.IsActorInActionRange(actor, actor.Equipments.SelectedEquipment);
    }

    public bool IsActorInActionRange(TacticalActor actor, Equipment equipment)
    {
      return Utl.LesserThanOrEqualTo(this.PathLength, actor.GetMaxMoveAndActRange(equipment), 1E-05f);
    }

    public bool IsActorInActionRange(TacticalActor actor, TacticalAbility ability)
    {
      return Utl.LesserThanOrEqualTo(this.PathLength, actor.GetMaxMoveAndActRange(ability), 1E-05f);
    }

    public bool IsPositionInActionZoneRange(
      float maxMoveRange,
      float maxActionPoints,
      int actionZoneNumber,
      float actionZoneDivision)
    {
      // Zone limit is maxActionPoints times the zone's fraction, minus the gap between
      // maxActionPoints and maxMoveRange. Example: 4 AP, move range 3, two zones of 0.5 give
      // limits 1 and 3.
      return Utl.LesserThanOrEqualTo(this.PathLength, maxActionPoints * actionZoneNumber * actionZoneDivision - (maxActionPoints - maxMoveRange), 1E-05f);
    }

    /// <summary>
    /// Returns 0 for a zero-length path and actionZonesCount + 1 beyond MaxMoveRange. With 4 AP,
    /// move range 3 and two zones, a 2.5 path is zone 2. A count of 0 skips the loop and returns 1.
    /// </summary>
    public int GetActorActionZoneNumber(TacticalActor actor, int actionZonesCount)
    {
      if (Utl.IsZero(this.PathLength, 1E-05f))
        return 0;
      if (!Utl.LesserThanOrEqualTo(this.PathLength, actor.MaxMoveRange, 1E-05f))
        return actionZonesCount + 1;
      float actionZoneDivision = 1f / actionZonesCount;
      for (int actionZoneNumber = 1; actionZoneNumber <= actionZonesCount; ++actionZoneNumber)
      {
        if (this.IsPositionInActionZoneRange(actor.MaxMoveRange, actor.MaxActionPoints, actionZoneNumber, actionZoneDivision))
          return actionZoneNumber;
      }
      // Fallback when no zone limit covers PathLength.
      return actionZonesCount + 1;
    }
  }
}
