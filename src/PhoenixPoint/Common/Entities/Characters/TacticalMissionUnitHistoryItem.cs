/*
 * Extends a unit history entry with tactical details: the turn, the actor involved, and the weapon
 * and ability used. The constructor copies the actor's scene and display names into strings. The
 * entry therefore stays readable after the actor is gone.
 */
using Base;
using Base.Core;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Weapons;

namespace PhoenixPoint.Common.Entities.Characters
{
    [SerializeType(InheritCustomCreateFrom = typeof(UnitHistoryItem))]
    public class TacticalMissionUnitHistoryItem : UnitHistoryItem
    {
        [SerializeMember]
        public int TurnNumber;

        [SerializeMember]
        public string ActorSceneName;

        [SerializeMember]
        public string ActorDisplayName;

        [SerializeMember]
        public WeaponDef WeaponDef;

        [SerializeMember]
        public TacticalAbilityDef AbilityDef;

        public TacticalMissionUnitHistoryItem()
        {
        }

        public TacticalMissionUnitHistoryItem(TacticalActorBase actor, 
            UnitHistoryItemType type, 
            float points,
            int turnNumber,
            TacticalAbilityDef abilityDef,
            WeaponDef weaponDef)
        {
            Type = type;
            Points = points;
            TurnNumber = turnNumber;
            WeaponDef = weaponDef;
            AbilityDef = abilityDef;

            // Unity's object check; a missing or destroyed actor gets the scene name UNKNOWN and
            // no display name.
            if (actor)
            {
                ActorSceneName = actor.name;
                // The display name is empty when the actor has no view element def.
                ActorDisplayName = actor.ViewElementDef ? actor.DisplayName : "";
            }
            else
            {
                ActorSceneName = "UNKNOWN";
            }
        }

        public override string ToString()
        {
            // The weapon and ability parts are appended only when set, with no separator between
            // them.
            return $"Turn: {TurnNumber} - {Global.GetName(Type)}: {Points} for Actor: {ActorDisplayName} ({ActorSceneName}). " +
                   (WeaponDef ? $"Weapon: {WeaponDef}" : "") +
                   (AbilityDef ? $"Ability: {AbilityDef}" : "");
        }
    }
}
