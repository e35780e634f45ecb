/*
 * Serializable records of a tactical mission's outcome, with each type saving only its own
 * members. TacMissionResult holds one FactionResult per faction plus mission-wide facts. Each
 * FactionResult holds unit results and objective results, and averages objective completion and
 * experience across them. Unit lookups keep only the TacActorUnitResult data and match on
 * GeoUnitId.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using PhoenixPoint.Tactical.Levels;
using Newtonsoft.Json;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities.Equipments;

namespace PhoenixPoint.Common.Entities
{
    /// <summary>
    /// Base class for unit result.
    /// </summary>
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class UnitResult
    {
        /// <summary>
        /// Typed through the interface; the generic queries below use OfType to reach a concrete
        /// data type.
        /// </summary>
        public IUnitResultData Data;
        public UnitHistory MissionHistoryResult;

        /// <summary>
        /// The parameterless constructor below is private and exists for the serializer.
        /// </summary>
        public UnitResult(IUnitResultData instanceData, UnitHistory unitHistory)
        {
            this.Data = instanceData;
            this.MissionHistoryResult = unitHistory;
        }

        // FOR SERIALIZATION
        private UnitResult()
        {
        }
    }

    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class ObjectiveResult
    {
        public int MaxExperienceEarned;
        public int EarnedExperience;
        public float ObjectiveCompletion;

        public ObjectiveResult(FactionObjective objective)
        {
            // Base reward times the faction multiplier, truncated to an int; for example, 100 ×
            // 1.255 gives 125.
            this.MaxExperienceEarned = (int)(objective.BaseExperienceReward * objective.GetFactionExperienceMultiplier());
            this.EarnedExperience = objective.GetActualExperienceReward();
            this.ObjectiveCompletion = objective.GetCompletion();
        }

        public ObjectiveResult()
        {
        }
    }

    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class FactionResult
    {
        public PPFactionDef FactionDef;

        /// <summary>
        /// The field is readonly but the list itself can still be changed.
        /// </summary>
        public readonly List<UnitResult> UnitResults = new List<UnitResult>();

        public List<ObjectiveResult> ObjectiveResults = new List<ObjectiveResult>();

        public TacFactionState State;

        public int SkillPoints;

        public UnitResult GetUnitByGeoUnitId(GeoTacUnitId id)
        {
            // Entries whose data is not a TacActorUnitResult are skipped; returns the first match
            // or null.
            return this.UnitResults.Where(p => p.Data is TacActorUnitResult).FirstOrDefault(s => ((TacActorUnitResult)s.Data).GeoUnitId == id);
        }

        public float GetTotalObjectiveCompletion()
        {
            // No objectives counts as fully complete.
            if (ObjectiveResults.Count == 0)
                return 1f;
            float result = 0.0f;
            // Plain mean; for example, completions of 1 and 0.5 give 0.75.
            result = ObjectiveResults.Sum(s => s.ObjectiveCompletion);
            return result / ObjectiveResults.Count;
        }

        public float GetTotalObjectiveXPCompletion()
        {
            if (ObjectiveResults.Count == 0)
                return 1f;
            float result = 0.0f;
            float maxExp = 0f;
            // Ratio of total earned to total possible experience; for example, earned 50 and 0
            // against max 100 and 100 gives 0.25. If every max is 0, the float division returns a
            // non-finite value instead of throwing.
            for (int i = 0; i < ObjectiveResults.Count; i++)
            {
                result += ObjectiveResults[i].EarnedExperience;
                maxExp += ObjectiveResults[i].MaxExperienceEarned;
            }
            return result / maxExp;
        }
        
        /// <summary>
        /// Get data from all UnitResults objects as an IEnumerable
        /// Usefull when you need to cast to specific IUnitResultData types
        /// </summary>
        public IEnumerable<TUnitResultData> GetUnitResultsData<TUnitResultData>() where TUnitResultData : IUnitResultData
        {
            // Data of other types, and null data, are dropped.
            return UnitResults.Select(p => p.Data).OfType<TUnitResultData>();
        }
    }

    /// <summary>
    /// Mission level information caried over into GeoscapeMissionResult and contains all presistent mission information.
    /// </summary>
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class TacMissionResult
    {
        public readonly List<FactionResult> FactionResults = new List<FactionResult>();

        public MissionId MissionId;

        public bool EncounteredMist;

        public bool EncounteredGoo;

        public int EndedAtTurn;

        public FactionResult GetResultByFacionDef(PPFactionDef def)
        {
            // Returns the first faction result with that def, or null if there is none.
            return this.FactionResults.FirstOrDefault(p => p.FactionDef == def);
        }

        /// <summary>
        /// Get data from all UnitResults objects in FactionResults as an IEnumerable
        /// Usefull when you need to cast to specific IUnitResultData types
        /// </summary>
        public IEnumerable<TUnitResultData> GetUnitResultsData<TUnitResultData>() where TUnitResultData : IUnitResultData
        {
            // Flattens the unit results of every faction before filtering by type.
            return this.FactionResults.SelectMany(p => p.UnitResults).Select(p => p.Data).OfType<TUnitResultData>();
        }

        /// <summary>
        /// Helper method to get TacActorUnitResult with matching GeoUnitId.
        /// </summary>
        /// <param name="id"></param>
        public TacActorUnitResult GetUnitResultDataById(GeoTacUnitId id)
        {
            // Searches the units of every faction and returns the first one whose GeoUnitId
            // matches.
            return GetUnitResultsData<TacActorUnitResult>().FirstOrDefault(f => f.GeoUnitId == id);
        }

        /// <summary>
        /// Saving varbatim statistics data page.
        /// </summary>
        public Dictionary<TacticalItemDef, TacticalGameplayStatistics.BodypartEvolutionStatisticsData> BodypartDamageStatistics =
            new Dictionary<TacticalItemDef, TacticalGameplayStatistics.BodypartEvolutionStatisticsData>();
    }
}
