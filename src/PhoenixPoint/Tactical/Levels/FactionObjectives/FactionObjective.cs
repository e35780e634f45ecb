using System;
using System.IO;
using Base.Serialization.General;
using Base.UI;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels.FactionEffects;

namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
    /// <summary>
    /// One goal of a tactical faction. Subclasses decide the state in EvaluateObjective; this base
    /// keeps the state, the rewards and texts of the mission objective data, and the follow-ups.
    /// </summary>
    [SerializeType]
    public abstract class FactionObjective
    {
        /// <summary>
        /// Frees or takes deployment points of a participant, in percent of its total, when the
        /// objective is added.
        /// </summary>
        [Serializable]
        [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeAll)]
        public class DeploymentPointsModifier
        {
            public TacMissionParticipant Participant;
            public float PointsToAddPercent;
        }

        [SerializeMember]
        public LocalizedTextBind Description;
        [SerializeMember]
        public LocalizedTextBind Summary;
        [SerializeMember]
        public int BaseExperienceReward;
        [SerializeMember]
        public int BaseSkillPointsReward;
        [SerializeMember]
        public bool IsVictoryObjective;
        [SerializeMember]
        public bool IsDefeatObjective;
        [SerializeMember]
        public bool IsUiHidden;
        [SerializeMember]
        public bool IsUiSummaryHidden;
        [SerializeMember]
        public DeploymentPointsModifier[] DeploymentPointsOnAdded = new DeploymentPointsModifier[0];
        [SerializeMember]
        public TacticalLevelLockTagDef[] UnlockOnAdded = new TacticalLevelLockTagDef[0];
        [SerializeMember]
        public TacticalFactionEffectDef[] EffectsOnAdded = new TacticalFactionEffectDef[0];
        [SerializeMember]
        public FactionObjective[] NextOnSuccess = new FactionObjective[0];
        [SerializeMember]
        public FactionObjective[] NextOnFail = new FactionObjective[0];

        [SerializeMember]
        public FactionObjectiveState State { get; private set; }

        /// <summary>
        /// Set by the ObjectivesManager when the objective is added, and cleared when removed.
        /// </summary>
        public TacticalFaction Faction { get; set; }

        public TacticalLevelController Level => Faction.TacticalLevel;

        protected FactionObjective()
        {
        }

        /// <summary>
        /// A null data leaves the objective with no texts and no rewards.
        /// </summary>
        protected FactionObjective(MissionObjectiveData data)
        {
            if (data == null)
            {
                return;
            }
            Description = data.Description;
            Summary = data.Summary;
            BaseExperienceReward = data.ExperienceReward;
            BaseSkillPointsReward = data.SkillPointsReward;
        }

        public abstract bool IsInterestedInActor(TacticalActorBase actor);

        protected abstract FactionObjectiveState EvaluateObjective();

        /// <summary>
        /// Runs the objective's rule and keeps the result as its state.
        /// </summary>
        public FactionObjectiveState Evaluate()
        {
            State = EvaluateObjective();
            return State;
        }

        public virtual void OnAdded(bool loadingGame)
        {
        }

        public virtual void OnRemoving()
        {
        }

        /// <summary>
        /// From 0 to 1; by default 1 once achieved and 0 otherwise.
        /// </summary>
        public virtual float GetCompletion()
        {
            return State == FactionObjectiveState.Achieved ? 1f : 0f;
        }

        public virtual string GetDescription()
        {
            return Description?.Localize() ?? string.Empty;
        }

        public virtual string GetSummary()
        {
            return Summary?.Localize() ?? string.Empty;
        }

        public float GetFactionExperienceMultiplier()
        {
            return Faction != null ? Faction.ExperienceMutliplier : 1f;
        }

        /// <summary>
        /// Nothing unless achieved; then the base reward times the faction multiplier, scaled by
        /// the completion. Example: 100 at 1.5 with completion 0.5 gives 75.
        /// </summary>
        public int GetActualExperienceReward()
        {
            if (State != FactionObjectiveState.Achieved)
            {
                return 0;
            }
            return (int)((float)BaseExperienceReward * GetFactionExperienceMultiplier() * GetCompletion());
        }

        public int GetActualSkillPointsReward()
        {
            if (State != FactionObjectiveState.Achieved)
            {
                return 0;
            }
            return (int)((float)BaseSkillPointsReward * GetCompletion());
        }

        public virtual void WriteDebugInfo(TextWriter writer, string prefix)
        {
            writer.WriteLine(string.Format("{0}{1}: {2} {3:0.00} \"{4}\"", prefix, GetType().Name, State, GetCompletion(), Description?.LocalizationKey));
        }
    }
}
