/*
 * Auto-resolves a tactical mission into a TacMissionResult without playing it. SimulateMission
 * compares an estimated player strength against the enemy's deployment points to get a success
 * rate and an end turn. It then builds randomized deployments for each participant and wounds
 * player units according to that rate. It also sets faction states and objective experience,
 * spends ammo, and moves dead units' gear into the environment's result. When the player wins, it
 * paralyses capturable enemies. _sharedData and _defRepo are set in Start and _level on the first
 * simulation, so Start must run before SimulateMission.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Research.Requirement;
using PhoenixPoint.Geoscape.Entities.Research.Reward;
using PhoenixPoint.Geoscape.Levels.Objectives;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.ActorsInstance;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
	public class TacticalBattleSimulator:MonoBehaviour
	{
		/// <summary>
		/// Scales the player strength from CalculateStength before it is rounded and compared, so 2
		/// doubles the player's side and raises the success rate.
		/// </summary>
		public float StrengthMultiplier = 1f;
        public bool Enabled { get; set; }
        /// <summary>
        /// Looked up on the first SimulateMission call and reused after that.
        /// </summary>
        private GeoLevelController _level;
		private SharedData _sharedData;
		private DefRepository _defRepo;

		private void Start()
        {
            // Resolved once; the success estimate, capture and objective steps all dereference
            // these, so they must exist before any simulation.
            _sharedData = GameUtl.GameComponent<SharedData>();
            _defRepo = GameUtl.GameComponent<DefRepository>();
        }

		public TacMissionResult SimulateMission(GeoMission mission, PlayTacticalGameLevelResult gameParams)
		{
			// Lazy lookup, so the level controller only has to exist when a mission is simulated.
			if(_level == null)
            {
                _level = GeoLevelController._ConsoleGetLevelController();
            }
			TacMissionResult result= new TacMissionResult();

			// The level params must be TacticalGameParams or this cast throws.
			var missionData = ((TacticalGameParams)gameParams.LevelSceneBinding.LevelParams).MissionDef.MissionData;
			var player = _level.ViewerFaction;

			// Guarantees an environment participant, so the First call below cannot throw and
			// structural targets and dropped gear have a faction result to land in.
			if (!missionData.MissionParticipants.Any(p => p.ParticipantKind == TacMissionParticipant.Environment))
            {
				missionData.AddEnvironment(_level.EnvironmentFactionDef.PPFactionDef);
            }
			var environmentFaction = missionData.MissionParticipants.First(f => f.ParticipantKind == TacMissionParticipant.Environment);

			foreach (var participant in missionData.MissionParticipants)
            {
				// Every deploy entry gets instance data before the strength estimate and
				// deployment generation read it.
				participant.ActorDeployData.ForEach(a => { a.InitializeInstanceData(); });
            }

			// The rate is capped at 1. The end turn is stored in the result and also sizes each
			// participant's reinforcements below.
			var missionSuccessRate = CalculateMissionSuccess(missionData, out result.EndedAtTurn);

			foreach (var participant in missionData.MissionParticipants)
            {
				FactionResult factionResult = new FactionResult();
				factionResult.FactionDef = participant.FactionDef;
				factionResult.ObjectiveResults = new List<ObjectiveResult>();
				factionResult.SkillPoints = 0;
				// The budget includes reinforcements accrued up to the simulated end turn.
				var deployments = GenerateDeployment(missionData.MissionType,participant, result.EndedAtTurn);

				if (participant.ParticipantKind == TacMissionParticipant.Environment)
				{
					// A single structural target is added with max health 100, scaled by the
					// integrity fraction; integrity 0.4 gives 40, while sabotage missions start it
					// at 0.
					if (missionData.CrateStructuralTargets)
					{
						StructuralTargetInstanceData structuralTargetInstanceData = new StructuralTargetInstanceData();
						structuralTargetInstanceData.AdditionalGameTags = new List<GameTagDef>();
						structuralTargetInstanceData.Stats = new List<BaseStat>()
						{
							new StatusStat()
							{
								Name = StatModificationTarget.Health.ToString(),
							}
						};
						StatusStat structuralStat = (StatusStat)structuralTargetInstanceData.Stats.First();
						structuralStat.SetMax(100,true);
						var structuralIntegrity = structuralStat.Max*missionData.StructuralTargetsIntegrity;
						if (missionData.MissionType is SabotageZoneMissionTypeDef)
                        {
							structuralIntegrity = 0;
                        }

						structuralStat.Set(structuralIntegrity, true);
						deployments.Add(structuralTargetInstanceData);
					}
				}
				// Only deployments that implement IUnitResultHolder become unit results.
				foreach (IUnitResultHolder unitResultHolder in deployments.OfType<IUnitResultHolder>())
                {
					factionResult.UnitResults.Add(new UnitResult(unitResultHolder.GenerateUnitResultData(),new UnitHistory()));
                }
				result.FactionResults.Add(factionResult);
            }

			var playerResult = result.GetResultByFacionDef(_level.ViewerFactionDef.PPFactionDef);

			// Damage is applied before the win check, so the outcome depends on who survives it.
			ApplyPlayerDamage(missionSuccessRate, playerResult);

			// The player wins if at least one of their actors is still alive.
			var playerWon = playerResult.UnitResults.Select(s => s.Data).OfType<TacActorUnitResult>().Where(u => u.IsAlive).Any();

			foreach (var factionResult in result.FactionResults)
			{
				// Matches the result back to its participant by faction def; throws if none
				// matches.
				var data = missionData.MissionParticipants.First(p => p.FactionDef == factionResult.FactionDef);

				ResolveObjectives(missionData, data, factionResult, missionSuccessRate, playerWon);
				foreach (var unit in factionResult.UnitResults.Select(s => s.Data).OfType<TacActorUnitResult>())
				{
					// Defeated factions lose every actor; a zero max is raised to 100 first so the
					// unit has a defined health range at 0.
					if (factionResult.State == TacFactionState.Defeated)
					{
						if (unit.Health.Max == 0)
						{
							unit.Health.Max = 100;
						}
						unit.Health.Value = 0;
					}
				}

				// The environment neither spends ammo nor drops gear, but it still takes part in
				// experience assignment below.
				if(data.ParticipantKind != TacMissionParticipant.Environment)
                {
					ConsumeAmmo(factionResult);
					DropDeadUnitGear(factionResult, result.GetResultByFacionDef(_level.EnvironmentFactionDef.PPFactionDef));
				}
				AssignActorExperience(factionResult);
            }
			// Runs after the loop because it needs the faction states that ResolveObjectives just
			// set.
			ParalizeUnits(result);

			result.EncounteredGoo = true;
			result.EncounteredMist = true;

			result.BodypartDamageStatistics = new Dictionary<TacticalItemDef, TacticalGameplayStatistics.BodypartEvolutionStatisticsData>();
			// Clears runtime defs of the listed types from the repository once the result is
			// built.
			Global.ForEach(_clearRuntimeDefs, type => { _defRepo.ClearRuntimeDefs(type,true); });
			return result;
		}

		/// <summary>
		/// Each magazine with charges loses half its capacity, rounded up and capped at what
		/// remains. For example, ChargesMax 9 and Charges 3 gives min(3, ceil(4.5)) = 3, which
		/// empties it. Mounted items are only considered when the unit also has equipment items.
		/// </summary>
		private void ConsumeAmmo(FactionResult result)
        {
			float averageAmmoLoss = 0.5f;
			foreach (var unit in result.UnitResults.Select(s => s.Data).OfType<TacActorUnitResult>())
			{
				if (unit.EquipmentItems != null)
				{
					var items = unit.EquipmentItems.ToList();
					if (unit.MountedEquipmentItems != null)
                    {
						items.AddRange(unit.MountedEquipmentItems);
                    }
					foreach (var item in items)
					{
						if (item.Ammo != null)
						{
							foreach (var ammo in item.Ammo)
							{
								if (ammo.Charges > 0)
								{
									var loss = Mathf.Min(ammo.Charges, Mathf.CeilToInt(ammo.ItemDef.ChargesMax * averageAmmoLoss));
									ammo.Charges -= loss;
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Dead units that carried equipment leave an item container in the environment's results.
		/// It holds their equipment plus inventory, minus destroyed items. The player's gear is
		/// never destroyed.
		/// </summary>
		private void DropDeadUnitGear(FactionResult result, FactionResult enviornemnt)
        {
			int chanceToDestory = 85;
			if(result.FactionDef == _level.ViewerFactionDef.PPFactionDef)
            {
				chanceToDestory = 0;
            }
			foreach (var unit in result.UnitResults.Select(s => s.Data).OfType<TacActorUnitResult>())
			{
				if (!unit.IsAlive)
				{
					if (unit?.EquipmentItems?.Any()==true)
					{
						ItemContainerResult itemContainerResult = new ItemContainerResult();
						itemContainerResult.InventoryItems = new List<ItemData>(unit.EquipmentItems);
						if (unit.InventoryItems != null)
                        {
							itemContainerResult.InventoryItems.AddRange(unit.InventoryItems);
                        }
						foreach (var item in itemContainerResult.InventoryItems.ToList())
						{
							// Integer Range excludes its upper bound, so this yields 1..99; with a
							// threshold of 85, 84 of those 99 values destroy the item, about 85%.
							var random = UnityEngine.Random.Range(1, 100);
							if (random < chanceToDestory)
                            {
								itemContainerResult.InventoryItems.Remove(item);
							}
						}
						enviornemnt.UnitResults.Add(new UnitResult(itemContainerResult, new UnitHistory()));
					}
				}
			}
		}
		/// <summary>
		/// Captures enemies only when the player won. The capture budget is the number of
		/// paralysing weapons across the equipment of all player units, so two soldiers with one
		/// such weapon each allow two captures. The budget is shared across all defeated enemy
		/// factions in order.
		/// </summary>
		private void ParalizeUnits(TacMissionResult result)
		{
			var playerFactionResult = result.GetResultByFacionDef(_level.ViewerFactionDef.PPFactionDef);
			if (playerFactionResult.State != TacFactionState.Won)
			{
				return;
			}
			DamageKeywordDef paralyzeKeyword = _sharedData.SharedDamageKeywords.ParalysingKeyword;
			var playerharm = playerFactionResult.UnitResults.Select(ur => ur.Data).OfType<TacActorUnitResult>().SelectMany(s => s.EquipmentItems).Select(i => i.ItemDef).OfType<WeaponDef>();
			var playerparalyze = playerharm.Count(w => w.DamagePayload.DamageKeywords.Any(kw => kw.DamageKeywordDef == paralyzeKeyword));
			int numberOfUnits = playerparalyze;

			if (numberOfUnits == 0)
			{
				return;
			}

			// Actors that satisfy a tracked research requirement are captured before the others.
			var requirements = _level.ViewerFaction.Objectives.OfType<ResearchRequirementGeoFactionObjective>()
				.Select(s => s.TrackingRequirement).OfType<IActorResearchRequirement>().ToArray();

			foreach (FactionResult factionResult in result.FactionResults)
			{
				if (factionResult == playerFactionResult || factionResult.FactionDef == _level.EnvironmentFactionDef.PPFactionDef || factionResult.State != TacFactionState.Defeated)
                {
					continue;
                }
				// Only actors whose base def is in the Phoenix faction's capturable list can be
				// taken.
				var actors = factionResult.UnitResults.Select(s => s.Data).OfType<TacActorUnitResult>().Where(a => _level.PhoenixFaction.FactionDef.CapturableActors.Contains(a.TacticalActorBaseDef)).ToList();
				var priorityCapture = actors.Where(u => requirements.Any(r => r.IsValidUnit(u))).ToList();
				var normalCapture = actors.Where(u => !priorityCapture.Contains(u)).ToList();
				for (; numberOfUnits > 0 && (priorityCapture.Any() || normalCapture.Any()); numberOfUnits--)
				{
					TacActorUnitResult actor = null;
					if (priorityCapture.Any())
                    {
						actor = priorityCapture.GetRandomElement();
						priorityCapture.Remove(actor);
					}
					else
                    {
						actor = normalCapture.GetRandomElement();
						normalCapture.Remove(actor);
 					}
					// A captured actor is set back to 1 health and marked paralysed rather than
					// left dead.
					actor.Health.Value = 1;
					actor.Statuses.Add(new StatusResult()
					{
						Def = _sharedData.SharedGameTags.ParalyzedStatus
					});
				}
			}
		}
		/// <summary>
		/// The enemy is the first participant that the mission type marks as the player's mutual
		/// enemy. Unique zero-cost enemy actors add their own strength on top of initial and
		/// reinforcement points. The player is assumed to remove a fifth of its strength per turn.
		/// With player 400 and enemy 500, that is 80 per turn, so turnEnd = ceil(500 / 80) = 7 and
		/// success = min(1, 0.8) = 0.8.
		/// </summary>
		private float CalculateMissionSuccess(TacMissionData missionData, out int turnEnd)
		{
			var player = missionData.MissionParticipants.First(f => (UnityEngine.Object)f.FactionDef == (UnityEngine.Object)_level.ViewerFaction.Def.PPFactionDef);
			var enemyParticipant = missionData.MissionType.ParticipantsRelations.FirstOrDefault(r => r.FirstParticipant == TacMissionParticipant.Player && r.MutualRelation == FactionRelation.Enemy).SecondParticipant;
			var enemy = missionData.MissionParticipants.First(f => f.ParticipantKind == enemyParticipant);

			var playerStrength = Mathf.RoundToInt(CalculateStength(player.ActorDeployData) * StrengthMultiplier);

			var enemyStrength = (int)enemy.InitialDeploymentPoints;
			var reinforcements = enemy.ReinforcementDeltaPerTurn;
			int startOfTurnStrength = playerStrength / 5;
			int numberOfTurns = startOfTurnStrength > 0 ? Mathf.CeilToInt(enemy.InitialDeploymentPoints / startOfTurnStrength) : 10;

			enemyStrength += (int)Mathf.Min(enemy.ReinforcementDeploymentPoints, enemy.ReinforcementDeltaPerTurn * numberOfTurns);
			foreach (var uniqueDeploy in enemy.ActorDeployData.Where(d => d.Unique && d.DeployCost == 0))
			{
				enemyStrength += CaclulateUniqueEnemyActorStrength(uniqueDeploy);
			}

			int turnEndMin = 1;
			// Without any per-turn strength, the mission ends on turn 1.
			if (startOfTurnStrength > 0)
			{
				turnEndMin = Mathf.CeilToInt(enemyStrength / (float)startOfTurnStrength);
			}
			turnEnd = turnEndMin;

			var missionSuccess = Mathf.Min(1, playerStrength / (float)enemyStrength);
			Debug.Log($"Auto-resolving mission '{missionData.MissionType}', {playerStrength} vs {enemyStrength} ({Mathf.RoundToInt(missionSuccess * 100) / 100f} success rate)");
			return missionSuccess;
		}

		/// <summary>
		/// Builds a random roster from a point budget: initial points plus the smaller of the
		/// reinforcement pool and delta times turns, with that reinforcement part capped at 5000.
		/// With delta 100, 7 turns and a pool of 2000, the reinforcement part is 700. Morph targets
		/// found during the scan are appended as unique priority entries costing 1. The loop
		/// re-reads Count, so these appended entries are scanned as well.
		/// </summary>
		private List<TacActorBaseInstanceData> GenerateDeployment(TacMissionTypeDef missionTypeDef, TacMissionFactionData participant, int turns)
		{
			TacMissionTypeParticipantData participantData = missionTypeDef.GetParticipantData(participant.ParticipantKind);
			int reinforcements = (int)Math.Min(participant.ReinforcementDeploymentPoints, participant.ReinforcementDeltaPerTurn * turns);
			reinforcements = Mathf.Min(reinforcements, 5000);
			float deploymentPoints = participant.InitialDeploymentPoints + reinforcements;
			List<TacActorBaseInstanceData> units = new List<TacActorBaseInstanceData>();
			List<ActorDeployData> deployData = participant.ActorDeployData.ToList();

			for (int i = 0; i < deployData.Count; i++)
			{
				var actorDeploy = deployData[i];
				actorDeploy.InitializeInstanceData();
				var mission = actorDeploy.ComponentSetDef.GetComponentDef<CharacterBodyStateDef>()?.BodyPartsDefs
					.FirstOrDefault()?.Abilities.OfType<MorphIntoActorAbilityDef>()?.FirstOrDefault();
				if (mission?.ActorComponentSetDef != null)
				{
					ActorDeployData morphDef = new ActorDeployData(new TacActorData() { ComponentSetTemplate = mission.ActorComponentSetDef });
					morphDef.DeployCost = 1;
					morphDef.Unique = true;
					morphDef.DeployWithPriority = true;
					morphDef.CanBeInitialDeployment = true;
					morphDef.ChanceWeight = 1;
					deployData.Add(morphDef);
				}

				// Actors with no health and no stats get a fresh health stat at full 100.
				if (((TacActorBaseInstanceData)actorDeploy.InstanceData).Health <= 0)
				{
					var data = actorDeploy.InstanceData as TacActorBaseInstanceData;
					if (data.Stats == null)
					{
						data.Stats = new List<BaseStat>();
						data.Statuses = new List<Base.Entities.Statuses.Status>();
						var stat = new StatusStat()
						{
							Name = StatModificationTarget.Health.ToString(),
						};
						stat.SetMax(100, true);
						stat.SetToMax();
						data.Stats.Add(stat);
					}
				}
			}

			// The limits are cloned, so counting spawns here leaves the mission type's own limits
			// untouched.
			var actorDeployLimit = participantData?.ActorDpeloyLimit?.Select(s => s.Clone()).ToList() ?? new List<ActorDeployLimit>();

			List<ActorDeployData> eligibleActors = new List<ActorDeployData>();
			while (deployData.Any())
			{
				eligibleActors.Clear();
				eligibleActors.AddRange(deployData);
				// Unique or priority entries are always picked before any others and bypass the
				// deploy limits.
				if (eligibleActors.Any(d => d.Unique || d.DeployWithPriority))
				{
					Global.Filter(eligibleActors, d => d.Unique || d.DeployWithPriority);
				}
				else
				{
					ApplyDeploymentLimitsFilter(eligibleActors, actorDeployLimit);
				}


				if (eligibleActors.Count == 0)
				{
					deployData.Clear();
					break;
				}
				// Picks by ChanceWeight. The chosen instance is cloned, so repeated picks of one
				// entry give independent units.
				var deployment = UnityUtil.WeightedRandomElement(eligibleActors, w => w.ChanceWeight);
				var instance = (TacActorBaseInstanceData)deployment.InstanceData.Clone();
				if (instance is CrateItemContainerInstanceData crateInstance)
				{
					FillEquipmentCrateData(deployment, crateInstance);
				}
				instance.TacticalActorBaseDef = deployment.ComponentSetDef.GetComponentDef<TacticalActorBaseDef>();
				units.Add(instance);

				deploymentPoints -= deployment.DeployCost;
				// Counts the spawn against every limit that applies to this actor, which the next
				// iteration's filter reads.
				Global.ForEach(actorDeployLimit.Where(l => l.IsApplicableToActor(deployment)),
					l => l.SpawnedCount++);
				if (deployment.Unique)
				{
					deployData.Remove(deployment);
				}

				// Costs are checked only after a pick, so the first pick can exceed the budget.
				// Non-unique entries stay and can repeat until they no longer fit.
				deployData.RemoveAll(d => d.DeployCost > deploymentPoints);
			}
			return units;
		}
		private static void FillEquipmentCrateData(ActorDeployData deployment, CrateItemContainerInstanceData instance)
		{
			// Replaces any inventory with freshly rolled items; each one becomes item data with an
			// empty own-tag list.
			instance.InventoryItems = new List<ItemData>();

			InventorySupplementComponentDef equipments = deployment.ComponentSetDef.GetComponentDef<InventorySupplementComponentDef>();
			// The def rolls the items, by the rules that an actor's own supplement follows.
			foreach (ItemDef itemDef in equipments.RollItemDefs())
			{
				var item = new Geoscape.Entities.GeoItem(itemDef).ToItemData();
				item.OwnTags = new List<GameTagDef>();
				instance.InventoryItems.Add(item);
			}
		}

		/// <summary>
		/// Without limits the list is unchanged. While any limit is short of its minimum, only
		/// actors covered by such a limit that still allows spawning stay eligible, which fills
		/// minimums first. After that, an actor is dropped if any limit that applies to it forbids
		/// further spawns.
		/// </summary>
		private void ApplyDeploymentLimitsFilter(List<ActorDeployData> eligibleActors, List<ActorDeployLimit> actorDeployLimit)
		{
			if (actorDeployLimit.Count == 0)
			{
				return;
			}
			var minDeploymentLimits = actorDeployLimit.Where(limit => !limit.HasMinSpawnReached);
			if (minDeploymentLimits.Any())
			{
				Global.Filter(eligibleActors,
					actor => minDeploymentLimits.Any(
						limit => limit.AllowsSpawning && limit.IsApplicableToActor(actor)));
				return;
			}
			Global.Filter(eligibleActors, actor => actorDeployLimit.All(limit => limit.AllowsSpawning || !limit.IsApplicableToActor(actor)));
		}

		/// <summary>
		/// Each objective is completed at the success rate: reward 100, multiplier 1.5 and success
		/// 0.8 give max 150 and earned 120. Skill points are the truncated total earned times the
		/// shared conversion rate. The player's state follows playerWon. Other factions are found
		/// by a relation in either order: enemies get the opposite state, friends the same, and
		/// anyone else stays Playing.
		/// </summary>
		private void ResolveObjectives(TacMissionData missionData, TacMissionFactionData participant, FactionResult factionResult, float missionSuccessRate, bool playerWon)
        {
			foreach(var objective in missionData.MissionType.GetMissionObjectiveData(participant.ParticipantKind))
            {
				float missionSucessOfObjective= missionSuccessRate;

				factionResult.ObjectiveResults.Add(new ObjectiveResult
				{
					ObjectiveCompletion = missionSucessOfObjective,
					//Base xp * faction xp multi.
					MaxExperienceEarned = (int)(objective.ExperienceReward * participant.ExperienceMultiplier),
					EarnedExperience = (int)(objective.ExperienceReward * participant.ExperienceMultiplier * missionSucessOfObjective)
				});
			}
			factionResult.SkillPoints += (int)(factionResult.ObjectiveResults.Sum(s => s.EarnedExperience) * _sharedData.ExpConvertedToSkillpoints);
			if (participant.ParticipantKind == TacMissionParticipant.Player)
            {
				factionResult.State = playerWon ? TacFactionState.Won : TacFactionState.Defeated;
                return;
            }
			var playerRelation = missionData.MissionType.ParticipantsRelations.FirstOrDefault(r => (r.FirstParticipant == TacMissionParticipant.Player && r.SecondParticipant == participant.ParticipantKind)
					|| (r.FirstParticipant == participant.ParticipantKind && r.SecondParticipant == TacMissionParticipant.Player));

			switch (playerRelation.MutualRelation)
            {
				case FactionRelation.Enemy:
					factionResult.State = playerWon ? TacFactionState.Defeated : TacFactionState.Won; 
					break;
				case FactionRelation.Friend:
					factionResult.State = playerWon ? TacFactionState.Won : TacFactionState.Defeated;
					break;
				default:
					factionResult.State = TacFactionState.Playing;
					break;
            }
        }
		/// <summary>
		/// Splits the faction's earned objective experience evenly among living actors with valid
		/// progression, using integer division. For example, 120 across 7 actors gives 17 each.
		/// With no such actors, nothing is assigned and nothing is divided.
		/// </summary>
		private void AssignActorExperience(FactionResult factionResult)
		{
			var assigns = factionResult.UnitResults.Select(s => s.Data).OfType<TacActorUnitResult>()
				.Where(c => c.IsAlive && (c.LevelProgression?.IsValid ?? false)).ToList();

			var experienceEarned = factionResult.ObjectiveResults.Sum(s => s.EarnedExperience);
			foreach (var unit in assigns)
            {
				var individual = experienceEarned / assigns.Count;
				unit.LevelProgression.AddExperience(individual);
            }
		}
		/// <summary>
		/// The value returned is the actor's deploy cost plus half its gear cost, its stats, and
		/// its skill cost divided by 1.5.
		/// </summary>
		private int CaclulateUniqueEnemyActorStrength(ActorDeployData actor)
        {
			var deployCost = (int)actor.DeployCost;

			// Requires character data; each item group uses its item-data list when present and
			// otherwise its plain def list.
			TacCharacterData instanceData = (TacCharacterData)actor.ActorInstance;

			List<ItemDef> itemDefs = new List<ItemDef>();
			if (instanceData.EquipmentItemsData != null)
            {
				itemDefs.AddRange(instanceData.EquipmentItemsData.Select(s => s.ItemDef));
			}
			else
			{
				itemDefs.AddRange(instanceData.EquipmentItems);
			}
			if (instanceData.BodypartItemsData != null)
			{
				itemDefs.AddRange(instanceData.BodypartItemsData.Select(s => s.ItemDef));
			}
			else
			{
				itemDefs.AddRange(instanceData.BodypartItems);
			}
			if (instanceData.InventoryItemsData != null)
			{
				itemDefs.AddRange(instanceData.InventoryItemsData.Select(s => s.ItemDef));
			}
			else
			{
				itemDefs.AddRange(instanceData.InventoryItems);
			}
			float teamslots = 0;
			foreach (ItemDef itemDef in itemDefs)
            {
				teamslots += ((TacticalItemDef)itemDef).DeploymentCost;
            }
			teamslots /= 2;
			int stats = instanceData.Strength + instanceData.Speed +instanceData.Will;
			float skillPoints = instanceData.Abilites.Sum(s => s.CharacterProgressionData?.SkillPointCost ?? 0) / 1.5f;
			// For example, deploy cost 20, gear costs totalling 30 (halved to 15), stats 10+12+8
			// and skill cost 9 (divided to 6) give 20 + 15 + 30 + 6 = 71.
			return Mathf.RoundToInt(deployCost + teamslots + stats + skillPoints);
        }

		/// <summary>
		/// Each actor starts at 50, or 800 for vehicles. To that it adds half its gear deployment
		/// cost, scaled per item by the first magazine's fill, its weighted stats and its skill
		/// cost divided by 1.5. The sum is then multiplied by the status and overload factors. The
		/// total is scaled by 0.5 + count/8, so 1 actor gives 0.625, 4 give 1.0 and 8 give 1.5.
		/// </summary>
		private int CalculateStength(List<ActorDeployData> actors)
        {
			float strength = 0;

			for (int i = 0; i < actors.Count; i++)
            {
				var actor = (TacCharacterData)actors[i].ActorInstance;

				float baseStrength = 50;
                if (actor.ComponentSetTemplate.GetComponentDef<TacticalActorDef>().GameTags.Contains(_sharedData.SharedGameTags.VehicleTag))
                {
					baseStrength = 800;
				}

				List<ItemData> itemDatas = new List<ItemData>();
				if (actor.EquipmentItemsData != null)
				{
					itemDatas.AddRange(actor.EquipmentItemsData);
				}
				if (actor.BodypartItemsData != null)
				{
					itemDatas.AddRange(actor.BodypartItemsData);
				}
				if (actor.InventoryItemsData != null)
				{
					itemDatas.AddRange(actor.InventoryItemsData);
				}

				float gearStrength = 0;
				foreach (var itemData in itemDatas)
				{
					float current = 1;
					if (itemData.Ammo != null && itemData.Ammo.Count > 0)
                    {
						var ammo = itemData.Ammo[0];
						current = ammo.Charges / (float)ammo.ItemDef.ChargesMax;
					}
					gearStrength += ((TacticalItemDef)itemData.ItemDef).DeploymentCost*current;
				}
				gearStrength /= 2;
				float statStrength = 0;
				float statMulti = 1;
				if (actor.Stats.Any())
				{
					// Endurance counts once, speed and willpower 1.5 times each, and health a
					// tenth; all four stats must be present when any stats exist.
					statStrength = +(float)actor.Stats.First(s => s.Name == StatModificationTarget.Endurance.ToString())
						+ (float)actor.Stats.First(s => s.Name == StatModificationTarget.Speed.ToString()) * 1.5f
						+ (float)actor.Stats.First(s => s.Name == StatModificationTarget.Willpower.ToString()) * 1.5f;

					statStrength += (float)actor.Stats.First(s => s.Name == StatModificationTarget.Health.ToString()) / 10f;
					var maxload = actor.Stats.FirstOrDefault(s => s.Name == StatModificationTarget.CarryWeight.ToString()) as StatusStat;

					if (maxload != null)
                    {
						// Carrying more than the max carry weight cuts this actor's strength by a
						// fifth.
						if (itemDatas.Sum(s => s.ItemDef.CombinedWeight())>maxload.IntMax)
                        {
							statMulti = 0.8f;
                        }
                    }
				}

				float skillPoints = (int)actor.Abilites.Sum(s =>  s.CharacterProgressionData?.SkillPointCost ?? 0);
				skillPoints /= 1.5f;

				float exhaustedMulti = actor.Statuses.Any(s => s is ExhaustedStatus) ? 0.5f : 1;
				// Fatigue overrides exhaustion, so an actor with both statuses is scaled by 0.75,
				// not 0.5.
				exhaustedMulti = actor.Statuses.Any(s => s is FatigueStatus) ? 0.75f : exhaustedMulti;
				baseStrength += gearStrength;
				baseStrength += statStrength;
				baseStrength += skillPoints;
				baseStrength *= exhaustedMulti;
				baseStrength *= statMulti;
				strength += baseStrength;
			}

			var teamScaling = 0.5f + actors.Count / 8f;
			strength *= teamScaling;
			strength = Mathf.RoundToInt(strength);
			return (int)strength;
        }
		/// <summary>
		/// Treats the living units' summed health as a pool and removes single points from random
		/// units; a unit leaves the pool at 0. At or below 0.5 the whole pool is removed, and at
		/// 0.99 or above nothing is. With three units at 100 and success 0.75, a draw of 0.45
		/// removes 135 points.
		/// </summary>
		private void ApplyPlayerDamage(float missionSuccess, FactionResult factionResult)
        {
			var units = factionResult.UnitResults.Select(s => s.Data).OfType<TacActorUnitResult>()
				.Where(s => s.IsAlive).ToList();
			int numberOfUnits = (int)units.Sum(s => s.Health.Value);

			int numberOfUnitsToKill = 0;

			RangeData range = new RangeData(1, 1);
			if (missionSuccess <= 0.5f)
			{
				numberOfUnitsToKill = numberOfUnits;
			}
			else if (missionSuccess <= 0.6f) //50-60%
			{
				range = new RangeData(0.8f, 0.9f);
			}
			else if (missionSuccess <= 0.7f) // 60-70%
			{
				range = new RangeData(0.6f, 0.7f);
			}
			else if (missionSuccess <= 0.8f)// 70-80%
			{
				range = new RangeData(0.4f, 0.5f);
			}
			else if (missionSuccess <= 0.9f) //80-90%
			{
				range = new RangeData(0.2f, 0.3f);
			}
			else if (missionSuccess < 0.99f)//90-99%
			{
				range = new RangeData(0.1f, 0.2f);
			}
			else
			{
				range = new RangeData(0, 0);
			}
			// With the range left at 1..1, the lowest band also removes the whole pool here.
			numberOfUnitsToKill = Mathf.CeilToInt(range.RandomValue() * numberOfUnits);

			for (; numberOfUnitsToKill > 0 && units.Count > 0; numberOfUnitsToKill--)
			{
				var data = UnityUtil.GetRandomElement(units);
				data.Health.Value--;
				if (data.Health.Value <= 0)
				{
					units.Remove(data);
				}
			}
		}

		/// <summary>
		/// Cleared from the def repository at the end of every simulation.
		/// </summary>
		private static readonly Type[] _clearRuntimeDefs = new Type[] { typeof(TacMissionDef), typeof(ViewElementDef), typeof(CharacterBodyStateDef), typeof(ComponentSetDef), typeof(InventorySupplementComponentDef) };


	}
}
