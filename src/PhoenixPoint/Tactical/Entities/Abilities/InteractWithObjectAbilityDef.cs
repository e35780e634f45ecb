/*
 * Declares the serialized settings of an object-interaction ability asset: two console status
 * defs, the item defs it requires and a face-target flag, plus a constant collider tag.
 */
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [CreateAssetMenu(fileName = "InteractWithObjectAbilityDef", menuName = "Defs/Abilities/Tactical/InteractWithObjectAbility")]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    public class InteractWithObjectAbilityDef : TacticalAbilityDef
    {
        /// <summary>
        /// As a const it is compiled into each use and is never stored with the asset.
        /// </summary>
        public const string ColliderTag = "InteractableZoneCollider";

        public StatusDef ActiveInteractableConsoleStatusDef;

        public TacStatusDef ActivatedConsoleStatusDef;

        public ItemDef[] RequiredItemDefs;

        public bool FaceTarget;
    }
}
