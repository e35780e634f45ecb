/*
 * Death handling for structural targets, which explode at marked points rather than play a death
 * animation. For each root object, Die applies damage and an effect at every
 * StructuralTargetExplosionPoint found under it. A root with no such points gets one default-force
 * damage pass, with the death effect placed where that damage returns. After one frame,
 * PostProcessDeath hides the target and its roots and stops navmesh carving.
 */
using Base.Core;
using Base.Entities;
using Base.Entities.Effects;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  public class StructuralTargetDieAbility : DieAbility
  {
    private StructuralTargetDieAbilityDef StructuralTargetDieAbilityDef
    {
      get
      {
        return (StructuralTargetDieAbilityDef) this.BaseDef;
      }
    }

    protected override IEnumerator<NextUpdate> Die(PlayingAction action)
    {
      StructuralTarget structuralTarget = (StructuralTarget) this.Actor;
      foreach (Transform rootObject in structuralTarget.GetRootObjects())
      {
        // Records whether this root had any explosion point, so the fallback below runs only for
        // roots without one.
        bool explosionPerformed = false;
        foreach (StructuralTargetExplosionPoint explosionPoint in rootObject.GetComponentsInChildren<StructuralTargetExplosionPoint>())
        {
          EffectDef effectDef = (EffectDef) null;
          // The point's own effect wins; otherwise the ability's DeathEffect is used, and if
          // neither is set only damage is applied.
          if ((UnityEngine.Object) explosionPoint.ExplosionEffect != (UnityEngine.Object) null)
            effectDef = explosionPoint.ExplosionEffect;
          else if ((bool) (UnityEngine.Object) this.DieAbilityDef.DeathEffect)
            effectDef = (EffectDef) this.DieAbilityDef.DeathEffect;
          SphereCollider explosionSphere = explosionPoint.GetComponent<SphereCollider>();
          // The blast centre is the sphere collider's centre, offset from the point's position;
          // its radius is the blast radius.
          Vector3 position = explosionPoint.transform.position + explosionSphere.center;
          // A force of zero or less falls back to the default; for example, a point force of 0
          // with a default of 500 uses 500.
          float force = (double) explosionPoint.ExplosionForce <= 0.0 ? this.StructuralTargetDieAbilityDef.DefaultExplosionForce : explosionPoint.ExplosionForce;
          structuralTarget.ApplyDamageToRootObject(rootObject, position, explosionSphere.radius, force);
          if ((UnityEngine.Object) effectDef != (UnityEngine.Object) null)
            Effect.Apply(this.Repo, effectDef, new EffectTarget()
            {
              Position = position
            }, (object) this);
          explosionPerformed = true;
        }
        if (!explosionPerformed)
        {
          Vector3 effectPosition = structuralTarget.ApplyDamageToRootObject(rootObject, this.StructuralTargetDieAbilityDef.DefaultExplosionForce);
          if ((bool) (UnityEngine.Object) this.DieAbilityDef.DeathEffect)
            Effect.Apply(this.Repo, (EffectDef) this.DieAbilityDef.DeathEffect, new EffectTarget()
            {
              Position = effectPosition
            }, (object) this);
        }
      }
      // Waits one frame before hiding everything.
      yield return NextUpdate.NextFrame;
      this.PostProcessDeath();
    }

    public override void PostProcessDeath()
    {
      // Hides the target and its root objects and stops it carving the navmesh, so units can
      // path through where it stood.
      StructuralTarget actor = (StructuralTarget) this.Actor;
      actor.gameObject.SetActive(false);
      foreach (Transform rootObject in actor.GetRootObjects())
        rootObject.gameObject.SetActive(false);
      this.TacticalActorBase.NavigationComponent.SetShouldCarveNavMesh(false);
    }
  }
}
