/*
 * Abstract base definition for a tactical mission type, covering display text, participants and
 * their relations, deployment and crate settings, unit limits, difficulty and cutscenes.
 * Participants come from the relation pairs plus an Environment that is always present, and
 * per-participant data is looked up by kind. GetMissionObjectiveData gathers the player's
 * objectives by reflection from public MissionObjectiveData fields. SetupFactionObjectives can be
 * overridden, with the protected helpers finding factions by participant kind and attaching hidden
 * objectives. ValidateObject only logs errors for a bad setup; it does not reject it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Base.Defs;
using Base.Serialization.General;
using Base.UI;
using Base.UI.VideoPlayback;
using Base.Utils;
using Dbg = Base.Utils.Dbg;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using PhoenixPoint.Tactical.Levels.Missions;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Missions
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public abstract class TacMissionTypeDef : BaseDef
    {
        [Tooltip("If checked, deployment screen won be canceable")]
        public bool MandatoryMission;

        [Tooltip("If checked, skip any deployment screen")]
        public bool SkipDeploymentSelection;

        public LocalizedTextBind TypeName;

        public LocalizedTextBind Description;

        [Tooltip("the name suggested to the player when saving")]
        public string SaveDefaultName;

        [Header("Tactical Data")]
        public MissionTagDef Tag;

        /// <summary>
        /// Each entry relates two participants; GetAllParticipants and the validation checks read
        /// both sides.
        /// </summary>
        public MutualParticipantsRelations[] ParticipantsRelations;

        [Tooltip("Deployment rules. Can be overriden by plot.")]
        public TacDeploymentRulesDef DefaultDeploymentRules;

        public bool AllowResourceCrateDeployment;

        [Header("Crates")]
        public TacMissionCratesData CratesData;

        [Header("Geoscape Data")]
        [Tooltip("Unit classes that will not be deployed from Geoscape")]
        public List<TacUnitClassDef> IgnoreDeployment = new List<TacUnitClassDef>();

        [Tooltip("How much depoyment points to be used for faction if a faction is participating")]
        public RangeDataInt FactionDeploymentPerSoldier = new RangeDataInt(150, 300);

        [Tooltip("Limit to player soldier in mission")]
        public int MaxPlayerUnits = 8;

        [Header("Difficulty")]
        [Tooltip("Threat level for the mission. Some missions have a preset threat level.")]
        public DifficultyThreatLevel DifficultyThreatLevel;

        [Header("Cutscenes")]
        [Tooltip("If set this will override default cinematic from Geoscape")]
        public VideoPlaybackSourceDef StarMissionCutscene;

        public VideoPlaybackSourceDef EndMissionWinCutscene;

        public VideoPlaybackSourceDef EndMissionLoseCutscene;

        /// <summary>
        /// Looked up by ParticipantKind in GetParticipantData; when two entries share a kind, the
        /// first one wins.
        /// </summary>
        public List<TacMissionTypeParticipantData> ParticipantsData = new List<TacMissionTypeParticipantData>();

        /// <summary>
        /// Environment is added first and unconditionally, so the set is never empty, and
        /// duplicates collapse; a single Player–Environment relation still yields just two members.
        /// </summary>
        public HashSet<TacMissionParticipant> GetAllParticipants()
        {
            HashSet<TacMissionParticipant> participants = new HashSet<TacMissionParticipant>();
            participants.Add(TacMissionParticipant.Environment);
            MutualParticipantsRelations[] participantsRelations = ParticipantsRelations;
            foreach (MutualParticipantsRelations mutualParticipantsRelations in participantsRelations)
            {
                participants.Add(mutualParticipantsRelations.FirstParticipant);
                participants.Add(mutualParticipantsRelations.SecondParticipant);
            }

            return participants;
        }

        /// <summary>
        /// Non-player participants get an empty sequence. For the player, every public instance
        /// field of the runtime type, inherited ones included, whose declared type is exactly
        /// MissionObjectiveData is read. Fields of derived or collection types are not picked up,
        /// and reflection does not promise an order for the list.
        /// </summary>
        public virtual IEnumerable<MissionObjectiveData> GetMissionObjectiveData(TacMissionParticipant participant)
        {
            if (participant != TacMissionParticipant.Player)
            {
                return Enumerable.Empty<MissionObjectiveData>();
            }

            List<MissionObjectiveData> objectives = new List<MissionObjectiveData>();
            FieldInfo[] fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
            foreach (FieldInfo fieldInfo in fields)
            {
                if (fieldInfo.FieldType == typeof(MissionObjectiveData))
                {
                    objectives.Add((MissionObjectiveData)fieldInfo.GetValue(this));
                }
            }

            return objectives;
        }

        /// <summary>
        /// Returns the first entry of that kind, or null when none matches.
        /// </summary>
        public TacMissionTypeParticipantData GetParticipantData(TacMissionParticipant participant)
        {
            return ParticipantsData.FirstOrDefault((TacMissionTypeParticipantData data) => data.ParticipantKind == participant);
        }

        /// <summary>
        /// Does nothing here; an override can attach objectives to the level's factions, for
        /// example with AddMinContributionObjective.
        /// </summary>
        public virtual void SetupFactionObjectives(TacticalLevelController tacticalLevel)
        {
        }

        /// <summary>
        /// Builds a new list of every faction in the level whose ParticipantKind matches, in the
        /// level's order; the list is empty when none do.
        /// </summary>
        protected static List<TacticalFaction> GetFactionsFromParticipants(TacticalLevelController tacticalLevel, TacMissionParticipant participant)
        {
            return tacticalLevel.Factions.Where((TacticalFaction f) => f.ParticipantKind == participant).ToList();
        }

        /// <summary>
        /// Returns the first matching faction from that list, or the default value when there is
        /// none.
        /// </summary>
        protected static TacticalFaction GetFactionFromParticipants(TacticalLevelController level, TacMissionParticipant type)
        {
            return GetFactionsFromParticipants(level, type).FirstOrDefault();
        }

        /// <summary>
        /// Appends the objective to the faction's list with IsUiHidden set; minContribution is
        /// passed on unchanged and defaults to -1.
        /// </summary>
        protected static void AddMinContributionObjective(TacticalFaction faction, MissionObjectiveData objectiveData, int minContribution = -1)
        {
            faction.Objectives.Add(new MinContributionObjective(objectiveData, minContribution)
            {
                IsUiHidden = true
            });
        }

        /// <summary>
        /// Each check logs through Dbg.Diag.LogError and carries on, so one call can report several
        /// problems.
        /// </summary>
        public override void ValidateObject()
        {
            base.ValidateObject();
            if (DefaultDeploymentRules == null)
            {
                Dbg.Diag.LogError(base.name + " has no deployment rules which is unacceptable!", this);
            }

            // Relations with Environment are neutral by default, so an explicit neutral entry is
            // reported.
            if (ParticipantsRelations.Any((MutualParticipantsRelations pr) => pr.HasParticipant(TacMissionParticipant.Environment) && pr.MutualRelation == FactionRelation.Neutral))
            {
                Dbg.Diag.LogError("Don't set participant relations to Environment as neutral at " + base.name + ". They are set to neutral by default.", this);
            }

            if (ParticipantsRelations.Any((MutualParticipantsRelations pr) => pr.FirstParticipant == pr.SecondParticipant))
            {
                Dbg.Diag.LogError("Participants relation is set to it self.", this);
            }

            // Environment is always in the set, so None can only get there through a relation
            // pair.
            if (GetAllParticipants().Contains(TacMissionParticipant.None))
            {
                Dbg.Diag.LogError("Participant None is not allowed at " + base.name, this);
            }
        }
    }
}
