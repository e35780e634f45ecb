using Base.Serialization.General;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Statuses;

namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
    /// <summary>
    /// Achieved once the faction has no actor left on the field or to deploy and at least one of
    /// its actors got out through an exit zone; failed when none did.
    /// </summary>
    [SerializeType]
    public class EvacuateFactionObjective : FactionObjective
    {
        public EvacuateFactionObjective() { }

        public EvacuateFactionObjective(MissionObjectiveData data)
            : base(data)
        {
        }

        public override bool IsInterestedInActor(TacticalActorBase actor)
        {
            return actor.TacticalFaction == Faction;
        }

        protected override FactionObjectiveState EvaluateObjective()
        {
            // Evacuated actors are no longer active, so they do not count as able to win.
            if (Faction.HasTacActorsThatCanWin() || Faction.HasUndeployedTacActors())
            {
                return FactionObjectiveState.InProgress;
            }
            foreach (TacticalActor actor in Faction.TacticalActors)
            {
                if (actor.Status.HasStatus<EvacuatedStatus>())
                {
                    return FactionObjectiveState.Achieved;
                }
            }
            return FactionObjectiveState.Failed;
        }
    }
}
