/*
 * Scores a candidate position by how many weapon attacks the actor could still make after walking
 * there, as a fraction of the attacks it could make without moving. Path length is subtracted from
 * current action points, and both totals are divided by the weapon's AP cost. A per-turn use limit
 * on the shoot ability caps both counts.
 */
using UnityEngine;
using Base.AI;
using Base.Defs;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using Weapon = PhoenixPoint.Tactical.Entities.Weapons.Weapon;
using Base.AI.Defs;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    public class AINumberOfAttacksConsideration : AIConsideration
    {
        public AINumberOfAttacksConsiderationDef Def => (AINumberOfAttacksConsiderationDef)BaseDef;

        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            TacticalActor tacActor = (TacticalActor)actor;
            TacAITarget tacTarget = (TacAITarget)target;

            Weapon weapon = (Weapon)tacTarget.Equipment;
            ShootAbility weaponAbility = weapon?.DefaultShootAbility;
            if (weapon == null || weaponAbility == null)
            {
                Debug.LogError($"{Def.name} has invalid target weapon {weapon} for {tacActor}", tacActor);
                return 0;
            }

            // These are the action points available now, before any move to the candidate
            // position.
            float targetAPs = tacActor.CharacterStats.ActionPoints.Value;

            float pathLength = tacTarget.PathLength;

            // Path length is spent in the same units as action points. A path longer than the
            // available points makes this negative, and the final clamp then gives 0.
            float leftovedAPs = targetAPs - pathLength;

            int possibleAttackUsingLeftovedAPs;
            int maxPossibleAttacks;

            float apToUseWeapon = tacActor.Equipments.GetAPToUseEquipment(weapon);

            // The int casts truncate. For example, 4 AP, a 1.5 path and a cost of 1 give 2 attacks
            // after moving against 4 without moving, for a score of 0.5.
            possibleAttackUsingLeftovedAPs = (int)(leftovedAPs / apToUseWeapon);
            maxPossibleAttacks = (int)(targetAPs / apToUseWeapon);

            // A limit of 0 or less means unlimited uses. With one use left, both counts cap at 1,
            // so any position that still affords one attack scores 1.
            if(weaponAbility.UsesPerTurn > 0)
            {
                int maxPossileUsesLeft = weaponAbility.UsesPerTurn - weaponAbility.UsesThisTurn;

                if (maxPossibleAttacks > maxPossileUsesLeft)
                {
                    maxPossibleAttacks = maxPossileUsesLeft;
                }

                if (possibleAttackUsingLeftovedAPs > maxPossileUsesLeft)
                {
                    possibleAttackUsingLeftovedAPs = maxPossileUsesLeft;
                }
            }

            // Covers an exhausted per-turn limit, or fewer points than one attack costs, and
            // avoids dividing by zero.
            if (maxPossibleAttacks == 0)
            {
                return 0;
            }

            return Mathf.Clamp((float)possibleAttackUsingLeftovedAPs / maxPossibleAttacks, 0, 1.0f);
        }
    }

    [Base.Defs.DefTarget(typeof(AINumberOfAttacksConsideration))]
    [CreateAssetMenu(fileName = "NumberOfAttacks_AIConsiderationDef",
        menuName = "Defs/AI/Considerations/NumberOfAttacks_AIConsiderationDef")]
    public class AINumberOfAttacksConsiderationDef : AIConsiderationDef
    {
    }
}
