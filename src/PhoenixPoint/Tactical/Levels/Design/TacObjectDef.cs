/*
 * Asset that describes how a tactical level object behaves physically and under damage. It holds
 * the collider physics material, the destructible and breakable materials, the damage and fire
 * gameplay defs, whether gibs spawn, and whether the object counts as structural.
 */
using Base.Defs;
using UnityEngine;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.Levels.Destruction;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Levels.Missions;
using Base.Serialization.General;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Entities;
using Base.Levels;
using Base.Core;
using PhoenixPoint.Tactical.View;

namespace PhoenixPoint.Tactical.Levels.Design
{
    [CreateAssetMenu(fileName = "TacObjectDef", menuName = "Defs/Levels/Destruction/TacObject")]
    public class TacObjectDef : BaseDef
    {
        public PhysicMaterial ColliderMaterial;

        public DestructableMaterialDef DestructableMaterial;

        public BreakableMaterialDef BreakableMaterial;

        public bool SpawnGibs;

        public DamagableGameplayDef DamageableGameplayDef;

        public FlammableGameplayDef FlammableGameplayDef;

        public bool Structural = false;

        public bool IsValid()
        {
            // Only the collider material is checked, so a def with no damage or material data
            // still counts as valid.
            return ColliderMaterial != null;
        }
    }
}
