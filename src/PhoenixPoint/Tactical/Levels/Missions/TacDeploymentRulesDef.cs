/*
 * A Unity data asset, created from the editor's asset menu, that holds tactical deployment
 * settings for mission participants. It stores a participant ordering and one rule record per
 * participant. The static helper builds a neutral rule for a given participant. Nothing here links
 * entries in Rules to OrderOfDeployment by position; each rule names its own participant.
 */
using System;
using Base.Defs;
using Base.Levels;
using Base.Utils;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Levels.Missions;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Missions
{
    [CreateAssetMenu(fileName = "TacDeploymentRulesDef", menuName = "Defs/Levels/MapGeneration/TacDeploymentRulesDef")]
    public class TacDeploymentRulesDef : BaseDef
    {
        /// <summary>
        /// Serializable so that Unity saves arrays of these records inside the def asset and edits
        /// them in the inspector.
        /// </summary>
        [Serializable]
        public class ParticipantDeploymentRule
        {
            [Header("Participant")]
            public TacMissionParticipant Participant;

            [Header("Buildings")]
            [Tooltip("Deployment will try to spawn actors with matching tags \"inside buildings\".\nDoes a raycast upwards to check for roofs.\nInitial deployment only, no reinforcements!")]
            public ClassTagDef[] ActorsInsideBuildings;

            [Header("Line of sight")]
            [Tooltip("Should it try to spawn actors outside enemy perception range?\nInitial deployment only, no reinforcements!")]
            public bool DoInitialLOSChecks;
            [ConditionalHideInInspector("DoInitialLOSChecks", true)]
            [Tooltip("Deployment will skip line of sight checks for actors with matching tags.")]
            public ClassTagDef[] SkipInitialLOSChecksFor;

            [Tooltip("Range for squad members count.")]
            public RangeDataInt SquadMembersCount;
            [Tooltip("What actors are considered for squads.")]
            public ActorDeploymentTagDef[] SquadTags;

            [Header("Others")]
            [Tooltip("If enabled, it will try not to spawn actors in the same zone consequently.\nNOTE: squad members do not obey that rule and will try to spawn in the same zone as their leader.")]
            public bool AvoidSameDeployZoneTwiceInARow;

            [Header("Clearance range")]
            [Tooltip("Spawning closer than this range to an enemy will be forbidden.")]
            public float InitialEnemyClearanceRange = 15f;
            [Tooltip("Spawning closer than this range to an enemy will be forbidden.")]
            public float ReinforcementsEnemyClearanceRange = 15f;

            [Tooltip("Number of tries before giving up on this rule.")]
            public int InsideBuildingsTries = 20;


            [ConditionalHideInInspector("DoInitialLOSChecks", true)]
            [Tooltip("Skip line of sight checks for these actors. Usually static characters have PermenantReveal flag on.")]
            public bool SkipInitialLOSChecksForPermanentReveal = true;
            [ConditionalHideInInspector("DoInitialLOSChecks", true)]
            [Tooltip("Number of tries before giving up on this rule.")]
            public int InitialLOSChecksTries = 20;


            [Header("Squads")]
            [Tooltip("Range from the squad leader to spawn members of the squad.")]
            public float SquadMembersRange = 5f;
            [Tooltip("Spawn squad leader away from any allies (only squad types)")]
            public float AlliesClearanceRange = 3.5f;            
        }

        [Tooltip("Order in which deployment will be executed.\nThis is important for rules based on enemies (you have to have them, in order to use them).")]
        public TacMissionParticipant[] OrderOfDeployment;
        /// <summary>
        /// Each entry identifies the participant it applies to through its own Participant field.
        /// </summary>
        public ParticipantDeploymentRule[] Rules;

        /// <summary>
        /// Returns a new record on every call. Both clearance ranges and InsideBuildingsTries are
        /// zeroed, and LOS checks are switched off. The tag arrays are set to empty arrays instead
        /// of null, so looping over them does nothing. Any field not listed keeps its initializer
        /// value: AvoidSameDeployZoneTwiceInARow stays false and SquadMembersCount keeps its
        /// default.
        /// </summary>
        public static ParticipantDeploymentRule GenerateEmptyRules(TacMissionParticipant participant)
        {
            return new ParticipantDeploymentRule()
            {
                Participant = participant,

                InitialEnemyClearanceRange = 0f,
                ReinforcementsEnemyClearanceRange = 0f,

                InsideBuildingsTries = 0,

                DoInitialLOSChecks = false,

                ActorsInsideBuildings = new ClassTagDef[] { },
                SkipInitialLOSChecksFor = new ClassTagDef[] { },

                SquadTags = new ActorDeploymentTagDef[] { }
            };
        }
    }
}
