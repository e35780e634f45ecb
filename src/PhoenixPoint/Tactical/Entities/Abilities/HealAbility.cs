/*
 * Heals a chosen actor. Target selection keeps only actors that have something to restore, ordered
 * by missing health plus bleed plus poison. On activation HealTargetCrt overrides the animation
 * clips of the actor and, when there is a side animator, of the equipment, then turns the actor to
 * face the target. It waits for the "ActionHeal" animation event, heals the body parts and overall
 * health, and applies an optional extra effect. Charges are taken from the equipment only after
 * the animation ends. The heal amounts are the def values plus a bonus taken from the healer's
 * stats.
 */
using Base.Entities.Abilities;
using Base.Eventus;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Effects;
using Base.Serialization.General;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View.ViewStates;
using PhoenixPoint.Tactical.Eventus;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Base.Entities.Statuses;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  /// <summary>
  /// Class defining runtime for HealAbility.
  /// </summary>
  public class HealAbility : TacticalAbility
  {
    public HealAbilityDef HealAbilityDef
    {
      get { return (HealAbilityDef)BaseDef; }
    }

    /// <summary>
    /// The def's base amount plus the modifier that BonusHealValue computes from that same base.
    /// </summary>
    public float BodyPartHealAmount => HealAbilityDef.BodyPartHealAmount +
                                       TacticalActor.CharacterStats.BonusHealValue.CalcModValueBasedOn(
                                         HealAbilityDef.BodyPartHealAmount);

    public float GeneralHealAmount => HealAbilityDef.GeneralHealAmount +
                                      TacticalActor.CharacterStats.BonusHealValue.CalcModValueBasedOn(
                                        HealAbilityDef.GeneralHealAmount);

    private Equipment ExecutingEquipment
    {
      // Read again on each access: it uses the ability's source equipment when there is one,
      // otherwise the currently selected equipment.
      get { return GetSource<Equipment>() ?? TacticalActor.Equipments.SelectedEquipment; }
    }

    public override bool HasValidTargets
    {
      // The ability has valid targets only when at least one candidate passes the filter in
      // GetTargets.
      get { return GetTargets().Any(); }
    }

    public override void Activate(object parameter = null)
    {
      base.Activate(parameter);
      PlayAction(HealTargetCrt, parameter);
    }
    
    public override TacticalEventDef GetEventOnActivate(object parameter)
    {
      // A def event takes priority; otherwise the voice line depends on whether the actor heals
      // itself or another actor.
      if (!(parameter is TacticalAbilityTarget target))
        return base.GetEventOnActivate(parameter);

      if (HealAbilityDef.EventOnActivate != null)
        return HealAbilityDef.EventOnActivate;

      var soundEvents = SharedData.GetSharedDataFromGame().SharedSoundEvents;

      if (target.Actor == TacticalActor)
        return soundEvents.HealSelfVoice;

      return soundEvents.HealOtherVoice;
    }

    private IEnumerator<NextUpdate> HealTargetCrt(PlayingAction action)
    {
      // The parameter must be a TacticalAbilityTarget whose actor is a TacticalActor, or these
      // casts throw.
      var other = (TacticalActor) ((TacticalAbilityTarget) action.Param).Actor;

      var interactionContext =
        TacActorSimpleInteractionAnimActionDef.MakeContext(ExecutingEquipment.EquipmentDef, HealAbilityDef);
      var actorAnim =
        TacticalActor.ActorAnimActions.GetAnimAction
          <TacActorSimpleInteractionAnimActionDef>(interactionContext);
      var clip = actorAnim.GetInteractionClip(TacticalActor, other);
      // The default action clip is replaced with the interaction clip, so DoActionAnimation plays
      // the heal motion.
      TacticalActor.AnimatorOverrides[TacticalActor.ActorAnimActions.TacActorAnimActionsDef.DefaultActionClip] = clip;
      TacticalActor.AnimatorOverrides.ApplyOverrides();

      var equipment = ExecutingEquipment;
      if (equipment.SideAnimator != null)
      {
        var itemInteractionContext = TacItemSimpleInteractionAnimActionDef.MakeContext(HealAbilityDef);
        var itemAnim =
          equipment.EquipmentDef.TacticalItemAnimations.GetAnimAction
            <TacItemSimpleInteractionAnimActionDef>(equipment, itemInteractionContext);
        var itemClip = itemAnim.GetInteractionClip(TacticalActor, other);
        equipment.SideAnimatorOverrides[equipment.EquipmentDef.TacticalItemAnimations.DefaultActionClip] = itemClip;
        equipment.SideAnimatorOverrides.ApplyOverrides();
      }

      // A self-heal faces the current forward direction, so the actor does not turn.
      var targetPos = other == TacticalActor ? TacticalActor.transform.forward : other.Pos - TacticalActor.Pos;

      yield return Timing.Call(TacticalActor.TacticalNav.Face(targetPos));

      TacticalActor.TacticalActorView.ShowNotification("Ability", this);
      yield return Timing.Call(DoActionAnimation());

      // Sub-animator parameters are copied to the item's side animator once the action animation
      // is running.
      foreach (var param in actorAnim.SubAnimatorParams.Where(param => param.AnimatorHasParam(equipment.SideAnimator)))
      {
        param.SetAnimatorParam(equipment.SideAnimator);
      }

      // Healing takes effect at the "ActionHeal" event, not at the start of the animation.
      yield return Timing.Call(AnimEvents.WaitForEvent("ActionHeal"));

      // Every health slot gets BodyPartHealAmount, including slots that are already full.
      if (HealAbilityDef.HealBodyParts)
      {
        foreach (var slot in other.BodyState.GetHealthSlots())
        {
          slot.GetHealth().Add(BodyPartHealAmount);
        }
      }

      if (!Base.Utils.Maths.Utl.IsZero(GeneralHealAmount))
      {
        // Only the health actually missing is credited: with a maximum of 100, current health of
        // 90 and a heal of 25, the contribution gets 10 while the notification shows 25.
        var substrahend = Mathf.Min(other.Health.Max - other.Health, GeneralHealAmount);

        other.Health.Add(GeneralHealAmount);
        other.TacticalActorView.ShowNotification("Heal", this, GeneralHealAmount);

        TacticalActor.Contribution.AddForHealing(substrahend, other);
      }

      if (HealAbilityDef.AdditionalEffectDef != null)
      {
        var target = TacUtil.GetActorEffectTarget(other);
        // The extra effect is applied with the healer as its source.
        Effect.Apply(Repo, HealAbilityDef.AdditionalEffectDef, target, TacticalActor);
      }

      yield return Timing.Call(WaitForActionAnimationEnd());

      // Charges are taken after the animation ends; the unsigned cost is negated into a decrease.
      if (HealAbilityDef.ConsumedCharges > 0)
      {
        equipment.CommonItemData.ModifyCharges(-(int) HealAbilityDef.ConsumedCharges);
      }
    }

    /// <summary>
    /// Keeps TacticalActor targets that have a damaged body part (when HealBodyParts is set),
    /// damaged armour (when RestoresArmour is set), missing health (when GeneralHealAmount is
    /// positive), or any met effect condition. They are ranked by need: 30 missing plus 5 bleed
    /// scores 35 and comes before a score of 20.
    /// </summary>
    public override IEnumerable<TacticalAbilityTarget> GetTargets(TacticalTargetData targetData,
      TacticalActorBase sourceActor, Vector3 sourcePosition)
    {
      return base.GetTargets(targetData, sourceActor, sourcePosition)
        .Where(target => target.Actor is TacticalActor).Select(target =>
          new {target, tacActor = (TacticalActor) target.Actor}).Where(a =>
          (HealAbilityDef.HealBodyParts
           && a.tacActor.BodyState.GetHealthSlots().Any(slot => (slot as ItemSlot).GetHealth().Value <
                                                                (slot as ItemSlot).GetHealth().Max))
          || (HealAbilityDef.RestoresArmour && a.tacActor.BodyState.GetHealthSlots()
                                                 .Any(slot => (slot as ItemSlot).GetArmor().Value <
                                                              (slot as ItemSlot).GetArmor().Max))
          || (GeneralHealAmount > 0 && a.tacActor.Health.Value < a.tacActor.Health.Max)
          || HealAbilityDef.EffectConditions.Any(c => c.ConditionMet(a.tacActor))).OrderByDescending(a =>
          GetActorMissingHealth(a.tacActor) + GetActorBleedValue(a.tacActor) + GetActorPoisonValue(a.tacActor))
        .Select(a => a.target);
    }

    public override object GetValue(string key)
    {
      return HealAbilityDef.GetValue(key);
    }

    /// <summary>
    /// The fraction is dropped by the integer cast.
    /// </summary>
    private static int GetActorMissingHealth(TacticalActor actor)
    {
      return (int) (actor.Health.Max - actor.Health.Value);
    }

    /// <summary>
    /// 0 when the actor has no Bleed status.
    /// </summary>
    private static int GetActorBleedValue(TacticalActor actor)
    {
      return (int) ((actor.Status.GetStatusByName("Bleed") as BleedStatus)?.Value ?? 0);
    }

    /// <summary>
    /// 0 when the actor has no Poison status.
    /// </summary>
    private static int GetActorPoisonValue(TacticalActor actor)
    {
      return (actor.Status.GetStatusByName("Poison") as DamageOverTimeStatus)?.IntValue ?? 0;
    }
  }
}
