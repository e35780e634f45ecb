/*
 * Scores 1 or 0 depending on whether the actor has enemies, optionally only those within Range of
 * the candidate position; Visible chooses which outcome scores 1. Enemies come from the faction
 * blackboard with faction knowledge checked. With VisibilityType.Self, the mere presence of such
 * an enemy decides the score. With any other type, each enemy is tested for a visible line from
 * the actor's current position.
 */
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;
using Base.AI.Defs;
using Base.AI;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Levels;
using Base.Utils.PropertyAttributes;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    [CreateAssetMenu(fileName = "VisibleEnemies_AIConsiderationDef", menuName = "Defs/AI/Considerations/VisibleEnemies_AIConsiderationDef")]
    [DefTarget(typeof(AIVisibleEnemiesConsideration))]
    public class AIVisibleEnemiesConsiderationDef : AIConsiderationDef
    {
        [EnumMask]
        public ActorType EnemyMask = ActorType.Civilian | ActorType.Combatant;

        [Tooltip("Self -> check for visibility from the actor's point of view. Faction -> check for visibility from the whole faction's point of view")]
        public VisibilityType VisibilityType;

        [Tooltip("Should it check for enemies that are visible or not visible")]
        public bool Visible = true;

        /// <summary>
        /// When set, only enemies within Range of the candidate position count; otherwise Range is
        /// ignored.
        /// </summary>
        public bool SearchInRangeOfPosition;

        /// <summary>
        /// The default of infinity lets every enemy pass the range test.
        /// </summary>
        public float Range = float.PositiveInfinity;
    }

    public class AIVisibleEnemiesConsideration : AIConsideration
    {
        public AIVisibleEnemiesConsiderationDef Def
        {
            get
            {
                return (AIVisibleEnemiesConsiderationDef)BaseDef;
            }
        }

        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            TacticalActor tacticalActor = (TacticalActor)actor;
            TacAITarget tacTarget = target as TacAITarget;
            if (Def.VisibilityType == VisibilityType.Self)
            {
                IEnumerable<TacticalActorBase> enemiesToConsider = EnemiesToConsider(tacTarget, tacticalActor.TacticalFaction.AIBlackboard.GetEnemies(tacticalActor.AIActor.GetEnemyMask(Def.EnemyMask), true));
                // With Visible true, the score is 1 if at least one enemy remains and 0 if none;
                // Visible false inverts this.
                if (Def.Visible)
                {
                    if (!enemiesToConsider.Any<TacticalActorBase>())
                    {
                        return 0f;
                    }
                    return 1f;
                }
                else
                {
                    if (!enemiesToConsider.Any<TacticalActorBase>())
                    {
                        return 1f;
                    }
                    return 0f;
                }
            }
            else
            {
                foreach (TacticalActorBase enemy in EnemiesToConsider(tacTarget, tacticalActor.TacticalFaction.AIBlackboard.GetEnemies(tacticalActor.AIActor.GetEnemyMask(Def.EnemyMask), true)))
                {
                    // The line is checked from the actor's current position, not the candidate.
                    // The first enemy with a visible line settles the result.
                    if (TacticalFactionVision.CheckVisibleLineBetweenActors(tacticalActor, tacticalActor.Pos, enemy, false, null, 1f))
                    {
                        return Def.Visible ? 1f : 0f;
                    }
                }
                // No enemy had a visible line, including when none were in range. This scores 1
                // when looking for unseen enemies, otherwise 0.
                if (!Def.Visible)
                {
                    return 1f;
                }
                return 0f;
            }
        }

        private IEnumerable<TacticalActorBase> EnemiesToConsider(TacAITarget tacTarget, IEnumerable<TacticalActorBase> allEnemies)
        {
            if (Def.SearchInRangeOfPosition)
            {
                // Distance is measured from the candidate position, in full 3D.
                return allEnemies.Where((TacticalActorBase x) => (x.Pos - tacTarget.Pos).magnitude <= Def.Range);
            }
            return allEnemies;
        }
    }
}
