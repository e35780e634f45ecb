using System;
using System.Linq;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.StructuralTargets;

namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
    /// <summary>
    /// Achieved once a console carrying the interactable tag has been activated, that is, holds the
    /// activated status that the interact ability applies; failed when the faction has nobody left
    /// to reach it.
    /// </summary>
    [SerializeType]
    public class ActivateConsoleFactionObjective : FactionObjective
    {
        /// <summary>
        /// Which objects are the consoles, and the statuses that activating one applies to it and
        /// to the actor.
        /// </summary>
        [Serializable]
        [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeAll)]
        public class ActivateConsoleObjectiveData
        {
            public StructuralTargetTypeTagDef InteractableTagDef;
            public StatusDef ActivatedInteractableStatusDef;
            public StatusDef ActorActivatedConsoleStatusDef;
        }

        [SerializeMember]
        private ActivateConsoleObjectiveData _data;

        public StatusDef ActivatedInteractableStatusDef => _data.ActivatedInteractableStatusDef;

        public StatusDef ActorActivatedConsoleStatusDef => _data.ActorActivatedConsoleStatusDef;

        public ActivateConsoleFactionObjective() { }

        public ActivateConsoleFactionObjective(MissionObjectiveData data, ActivateConsoleObjectiveData objectiveData, TacMissionTypeDef missionType)
            : base(data)
        {
            _data = objectiveData;
        }

        public override bool IsInterestedInActor(TacticalActorBase actor)
        {
            return actor.GameTags.Contains(_data.InteractableTagDef);
        }

        protected override FactionObjectiveState EvaluateObjective()
        {
            bool activated = Level.Map.GetActors<StructuralTarget>(null)
                .Any(st => st.GameTags.Contains(_data.InteractableTagDef) && st.Status.HasStatus(_data.ActivatedInteractableStatusDef));
            if (activated)
            {
                return FactionObjectiveState.Achieved;
            }
            if (!Faction.HasTacActorsThatCanWin() && !Faction.HasUndeployedTacActors())
            {
                return FactionObjectiveState.Failed;
            }
            return FactionObjectiveState.InProgress;
        }
    }
}
