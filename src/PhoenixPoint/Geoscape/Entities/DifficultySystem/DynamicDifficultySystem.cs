/*
 * Adjusts enemy deployment size from the player's recent battle results. Once Init subscribes it
 * to the viewer faction's mission event, each qualifying battle is scored as the product of
 * objective, damage-versus-healing and survival factors. That score is divided by an expected
 * score for the mission's threat level, clamped, and pushed into a fixed-capacity circular buffer.
 * The buffer average then rescales a current and a minimum deployment multiplier for that threat
 * level and, with separate settings, for every other level. GetCalculatedDeployment applies these
 * multipliers to the level's base deployment, bounded by its maximum, and RecordInstanceData and
 * ProcessInstanceData convert the state to and from arrays for saving.
 */
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.DifficultySystem
{
    [SerializeType]
    public class DynamicDifficultySystem
    {
        /// <summary>
        /// All tuning values come from the shared data fetched when the system is constructed.
        /// </summary>
        public DynamicDifficultySettingsDef SettingsDef => _sharedData.DynamicDifficultySettings;

        public GameDifficultyLevelDef[] DifficultyLevels => _sharedData?.DifficultyLevels;

        public GameThreatLevelDef[] ThreatLevels => SettingsDef.ThreatLevels;

        private GameDifficultyLevelDef CurrentDifficulty => _level?.CurrentDifficultyLevel;

        /// <summary>
        /// Used to find the player's faction result inside each mission result.
        /// </summary>
        public PPFactionDef PPFactionDef => _geoFaction?.Def.PPFactionDef;

        /// <summary>
        /// A class, so the *= updates through the dictionary indexer change the stored entry in
        /// place.
        /// </summary>
        public class DeploymentModifier
        {
            public float CurrentDeploymentModifier;
            public float MinDeploymentModifier;
        }

        /// <summary>
        /// Save form of the system; both deployment arrays are indexed by each threat level's
        /// integer value.
        /// </summary>
        [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
        public struct DifficultyInstanceData
        {
            public float[] BattleOutcomes;
            public float[] CurrentDeploymentPerThreatLevel;
            public float[] MinDeploymentPerThreatLevel;
        }

        /// <summary>
        /// Holds the threat-adjusted scores of recent battles; its average drives every multiplier
        /// update.
        /// </summary>
        public CircularBuffer<float> BattleOutcomes;
        private Dictionary<DifficultyThreatLevel, DeploymentModifier> _deploymentModPerThreatLevel;

        private readonly GeoFaction _geoFaction;
        private readonly GeoLevelController _level;
        private readonly SharedData _sharedData;

        public DynamicDifficultySystem(GeoLevelController level)
        {
            _level = level;
            _sharedData = SharedData.GetSharedDataFromGame();

            _geoFaction = _level.ViewerFaction;

            BattleOutcomes = new CircularBuffer<float>(SettingsDef.KeepLatestXBattles);
            // Every threat level starts with current multiplier 1 and its def's initial minimum
            // multiplier; ProcessInstanceData may replace these from a save.
            SetInitialDeploymentValues();
        }

        public void Init()
        {
            // Without this subscription no battle is ever scored; Uninit removes it and tolerates
            // a null faction.
            _geoFaction.MissionPreResultApplyEventHandler += OnMissionEnd;
        }

        public void Uninit()
        {
            if (_geoFaction != null)
                _geoFaction.MissionPreResultApplyEventHandler -= OnMissionEnd;
        }

        private void SetInitialDeploymentValues()
        {
            _deploymentModPerThreatLevel = new Dictionary<DifficultyThreatLevel, DeploymentModifier>();

            // One entry per enum value, so later lookups by any threat level find an entry.
            foreach (DifficultyThreatLevel level in Enum.GetValues(typeof(DifficultyThreatLevel)))
            {
                GameThreatLevelDef threat = GetThreatLevelDef(level);

                var deploymentModifier = new DeploymentModifier()
                {
                    CurrentDeploymentModifier = 1f,
                    MinDeploymentModifier = threat.InitialMinimumDeploymentModifier
                };
                _deploymentModPerThreatLevel.Add(level, deploymentModifier);
            }
        }

        /// <summary>
        /// Example: outcome 0.45 against expected 0.6 gives 0.75, which is then clamped to the
        /// settings' minimum and maximum modifiers.
        /// </summary>
        public float GetBattleOutcomeModifier(float outcome, float expectedOutcome)
        {
            return Mathf.Clamp(outcome / expectedOutcome, SettingsDef.MinBattleOutcomeModifier, SettingsDef.MaxBattleOutcomeModifier);
        }

        /// <summary>
        /// Same formula as GameThreatLevelDef.GetExpectedOutcome at the level's current difficulty:
        /// ExpectedOutcome 0.5 at rating 0.2 gives 0.5 * 0.2 + 0.5 = 0.6.
        /// </summary>
        private float GetExpectedOutcomeValue(GameThreatLevelDef threatLevel)
        {
            return (1 - threatLevel.ExpectedOutcome) * _level.CurrentDifficultyLevel.DifficultyRating + threatLevel.ExpectedOutcome;
        }

        private float CalculateBattleOutcome(GeoMission mission)
        {
            TacMissionResult TacResult = mission.Result;
            GeoSquad playerSquad = mission.Squad;

            // Checked up front so a missing player result fails with a clear message before the
            // factor methods, which all look up the same result.
            if (TacResult.GetResultByFacionDef(PPFactionDef) == null)
                throw new NullReferenceException($"Dynamic difficulty cannot calculate the mission outcome value. TacMissionResult does not contain faction result for the current faction!");

            float objectiveValue = GetObjectiveFactorValue(mission);
            float damageToHealingValue = GetDamageToHealingFactorValue(mission);
            float deathValue = GetDeathFactorValue(mission);

            // When enabled, the analytics client receives each factor and the expected outcome as
            // whole percentages, truncated by the int cast.
            AmplitudeWebClient amplitudeWebClient = AmplitudeWebClient.Instance;
            if (amplitudeWebClient.Enabled)
            {
                amplitudeWebClient.OnMissionEndDifficulty(
                    (int)(objectiveValue * 100),
                    (int)(deathValue * 100),
                    (int)(damageToHealingValue * 100),
                    (int)(GetExpectedOutcomeValue(GetThreatLevelDef(mission.ThreatLevel)) * 100),
                    mission.ThreatLevel.ToString(),
                    mission.MissionDef.name,
                    TacResult.MissionId.ToString()
                   );
            }

            // Multiplicative, so any zero factor zeroes the score; for example objective 0.8,
            // damage factor 0.75 and 5 of 6 survivors give 0.8 * 0.75 * 0.833 = 0.5.
            return objectiveValue * damageToHealingValue * deathValue;
        }

        /// <summary>
        /// Indexes ThreatLevels by the enum's integer value, so the array order must follow the
        /// enum.
        /// </summary>
        public GameThreatLevelDef GetThreatLevelDef(DifficultyThreatLevel threatLevel)
        {
            return SettingsDef.ThreatLevels[(int)threatLevel];
        }

        /// <summary>
        /// Example: base 100 at rating 0.5 gives 150; a minimum multiplier of 0.8 gives a floor of
        /// 120; a maximum of 200 gives a cap of 300; a current multiplier of 1.2 gives 180, which
        /// lies inside the bounds and is floored to 180.
        /// </summary>
        public int GetCalculatedDeployment(GeoMission mission)
        {
            GameThreatLevelDef threat = GetThreatLevelDef(mission.ThreatLevel);

            float currentMod = _deploymentModPerThreatLevel[mission.ThreatLevel].CurrentDeploymentModifier;
            float currentlyDeployment = threat.GetInitialCurrentDeploymentPoint(_level.CurrentDifficultyLevel);
            float minDeployment = currentlyDeployment * _deploymentModPerThreatLevel[mission.ThreatLevel].MinDeploymentModifier;
            float maximumDeployment = threat.GetMaxDeploymentPoint(_level.CurrentDifficultyLevel);

            float modifiedDeployment = currentMod * currentlyDeployment;
            // Keeps the clamp bounds ordered once a growing minimum multiplier pushes the floor
            // above the maximum.
            minDeployment = Math.Min(minDeployment, maximumDeployment);

            return Mathf.FloorToInt(Mathf.Clamp(modifiedDeployment, minDeployment, maximumDeployment));
        }

        private void OnMissionEnd(GeoFaction faction, GeoMission mission, GeoSite site)
        {
            // Short or small battles are skipped entirely, leaving both the buffer and the
            // multipliers unchanged.
            if (IsProperBattle(mission))
            {
                // Logging first makes the battle that just ended part of the average used for
                // readjustment.
                LogBattleOutcome(mission);
                ReadjustThreatLevelMods(mission.ThreatLevel);
            }
        }

        private void ReadjustThreatLevelMods(DifficultyThreatLevel currentThreatLevel)
        {
            // An empty buffer averages to 1.
            float average = BattleOutcomes.DefaultIfEmpty(1).Average();
            // The factor is held at 1 or more, so positive minimum multipliers never shrink; the
            // current multiplier has no such floor and can fall. Example: average 1.2, divider 2
            // and addition 0.5 give a factor of 1.1.
            _deploymentModPerThreatLevel[currentThreatLevel].MinDeploymentModifier *=
                Mathf.Max(average / SettingsDef.MinimumThreatLevelDivider + SettingsDef.MinimumThreatLevelAddition, 1);
            _deploymentModPerThreatLevel[currentThreatLevel].CurrentDeploymentModifier *=
                average / SettingsDef.CurrentThreatLevelDivider + SettingsDef.CurrentThreatLevelAddition;

            // Keys are copied to a list before looping; every other level is scaled with its own
            // dividers and additions.
            foreach (DifficultyThreatLevel level in _deploymentModPerThreatLevel.Keys.ToList())
            {
                if (level != currentThreatLevel)
                {
                    _deploymentModPerThreatLevel[level].MinDeploymentModifier *=
                        Mathf.Max(average / SettingsDef.MinimumOtherThreatLevelDivider + SettingsDef.MinimumOtherThreatLevelAddition, 1);
                    _deploymentModPerThreatLevel[level].CurrentDeploymentModifier *=
                        average / SettingsDef.OtherThreatLevelDivider + SettingsDef.OtherThreatLevelAddition;

                }
            }
        }

        private float GetObjectiveFactorValue(GeoMission mission)
        {
            FactionResult result = mission.Result.GetResultByFacionDef(PPFactionDef);
            return result.GetTotalObjectiveXPCompletion();
        }

        private float GetDamageToHealingFactorValue(GeoMission mission)
        {
            FactionResult factionResult = mission.Result.GetResultByFacionDef(PPFactionDef);
            GeoSquad playerSquad = mission.Squad;

            float takenDamage = 0;
            float healingDone = 0;
            float maxUnitsHP = 0;

            // Max HP counts only units linked to a geoscape character, but damage and healing are
            // summed for every unit result.
            foreach (UnitResult unitResult in factionResult.UnitResults)
            {
                UnitHistory unitHistory = unitResult.MissionHistoryResult;
                TacActorUnitResult tacUnit = (unitResult.Data as TacActorUnitResult);

                if (tacUnit != null && tacUnit.GeoUnitId != GeoTacUnitId.None)
                {
                    GeoCharacter geoCharacter = _level.GetTacUnitById(tacUnit.GeoUnitId) as GeoCharacter;

                    if (geoCharacter != null)
                        maxUnitsHP += geoCharacter.Health.IntMax;
                }

                foreach (UnitHistoryItem item in unitHistory.GetItemsList())
                {
                    if (item.Type == UnitHistoryItemType.DamageReceived)
                    {
                        takenDamage += item.Points;
                    }
                    else if (item.Type == UnitHistoryItemType.HealingDone)
                    {
                        healingDone += item.Points;
                    }
                }
            }

            // Healing enlarges the pool instead of cancelling damage. Example: 30 damage, 100 max
            // HP and 20 healing give 1 - 30/120 = 0.75. The result can go negative if damage
            // exceeds the pool. With no geoscape units the pool is empty and the factor is neutral.
            if (maxUnitsHP + healingDone == 0)
                return 1f;
            return 1 - (takenDamage / (maxUnitsHP + healingDone));
        }

        private float GetDeathFactorValue(GeoMission mission)
        {
            // Only units linked to a geoscape unit count toward survival.
            var allUnits = mission.Result.GetResultByFacionDef(PPFactionDef).UnitResults
                .Select(p => p.Data)
                .OfType<TacActorUnitResult>()
                .Where(t => t.GeoUnitId != GeoTacUnitId.None);

            // Example: 5 of 6 alive gives 0.833.
            int alive = allUnits.Sum(t => t.IsAlive ? 1 : 0);
            int all = allUnits.Count();

            // With no geoscape units, all is zero and the factor is neutral, as nobody was lost.
            return all == 0 ? 1f : (float)alive / all;
        }

        public void LogBattleOutcome(GeoMission mission)
        {
            GameThreatLevelDef threatLevel = GetThreatLevelDef(mission.ThreatLevel);

            float outcome = CalculateBattleOutcome(mission);
            // The raw score is normalised against the threat level's expected score, so meeting
            // expectations gives 1 before clamping.
            float modByThreat = GetBattleOutcomeModifier(outcome, GetExpectedOutcomeValue(threatLevel));

            BattleOutcomes.Add(modByThreat);
        }

        private bool IsProperBattle(GeoMission mission)
        {
            // Both limits are strict: the battle needs more unit results than
            // InvalidBattleLessCharacters and must end after turn InvalidBattleLessTurns.
            if (mission.Result.GetResultByFacionDef(PPFactionDef).UnitResults.Count() <= SettingsDef.InvalidBattleLessCharacters)
                return false;

            return mission.Result.EndedAtTurn > SettingsDef.InvalidBattleLessTurns;
        }

        /// <summary>
        /// Returns the smallest enum value above the given one, or the given one unchanged when it
        /// is already the highest.
        /// </summary>
        public static DifficultyThreatLevel GetNextThreatLevel(DifficultyThreatLevel difficultyThreatLevel)
        {
            DifficultyThreatLevel[] threatLevels = (DifficultyThreatLevel[])Enum.GetValues(typeof(DifficultyThreatLevel));
            foreach (DifficultyThreatLevel threatLevel in threatLevels.OrderBy(x => x))
            {
                if (threatLevel > difficultyThreatLevel)
                {
                    return threatLevel;
                }
            }

            return difficultyThreatLevel;
        }

        /// <summary>
        /// Moves the given number of steps in ascending enum order, with negative steps going down,
        /// clamped to the lowest and highest values; for example, position 1 plus 5 among 4 values
        /// returns the last.
        /// </summary>
        public static DifficultyThreatLevel GetNextThreatLevel(DifficultyThreatLevel difficultyThreatLevel, int levels)
        {
            if (levels == 0)
                return difficultyThreatLevel;

            DifficultyThreatLevel[] threatLevels = (DifficultyThreatLevel[])Enum.GetValues(typeof(DifficultyThreatLevel));
            List<DifficultyThreatLevel> orderedThreats = threatLevels.OrderBy(x => x).ToList();

            var currentThreat = orderedThreats.FindIndex(t => t == difficultyThreatLevel);
            var newThreat = currentThreat + levels;

            if (newThreat >= orderedThreats.Count)
                return orderedThreats.Last();
            else if (newThreat < 0)
                return orderedThreats.First();
            else
                return orderedThreats[newThreat];
        }

        public DifficultyInstanceData RecordInstanceData()
        {
            // Arrays are sized by the entry count but filled at each value's integer, so the enum
            // values must run from 0 without gaps.
            float[] currentDeploymentPerThreatLevel = new float[_deploymentModPerThreatLevel.Count];
            float[] minDeploymentPerThreatLevel = new float[_deploymentModPerThreatLevel.Count];

            foreach (DifficultyThreatLevel enumVariant in Enum.GetValues(typeof(DifficultyThreatLevel)))
            {
                int index = (int)enumVariant;
                currentDeploymentPerThreatLevel[index] = _deploymentModPerThreatLevel[enumVariant].CurrentDeploymentModifier;
                minDeploymentPerThreatLevel[index] = _deploymentModPerThreatLevel[enumVariant].MinDeploymentModifier;
            }

            var data = new DifficultyInstanceData
            {
                BattleOutcomes = BattleOutcomes.ToArray(),
                CurrentDeploymentPerThreatLevel = currentDeploymentPerThreatLevel,
                MinDeploymentPerThreatLevel = minDeploymentPerThreatLevel
            };

            return data;
        }

        public void ProcessInstanceData(DifficultyInstanceData data)
        {
            // A save without outcomes keeps the values set by the constructor.
            if (data.BattleOutcomes == null)
            {
                Debug.LogWarning("Dynamic difficulty has no saved instance data, resetting!");
                return;
            }

            // Restored outcomes go into a buffer sized by the current KeepLatestXBattles.
            BattleOutcomes = new CircularBuffer<float>(data.BattleOutcomes, SettingsDef.KeepLatestXBattles);
            _deploymentModPerThreatLevel = new Dictionary<DifficultyThreatLevel, DeploymentModifier>();

            // Indices map back to threat levels by integer cast, mirroring RecordInstanceData; the
            // current array is read at the same index, so both arrays need the same length.
            for (int i = 0; i < data.MinDeploymentPerThreatLevel.Length; i++)
            {
                DifficultyThreatLevel enumVariant = (DifficultyThreatLevel)i;
                _deploymentModPerThreatLevel.Add(enumVariant,
                    new DeploymentModifier()
                    {
                        CurrentDeploymentModifier = data.CurrentDeploymentPerThreatLevel[i],
                        MinDeploymentModifier = data.MinDeploymentPerThreatLevel[i]
                    });
            }
        }

        #region console Commands
        [ConsoleCommand(Command = "game_difficulty", Description = "Set game difficulty")]
        public static void SetGameDifficulty(IConsole console, params string[] args)
        {
            GeoLevelController controller = GeoLevelController._ConsoleGetLevelController();
            SharedData sharedData = GameUtl.GameComponent<SharedData>();

            // Maps names to the first four DifficultyLevels in order; an unknown name changes
            // nothing, and an empty args array throws.
            switch (args[0])
            {
                case "easy":
                    controller.CurrentDifficultyLevel = sharedData.DifficultyLevels[0];
                    break;
                case "standard":
                    controller.CurrentDifficultyLevel = sharedData.DifficultyLevels[1];
                    break;
                case "hard":
                    controller.CurrentDifficultyLevel = sharedData.DifficultyLevels[2];
                    break;
                case "veryhard":
                    controller.CurrentDifficultyLevel = sharedData.DifficultyLevels[3];
                    break;
                default:
                    break;
            }
        }

        [ConsoleCommand(Command = "test_dyn_diff", Description = "Test dynamic difficulty with a threat level and battle outcome")]
        public static void RegisterBattleCheat(IConsole console, params string[] args)
        {
            GeoLevelController controller = GeoLevelController._ConsoleGetLevelController();
            SharedData sharedData = GameUtl.GameComponent<SharedData>();

            DifficultyThreatLevel threatLevel = DifficultyThreatLevel.Low;
            DynamicDifficultySystem system = controller.DynamicDifficultySystem;
            switch (args[0])
            {
                case "low":
                    threatLevel = DifficultyThreatLevel.Low;
                    break;
                case "medium":
                    threatLevel = DifficultyThreatLevel.Medium;
                    break;
                case "high":
                    threatLevel = DifficultyThreatLevel.High;
                    break;
                case "extreme":
                    threatLevel = DifficultyThreatLevel.Extreme;
                    break;
                default:
                    throw new ConsoleCommandException("Invalid threat level! Possible values are: low, medium, high, extreme");
            }

            // args[1] is the raw outcome, scored and applied exactly as a real battle at the
            // chosen threat level would be.
            float battleOutcome = float.Parse(args[1]);
            float modByThreat = system.GetBattleOutcomeModifier(battleOutcome, system.GetExpectedOutcomeValue(system.GetThreatLevelDef(threatLevel)));

            system.BattleOutcomes.Add(modByThreat);

            // "process" the mission
            controller.DynamicDifficultySystem.ReadjustThreatLevelMods(threatLevel);
        }

        [ConsoleCommand(Command = "dd_prev_battles", Description = "Test dynamic difficulty with a threat level and battle outcome")]
        public static void GetDynamicDifficultyBattleLogs(IConsole console, params string[] args)
        {
            GeoLevelController controller = GeoLevelController._ConsoleGetLevelController();
            DynamicDifficultySystem system = controller.DynamicDifficultySystem;

            foreach (float logs in system.BattleOutcomes)
            {
                console.WriteLine($"{logs}");
            }
        }

        [ConsoleCommand(Command = "dd_modifiers", Description = "Test dynamic difficulty with a threat level and battle outcome")]
        public static void GetDynamicDifficultyModLogs(IConsole console, params string[] args)
        {
            GeoLevelController controller = GeoLevelController._ConsoleGetLevelController();
            DynamicDifficultySystem system = controller.DynamicDifficultySystem;

            foreach (KeyValuePair<DifficultyThreatLevel, DeploymentModifier> logs in system._deploymentModPerThreatLevel)
            {
                console.WriteLine($"{logs.Key} - min {logs.Value.MinDeploymentModifier}; current {logs.Value.CurrentDeploymentModifier}");
            }
        }

        [ConsoleCommand(Command = "max_dynamic_diff", Description = "Set the max dynamic difficulty")]
        public static void SetMaxDynamicDifficulty(IConsole console, params string[] args)
        {
            GeoLevelController controller = GeoLevelController._ConsoleGetLevelController();
            DynamicDifficultySystem system = controller.DynamicDifficultySystem;
            DynamicDifficultySettingsDef settings = system.SettingsDef;

            // With both multipliers at 1000 and a positive base deployment, the floor is lowered
            // to the cap and every level deploys its maximum through the clamp in
            // GetCalculatedDeployment.
            var mods = system._deploymentModPerThreatLevel;
            foreach (var mod in mods)
            {
                mods[mod.Key].MinDeploymentModifier = 1000;
                mods[mod.Key].CurrentDeploymentModifier = 1000;
            }

            // Adds as many maximum outcomes as the buffer's capacity, so later averages start from
            // the maximum modifier.
            for (int i = 0; i < settings.KeepLatestXBattles; i++)
            {
                system.BattleOutcomes.Add(settings.MaxBattleOutcomeModifier);
            }
        }
        #endregion
    }
}
