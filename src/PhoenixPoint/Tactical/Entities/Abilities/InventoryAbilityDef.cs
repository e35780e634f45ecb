/*
 * Declares an ability definition that adds no fields or behaviour of its own to
 * TacticalAbilityDef. It exists as a separate asset type, created from the editor menu and
 * serialized through the base definition's custom creation.
 */
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using Base.Core;
using Base.Defs;
using Base.Entities.Abilities;
using Base.Serialization.General;
using UnityEngine;
using PhoenixPoint.Common.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Mist;
using PhoenixPoint.Tactical.View;
using Base.Entities.Abilities;
using Base.UI;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    /// <summary>
    /// Unlike the jet jump and mass hatch definitions, it carries no DefTarget attribute naming a
    /// runtime ability class.
    /// </summary>
    [CreateAssetMenu(fileName = "InventoryAbilityDef", menuName = "Defs/Abilities/Tactical/InventoryAbility")]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    public class InventoryAbilityDef : TacticalAbilityDef
    {
    }
}
