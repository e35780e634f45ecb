/*
 * Expands AI targets by equipment. For each target from the previous generator, or once when there
 * is none, it adds one target per usable item of the actor that passes the def's tag filter. New
 * targets take the previous target's set fields and score, or start at score 1.
 */
using System.Collections.Generic;
using System.Linq;
using Base.AI;
using Base.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;

namespace PhoenixPoint.Tactical.AI.TargetGenerators
{
    public class AIActorEquipmentTargetGenerator : AITargetGenerator
    {
        private AIActorEquipmentTargetGeneratorDef Def
        {
            get
            {
                return (AIActorEquipmentTargetGeneratorDef)this.BaseDef;
            }
        }

        public override IEnumerator<NextUpdate> FillTargets(AIFaction faction, IAIActor actor, object context, AITargetGenerator prevGen, IList<AIScoredTarget> prevGenTargets, IList<AIScoredTarget> targets)
        {
            TacticalActor tacActor = (TacticalActor)actor;
            // Without a previous generator there is a single pass with no base target. For
            // example, 3 previous targets and 2 matching items give 6 targets, while an empty
            // previous list gives none.
            int count = (prevGen != null) ? prevGenTargets.Count : 1;
            for (int i = 0; i < count; i++)
            {
                AIScoredTarget prevGenScoredTarget = ((prevGen != null) ? prevGenTargets[i] : null);
                foreach (Equipment equipment in tacActor.Equipments.Equipments)
                {
                    if (equipment.IsUsable)
                    {
                        // An empty tag list accepts every usable item. Otherwise one shared tag is
                        // enough.
                        if (this.Def.EquipmentTags.Length == 0 || equipment.GameTags.Any((GameTagDef tag) => this.Def.EquipmentTags.Contains(tag)))
                        {
                            TacAITarget tacAITarget = new TacAITarget
                            {
                                Equipment = equipment
                            };
                            AIScoredTarget aiscoredTarget;
                            if (prevGenScoredTarget != null)
                            {
                                // The merge runs after Equipment is set, so any field set on the
                                // previous target, Equipment included, replaces the new value.
                                tacAITarget.MergeWith(prevGenScoredTarget.Target);
                                aiscoredTarget = new AIScoredTarget
                                {
                                    Target = tacAITarget,
                                    Score = prevGenScoredTarget.Score
                                };
                            }
                            else
                            {
                                aiscoredTarget = new AIScoredTarget
                                {
                                    Target = tacAITarget,
                                    Score = 1f
                                };
                            }
                            targets.Add(aiscoredTarget);
                        }
                    }
                }
            }
            // All the work happens in one step, and the coroutine yields nothing.
            yield break;
        }
    }
}
