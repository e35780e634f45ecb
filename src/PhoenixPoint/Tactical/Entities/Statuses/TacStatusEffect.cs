/*
 * Effect that puts a status on its target. For a simulated hit, where the damage params carry a
 * predictor, it only applies the status's damage effect def, so predictions show damage without
 * adding the status. Otherwise it finds the target's StatusComponent and applies the def's status,
 * passing the target along.
 */
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Effects;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
  public class TacStatusEffect : StatusEffect
  {
    public TacStatusEffectDef TacStatusEffectDef => (TacStatusEffectDef) this.BaseDef;

    /// <summary>
    /// A target without DamageEffect params counts as real, not simulated.
    /// </summary>
    public override bool IsSimulation(EffectTarget target) => (target.GetParam<DamageEffect.Params>()?.Predictor != null);

    protected override void OnApply(EffectTarget target)
    {
      if (this.IsSimulation(target))
      {
        DamageEffectDef damageEffectDef = this.TacStatusEffectDef.GetDamageEffectDef();
        // Status defs with no damage effect add nothing to a simulation.
        if ((UnityEngine.Object) damageEffectDef != (UnityEngine.Object) null)
          Effect.Apply(this.Repo, (EffectDef) damageEffectDef, target, this.Source);
      }
      else
      {
        StatusComponent statusComponent = (StatusComponent) null;
        // Damage receivers use their actor's status component; other targets search the GameObject
        // and its parents.
        if (target.Object is IDamageReceiver damageReceiver)
          statusComponent = damageReceiver.GetActor().Status;
        else
          statusComponent = target.GameObject.GetComponentInParent<StatusComponent>();
        if (statusComponent == null)
          return;
        // The effect's Source is passed on when set; otherwise this effect itself becomes the
        // status source.
        statusComponent.ApplyStatus(this.StatusEffectDef.StatusDef, this.Source ?? (object) this, (object) target);
      }
    }
  }
}
