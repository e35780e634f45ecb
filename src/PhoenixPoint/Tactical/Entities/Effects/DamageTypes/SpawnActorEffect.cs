/*
 * Spawns an actor of the def's type at an effect's target point, belonging to the source tactical
 * actor's faction and mission participant. Nothing happens during prediction, which is detected by
 * the damage params carrying a predictor. The position is snapped to the floor; when the hit
 * receiver or an actor near that point collides, the spawn is lifted above a named transform on
 * that actor. A spawn more than 0.4 above the floor counts as airborne and must fall through
 * FallNoSupportAbility to a free spot, or it is destroyed.
 */
using System.Linq;
using Base.Defs;
using Base.Entities;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using ActorDeployment = PhoenixPoint.Common.Levels.ActorDeployment;

namespace PhoenixPoint.Tactical.Entities.Effects.DamageTypes
{
    public class SpawnActorEffect : Effect
    {
        public SpawnActorEffectDef SpawnActorEffectDef => this.Def<SpawnActorEffectDef>();

        public override bool IsSimulation(EffectTarget target)
        {
            // Missing damage params count as a real application, not a simulation.
            return target.GetParam<DamageEffect.Params>()?.Predictor != null;
        }

        protected override void OnApply(EffectTarget target)
        {
            base.OnApply(target);

            if (IsSimulation(target))
            {
                return;
            }

            TacticalActor sourceActor = TacUtil.GetSourceTacticalActorBase(this.Source) as TacticalActor;

            TacticalMap map = sourceActor.Map;
            var damageReceiver = DamageEffect.GetDamageReceiver(target);

            // The floor-snapped point is the default spawn spot; spawnPos starts as the
            // grid-snapped target and is used only when it ends up airborne.
            Vector3 possibleSpawnPos = map.SnapXYZ(target.Position, UnityLayers.FloorAllMask, 0.5f);
            Vector3 spawnPos = TacticalMap.SnapXZToGrid(target.Position);

            // The damaged receiver's actor takes precedence; only when there is none is an actor
            // searched for at the floor point.
            TacticalActor collidedActor = damageReceiver?.GetActor() as TacticalActor ?? map.GetTacActorAt(possibleSpawnPos, 1.2f);
            if (collidedActor != null)
            {
                Transform carrier = collidedActor.AddonsManager.FindTransform(SpawnActorEffectDef.SpawnTransformOnActorCollision, true);
                // Example: a carrier at y 2.0 over a floor at 0 with offset 0.3 gives a height of
                // 2.3, while a carrier at 0.1 gives 0.4, which is raised to the 0.6 minimum.
                float height = Mathf.Max(SpawnActorEffectDef.MinimumSpawnHeightOnCollision, carrier.position.y - possibleSpawnPos.y + SpawnActorEffectDef.VerticalOffset);
                spawnPos = possibleSpawnPos + height * Vector3.up;
            }
      
            // Example: a spawn at y 0.6 over a floor at 0 differs by more than 0.4, so it is
            // airborne; a difference of 0.3 is not, and the floor point is used instead.
            bool isInAir = Mathf.Abs(spawnPos.y - possibleSpawnPos.y) > 0.4f;

            var actorDeployData = new ActorDeployment.ActorDeployData(SpawnActorEffectDef.TacActorDef);
            actorDeployData.InitializeInstanceData();
            TacActorInstanceData actorInstanceData = actorDeployData.InstanceData as TacActorInstanceData;
            if (actorInstanceData != null)
            {
                actorInstanceData.FactionDef = sourceActor.TacticalFaction.TacticalFactionDef;
                actorInstanceData.MissionParticipant = sourceActor.MissionParticipant;
                actorInstanceData.OverrideTransform = true;
                actorInstanceData.Pos = isInAir? spawnPos: possibleSpawnPos;
                actorInstanceData.Source = SpawnActorEffectDef;
            }
            
            TacticalActor createdActor = ActorSpawner.SpawnActor<TacticalActor>(actorDeployData.ComponentSetDef, actorDeployData.InstanceData);
            // A grounded actor needs no fall handling.
            if (!isInAir)
            {
                return;
            }
            
            FallNoSupportAbility fallAbility =  createdActor.GetAbility<FallNoSupportAbility>();
            // An airborne actor is kept only if there is a free floor spot below it to stand on, in
            // which case it falls there. If there is none, it is destroyed again.
            fallAbility.FindFallPosition(null, out Vector3 fallPos, out bool positionIsFree);
            if (positionIsFree)
            {
                fallAbility.Activate(null);
                return;
            }
            ActorSpawner.DestroyActor(createdActor);
        }

    }
}
