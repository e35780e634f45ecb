/*
 * Plays or removes particle effects when ParticleEventData is raised through the EventusManager,
 * handling events only between Awake and OnDestroy. Each event's prefab set first goes to an
 * optional custom handler. Each remaining prefab is then either spawned at the event's world
 * target or, when the event does not instantiate, matched by name and destroyed under the target
 * transform.
 */
using Base;
using Base.Core;
using Base.Eventus;
using Base.Levels;
using Base.ParticleSystems;
using PhoenixPoint.Common.Core;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
    public class TacParticleEventHandlerManager : MonoBehaviour
    {
        private void Awake()
        {
            GameUtl.GameComponent<EventusManager>().RegisterHandler(typeof(ParticleEventData), new EventusManager.EventusHandler(OnPlayEvent));
        }


        private void OnDestroy()
        {
            // The null-conditional call covers the case where no EventusManager can be found
            // during teardown.
            GameUtl.GameComponent<EventusManager>()?.UnregisterHandler(typeof(ParticleEventData), new EventusManager.EventusHandler(OnPlayEvent));
        }


        protected void OnPlayEvent(BaseEventData eventData, BaseEventContext context)
        {
            ParticleEventData data = (ParticleEventData)eventData;
            // Copying into a HashSet drops duplicates, so a prefab listed twice is handled once.
            // The custom handler receives this same set, so anything it adds or removes changes
            // what the loop below processes.
            HashSet<GameObject> particlePrefabs = new HashSet<GameObject>();
            particlePrefabs.AddRange(data.ParticlePrefabs);
            // The cast throws if the event is raised with a context that is not an
            // IWorldEventContext.
            IWorldEventContext worldContext = (IWorldEventContext)context;

            if (data.ParticleEventHandler != null)
            {
                data.ParticleEventHandler.HandleEvent(context, particlePrefabs);
            }

            foreach (GameObject particlePrefab in particlePrefabs)
            {
                if (!(particlePrefab == null))
                {
                    if (data.Instantiate)
                    {
                        AddParticle(particlePrefab, data, worldContext);
                    }
                    else
                    {
                        RemoveParticle(particlePrefab, worldContext);
                    }
                }
            }
        }

        private void AddParticle(GameObject particlePrefab, ParticleEventData particleData, IWorldEventContext worldContext)
        {
            // Prefabs carrying ParticleSpawnSettings spawn themselves, and the offset and attach
            // flags are ignored. Impact contexts also pass their hit and direction; other contexts
            // pass null for both.
            ParticleSpawnSettings spawnSettings = particlePrefab.GetComponent<ParticleSpawnSettings>();
            if (spawnSettings != null)
            {
                TacImpactEventContext tacImpactEventContext = worldContext as TacImpactEventContext;
                spawnSettings.Spawn(worldContext.TargetPosition, worldContext.TargetTransform, (worldContext is TacImpactEventContext) ? tacImpactEventContext.DamageResult.ImpactHit : (CastHit?)null, (tacImpactEventContext != null) ? tacImpactEventContext.HitDirection : (Quaternion?)null);
                return;
            }
            Transform particleTransform = UnityEngine.Object.Instantiate<GameObject>(particlePrefab).transform;
            // Attached instances use the offset as a local position. UseParentRotation zeroes the
            // local rotation so the instance follows the parent's rotation; otherwise its world
            // rotation is reset to identity.
            if (particleData.AttachToTarget)
            {
                particleTransform.parent = worldContext.TargetTransform;
                particleTransform.localPosition = particleData.PositionOffset;
                if (particleData.UseParentRotation)
                {
                    particleTransform.localRotation = Quaternion.identity;
                    return;
                }
                particleTransform.rotation = Quaternion.identity;
                return;
            }
            else
            {
                // A detached instance takes the offset in world space: a target at (1,0,2) with
                // offset (0,1,0) places it at (1,1,2).
                particleTransform.position = worldContext.TargetPosition + particleData.PositionOffset;
                particleTransform.rotation = (particleData.UseParentRotation ? worldContext.TargetTransform.rotation : Quaternion.identity);
            }
        }

        private void RemoveParticle(GameObject particlePrefab, IWorldEventContext worldContext)
        {
            foreach (Transform child in UnityUtil.GetChildren(worldContext.TargetTransform))
            {
                // The name-prefix test matches Unity's "(Clone)" copies, but it also matches any
                // child whose name merely starts with the prefab name: prefab "Fire" also removes
                // "FireSmoke(Clone)".
                if (child.name.StartsWith(particlePrefab.name))
                {
                    UnityEngine.Object.Destroy(child.gameObject);
                }
            }
        }
    }
}
