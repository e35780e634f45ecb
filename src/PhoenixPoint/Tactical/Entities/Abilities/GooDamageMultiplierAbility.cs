/*
 * Adds an incoming damage multiplier to the nav-area ability. For the single damage type named in
 * its def, GetMultiplier returns the def's Multiplier whatever the source and target are.
 */
using Base.Defs;
using Base.Entities.Abilities;
using Base.Serialization.General;
using Base.Entities;
using UnityEngine;
using UnityEngine.Events;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.Equipments;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  /// <summary>
  /// Class defining runtime for GooDamageMultiplierAbility.
  /// </summary>
  public class GooDamageMultiplierAbility : AddNavAreasAbility, IDamageMultiplier
  {
    public GooDamageMultiplierAbilityDef GooDamageMultiplierAbilityDef
    {
      // A direct cast, so a BaseDef of any other type throws here.
      get { return (GooDamageMultiplierAbilityDef)BaseDef; }
    }

    /// <summary>
    /// This type of ability always has valid targets.
    /// </summary>
    public override bool HasValidTargets
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Incoming means the multiplier applies to damage this actor receives.
    /// </summary>
    public DamageMultiplierType MultiplierType => DamageMultiplierType.Incoming;

    public bool AffectsDamageType(DamageTypeBaseEffectDef damageType)
    {
      // Matches only that exact def instance; no other damage type is affected.
      return GooDamageMultiplierAbilityDef.DamageTypeDef == damageType;
    }

    public float GetMultiplier(object source, IDamageReceiver target)
    {
      return GooDamageMultiplierAbilityDef.Multiplier;
    }
  }
}
