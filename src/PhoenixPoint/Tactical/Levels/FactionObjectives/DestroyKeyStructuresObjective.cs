using System.Collections.Generic;
using System.Linq;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.StructuralTargets;

namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
    /// <summary>
    /// Achieved once every key structure of the faction captured at creation is at zero health;
    /// fails when the faction has nobody left who can still win. The counterpart of
    /// ProtectKeyStructuresFactionObjective.
    /// </summary>
    [SerializeType]
    public class DestroyKeyStructuresObjective : FactionObjective
    {
        [SerializeMember]
        private TacticalFactionDef _keyStructuresFactionDef;

        protected DestroyKeyStructuresObjective()
        {
        }

        public DestroyKeyStructuresObjective(TacticalLevelController level, MissionObjectiveData data, TacticalFaction keyStructuresFaction)
            : base(data)
        {
            _keyStructuresFactionDef = keyStructuresFaction.TacticalFactionDef;
        }

        public override bool IsInterestedInActor(TacticalActorBase actor)
        {
            return actor.GameTags.Contains(CommonHelpers.GetSharedGameTags().KeyStructureTag);
        }

        protected override FactionObjectiveState EvaluateObjective()
        {
            List<StructuralTarget> keyStructures = GetKeyStructures();
            // With no key structures there is nothing to destroy, so the objective is never
            // achieved on its own.
            if (keyStructures.Count > 0 && keyStructures.All(s => Base.Utils.Maths.Utl.Equals(s.Health.Ratio, 0f, 1E-05f)))
            {
                return FactionObjectiveState.Achieved;
            }
            if (!Faction.HasTacActorsThatCanWin() && !Faction.HasUndeployedTacActors())
            {
                return FactionObjectiveState.Failed;
            }
            return FactionObjectiveState.InProgress;
        }

        /// <summary>
        /// The destroyed share of the key structures, weighted by StructuralValue. Example: values
        /// 2 and 1 at health ratios 0.5 and 1 give 1 of 3 destroyed, 0.33. Structures without a
        /// deployment have no StructuralValue and count alike.
        /// </summary>
        public override float GetCompletion()
        {
            List<StructuralTarget> keyStructures = GetKeyStructures();
            int total = keyStructures.Sum(s => s.StructuralValue);
            if (total == 0)
            {
                return keyStructures.Count == 0 ? 0f : 1f - keyStructures.Average(s => s.Health.Ratio);
            }
            float remaining = keyStructures.Sum(s => s.Health.Ratio * s.StructuralValue);
            return 1f - remaining / total;
        }

        private List<StructuralTarget> GetKeyStructures()
        {
            return ProtectKeyStructuresFactionObjective.GetKeyStructures(Level.GetTacticalFaction(_keyStructuresFactionDef)).ToList();
        }
    }
}
