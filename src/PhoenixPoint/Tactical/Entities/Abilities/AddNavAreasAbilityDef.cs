/*
 * Editor-creatable data asset that configures AddNavAreasAbility by adding one list of navigation
 * area names to the inherited tactical ability settings.
 */
using Base;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.AI.Considerations;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View.ViewControllers;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [CreateAssetMenu(fileName = "AddNavAreasAbilityDef", menuName = "Defs/Abilities/Tactical/AddNavAreasAbility")]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    public class AddNavAreasAbilityDef : TacticalAbilityDef
    {
        [Header("AddNavAreasAbilityDef")]
        public string[] NavAreas;
    }
}
