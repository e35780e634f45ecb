/*
 * Gathers the particle and decal prefabs to spawn for an event context into a set that the caller
 * passes in. HandleEvent checks the context against four lists in turn. These are the physics
 * material from a surface-type provider, the game tags of a tags provider, the event filters, and
 * the tags of the item the context used. Each matching entry adds its prefab. The output is a
 * HashSet, so a prefab matched by several entries appears once. The set is never cleared, so the
 * results add to whatever the caller already put in it.
 */
using UnityEngine;
using System.Collections.Generic;
using Base.Defs;
using Base.Eventus;
using PhoenixPoint.Common.Entities.GameTags;

namespace PhoenixPoint.Common.Entities
{
    [System.Serializable]
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "ParticleEventHandlerDef", menuName = "Defs/Levels/ParticleHandler")]
    public class ParticleEventHandlerDef : BaseDef
    {
        /// <summary>
        /// Links a game tag to a prefab; used both for the context's own tags and for the used
        /// item's tags.
        /// </summary>
        [System.Serializable]
        public struct TagsSettings
        {
            public GameTagDef tag;
            public GameObject particlePrefab;
        }
        [System.Serializable]
        public struct FilterSettings
        {
            public BaseEventFilterDef filter;
            public GameObject particlePrefab;
        }
        /// <summary>
        /// One material entry can contribute both a particle prefab and a decal prefab.
        /// </summary>
        [System.Serializable]
        public struct MaterialSettings
        {
            public PhysicMaterial physicsMaterial;
            public GameObject particlePrefab;
            public GameObject decalPrefab;
        }

        public List<MaterialSettings> MaterialActicvatedParticles;
        public List<TagsSettings> TagsActicvatedParticles;
        public List < FilterSettings > FilterActicvatedParticles;
        public List <TagsSettings> UsedItemTagsParticles;

        /// <summary>
        /// A context can match several categories at once, and each match adds its prefabs.
        /// </summary>
        public void HandleEvent(BaseEventContext context, HashSet<GameObject> outParticlePrefabs)
        {
            {
                if (context is IPhysicsMaterialProvider physicsMaterialProvider)
                {
                    SurfaceTypeInfo surfaceTypeInfo = physicsMaterialProvider.GetSurfaceType();
                    SetMaterialParticles(surfaceTypeInfo.PhysicMaterial, outParticlePrefabs);
                }
            }

            {
                if (context is IGameTagsProvider gameTagsProvider)
                {
                    SetTagParticles(gameTagsProvider.GameTags, outParticlePrefabs);
                }
            }

            SetFilterParticles(context, outParticlePrefabs);
            SetUsedItemTagsParticles(context, outParticlePrefabs);
        }
        private void SetMaterialParticles(PhysicMaterial material, HashSet<GameObject> outParticlePrefabs)
        {
            foreach (MaterialSettings materialSetting in MaterialActicvatedParticles)
            {
                // Every entry whose material matches contributes, not only the first one.
                if (materialSetting.physicsMaterial != material) { continue; }
                if (materialSetting.particlePrefab != null) { outParticlePrefabs.Add(materialSetting.particlePrefab); }
                if (materialSetting.decalPrefab != null) { outParticlePrefabs.Add(materialSetting.decalPrefab); }
            }
        }
        private void SetTagParticles(GameTagsList tags, HashSet<GameObject> outParticlePrefabs)
        {
            foreach (TagsSettings tagsSetting in TagsActicvatedParticles)
            {
                if (!tags.Contains(tagsSetting.tag)) { continue; }
                outParticlePrefabs.Add(tagsSetting.particlePrefab);
            }
        }
        private void SetFilterParticles(BaseEventContext context, HashSet<GameObject> outParticlePrefabs)
        {
            foreach (FilterSettings filterSetting in FilterActicvatedParticles)
            {
                // Each filter def decides on its own whether its prefab applies to this context.
                if (!filterSetting.filter.ShouldPlayEvent(context)) { continue; }
                outParticlePrefabs.Add(filterSetting.particlePrefab);
            }
        }
        private void SetUsedItemTagsParticles(BaseEventContext context, HashSet<GameObject> outParticlePrefabs)
        {
            // Returns early on an empty list, so the context is not queried for a used item.
            if (UsedItemTagsParticles.Count <= 0) { return; }
            // A context that cannot supply a used item, or has none, adds nothing here.
            if (!(context is IUsedItemProvider provider) || provider.GetUsedItem() == null) { return; }
            GameTagsList usedItemTags = provider.GetUsedItem().GameTags;
            foreach (TagsSettings filterSetting in UsedItemTagsParticles)
            {
                if (!usedItemTags.Contains(filterSetting.tag)) { continue; }
                outParticlePrefabs.Add(filterSetting.particlePrefab);
            }
        }
    }
}
