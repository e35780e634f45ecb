/*
 * An ability that always reports valid targets and exposes, through GetImmuneToStatusDef, the
 * status its def names for immunity.
 */
using Base.Defs;
using Base.Entities.Abilities;
using Base.Entities.Statuses;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  public class StatusImmunityAbility : TacticalAbility
  {
    public StatusImmunityAbilityDef StatusImmunityAbilityDef
    {
      get
      {
        return this.Def<StatusImmunityAbilityDef>();
      }
    }

    public override bool HasValidTargets
    {
      get
      {
        return true;
      }
    }

    public StatusDef GetImmuneToStatusDef()
    {
      return this.StatusImmunityAbilityDef.StatusDef;
    }
  }
}
