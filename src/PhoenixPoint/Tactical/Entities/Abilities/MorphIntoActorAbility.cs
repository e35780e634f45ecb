/*
 * Turns the spawn ability into a morph: once the base spawn logic reports a new actor, the ability
 * waits one frame, marks the newcomer with the configured status if one is set, and destroys its
 * own actor. Its only target is the owning actor, so targeting does not depend on positions or
 * other actors.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  /// <summary>
  /// There is no longer an original actor, just the one we're switching into.
  /// </summary>
  public class MorphIntoActorAbility : SpawnActorAbility
  {
    public MorphIntoActorAbilityDef MorphIntoActorAbilityDef => (MorphIntoActorAbilityDef) this.BaseDef;

    public override bool HasValidTargets => Enumerable.Any<TacticalAbilityTarget>(GetTargets());

    protected override IEnumerator<NextUpdate> OnActorSpawned(TacticalActor spawnedActor)
    {
      yield return NextUpdate.NextFrame;
      if (MorphIntoActorAbilityDef.MorphResultStatusDef != null)
        spawnedActor.Status.ApplyStatus(MorphIntoActorAbilityDef.MorphResultStatusDef, null, null);
      // The owner is destroyed only after the status step, so the spawned actor is already set up
      // when the original leaves the level.
      ActorSpawner.DestroyActor(this.TacticalActor);
    }

    public override IEnumerable<TacticalAbilityTarget> GetTargets(
      TacticalTargetData targetData,
      TacticalActorBase sourceActor,
      Vector3 sourcePosition)
    {
      // The owner is the sole target; targetData, sourceActor and sourcePosition are ignored, so
      // this overload yields exactly one target.
      yield return new TacticalAbilityTarget(TacticalActor, AttackType.Regular);
    }
  }
}
