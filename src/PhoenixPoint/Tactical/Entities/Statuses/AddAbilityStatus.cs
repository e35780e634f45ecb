/*
 * Grants an ability for as long as the status is applied. OnApply adds the def's ability with this
 * status as its source and copies the saved UsesThisTurn and IsFollowup into it; OnUnapply removes
 * it. AddUseThisTurn counts each use and unapplies the status once the ability can't be used again
 * this turn.
 */
using System.Linq;
using Base.Entities.Abilities;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Defs;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
  [SerializeType(InheritCustomCreateFrom = typeof (TacStatus))]
  public class AddAbilityStatus : TacStatus
  {
    [SerializeMember]
    public int UsesThisTurn;
    [SerializeMember]
    public bool IsFollowup;

    /// <summary>
    /// Not saved; it guards removal so that a status which unapplied itself without adding the
    /// ability removes nothing.
    /// </summary>
    private bool _abilityAdded;

    public AddAbilityStatusDef AddAbilityStatusDef => this.Def<AddAbilityStatusDef>();

    public override void OnApply(StatusComponent statusComponent)
    {
      base.OnApply(statusComponent);
      // With UnapplyIfAbilityExists set, an actor that already has the ability keeps it untouched
      // and this status asks to unapply.
      if (this.AddAbilityStatusDef.UnapplyIfAbilityExists && this.TacticalActorBase.GetAbilityWithDef<TacticalAbility>(this.AddAbilityStatusDef.AbilityDef) != null)
      {
        this.RequestUnapply(statusComponent);
      }
      else
      {
        TacticalAbility ability = (TacticalAbility) this.TacticalActorBase.AddAbility((AbilityDef) this.AddAbilityStatusDef.AbilityDef, (object) this);
        this._abilityAdded = true;
        ability.UsesThisTurn = this.UsesThisTurn;
        ability.IsFollowup = this.IsFollowup;
      }
    }

    public override void OnUnapply()
    {
      base.OnUnapply();
      // Removes the ability by def, only when this status added it.
      if (!this._abilityAdded)
        return;
      this._abilityAdded = false;
      this.TacticalActorBase.RemoveAbility((AbilityDef) this.AddAbilityStatusDef.AbilityDef);
    }

    /// <summary>
    /// Calls from an ability of another def are logged and not counted. Example: for a one-use
    /// ability, the first call raises UsesThisTurn from 0 to 1, CanUseThisTurn turns false, and the
    /// status unapplies.
    /// </summary>
    public void AddUseThisTurn(TacticalAbility ability)
    {
      if (ability.TacticalAbilityDef != this.AddAbilityStatusDef.AbilityDef)
      {
        UnityEngine.Debug.LogError((object) string.Format("AddAbilityStatus called from wrong ability with def {0}!", (object) ability.TacticalAbilityDef), (UnityEngine.Object) this.AddAbilityStatusDef);
      }
      else
      {
        ++this.UsesThisTurn;
        if (ability.CanUseThisTurn)
          return;
        this.RequestUnapply(this.StatusComponent);
      }
    }
  }
}
