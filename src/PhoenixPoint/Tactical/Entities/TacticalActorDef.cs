/*
 * Extends the base actor definition with status effects, will and body-part statuses, endurance
 * multipliers and behaviour flags. OnEnable makes sure StatusEffects is never null,
 * CreateInstanceData returns the richer TacActorInstanceData, and ValidateObject adds a check that
 * a substance type is set.
 */
using System.Collections.Generic;
using Base.Defs;
using Base.Entities;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.Entities
{
  [CreateAssetMenu(fileName = "TacticalActorDef", menuName = "Defs/Entities/TacticalActor")]
  [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
  public class TacticalActorDef : TacticalActorBaseDef
  {
    public List<StatusDef> StatusEffects;

    /// <summary>
    /// Assets saved under the old field name BelowZeroWillPoints still load into this field.
    /// </summary>
    [FormerlySerializedAs("BelowZeroWillPoints")]
    public TacStatusDef BelowZeroWillPointsStatus;

    public TacStatusDef ZeroBodyPartHealthStatus;

    public float WillPointsOverchargeCapacityMultiplier = 1f;

    public float EnduranceToThrowMultiplier = 1f;
    public float EnduranceToCarryWeightMultiplier = 1f;

    public bool ShouldStopMovingOnActorSpotted = true;

    public bool ConsiderForGameEnd = true;

    public bool UseFirstPersonShootingLayout;

    protected void OnEnable()
    {
      base.OnEnable();
      // An asset saved without this list would leave it null, so an empty list is created and code
      // reading StatusEffects gets an empty list instead of null.
      if (StatusEffects == null)
      {
        StatusEffects = new List<StatusDef>();
      }
    }

    public override ActorInstanceData CreateInstanceData()
    {
      return (ActorInstanceData)new TacActorInstanceData();
    }

    public override void ValidateObject()
    {
      base.ValidateObject();
      // This only logs an error against this asset; validation goes on and the def is still used.
      if (SubstanceTypeTag == null)
      {
        Debug.LogError(("Actor " + name + " has SubstanceType is missing a substance type! We don't support ghosts!"), this);
      }
    }

  }
}
