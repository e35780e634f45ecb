/*
 * Keeps one tactical faction's shared AI memory: its current enemies, how much aggro each hostile
 * actor has built up, which actors are high-priority targets, a mist voxel count and cached shot
 * scores. Level events registered in OnLevelStart feed the aggro table while play goes on.
 * BeforeAIActorEvaluation rebuilds the enemy snapshot, empties the shot cache and drops dead
 * actors before each AI actor is scored. The high-priority set and aggro table go into the
 * faction's saved data through RecordInstanceData and come back through ProcessInstanceData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PhoenixPoint.Tactical.AI;
using Base;
using Base.AI;
using Base.Core;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using PhoenixPoint.Tactical.Levels.Mist;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI
{
	public class AIBlackboard
	{
		public AIBlackboard(TacticalFaction faction)
		{
			this._faction = faction;
		}

		public AISettingsDef AISettingsDef
		{
			get
			{
				return this._faction.TacticalLevel.SharedData.AISettingsDef;
			}
		}

		/// <summary>
		/// Must be paired with OnLevelEnd on the same level. The handlers are removed by the same
		/// method groups, so the level's events stop holding this blackboard.
		/// </summary>
		public void OnLevelStart()
		{
			this._faction.TacticalLevel.ActorDeathEvent += this.TryIncreaseActorAggroOnActorKilled;
			this._faction.TacticalLevel.ActorEnteredPlayEvent += this.TryIncreaseActorAggroOnActorEnteredPlay;
			this._faction.TacticalLevel.ActorExitedPlayEvent += this.OnActorExitedPlayEvent;
			this._faction.TacticalLevel.AbilityActivatingEvent += this.TryIncreaseActorAggroOnAbilityUsed;
		}

		public void OnLevelEnd()
		{
			this._faction.TacticalLevel.ActorDeathEvent -= this.TryIncreaseActorAggroOnActorKilled;
			this._faction.TacticalLevel.ActorEnteredPlayEvent -= this.TryIncreaseActorAggroOnActorEnteredPlay;
			this._faction.TacticalLevel.ActorExitedPlayEvent -= this.OnActorExitedPlayEvent;
			this._faction.TacticalLevel.AbilityActivatingEvent -= this.TryIncreaseActorAggroOnAbilityUsed;
		}

		/// <summary>
		/// Merges the loaded sets into whatever the collections already hold rather than replacing
		/// them.
		/// </summary>
		public void ProcessInstanceData(TacFactionData factionData)
		{
			this._highPriorityTargets.AddRange(factionData.AIBlackboardData.HighPriorityTargets);
			this._aggrosByActor.AddRange(factionData.AIBlackboardData.AggrosByActor);
		}

		/// <summary>
		/// Copies into new collections, so later changes to the blackboard do not alter the
		/// recorded data.
		/// </summary>
		public void RecordInstanceData(TacFactionData factionData)
		{
			factionData.AIBlackboardData = new AIBlackboardData
			{
				HighPriorityTargets = new HashSet<TacticalActorBase>(this._highPriorityTargets),
				AggrosByActor = new Dictionary<TacticalActorBase, float>(this._aggrosByActor)
			};
		}

		/// <summary>
		/// The shot-score cache is emptied here, so cached results are reused only while one AI
		/// actor is being evaluated. The enemy list is a snapshot taken at this moment.
		/// </summary>
		public void BeforeAIActorEvaluation(TacAIActor aiActor)
		{
			this._enemies.Clear();
			this._enemies.AddRange(this.GetEnemies());
			this._targetables.Clear();
			this._highPriorityTargets.RemoveWhere((TacticalActorBase a) => a.IsDead);
			this._aggrosByActor.RemoveWhere((KeyValuePair<TacticalActorBase, float> pair) => pair.Key.IsDead);
			this._numberOfMistVoxels = this.GetMistVoxelCount();
		}

		public void AfterAIActorEvaluation(TacAIActor aiActor)
		{
		}

		/// <summary>
		/// Also called when a tracked actor dies. This keeps the enemy snapshot, target set and
		/// aggro table free of actors that have left play.
		/// </summary>
		private void OnActorExitedPlayEvent(TacticalActorBase actor)
		{
			this._enemies.Remove(actor);
			this._highPriorityTargets.Remove(actor);
			this._aggrosByActor.Remove(actor);
		}

		public void MarkActorAsHighPriorityTarget(TacticalActorBase actor)
		{
			this._highPriorityTargets.Add(actor);
		}

		public bool IsActorHighPriorityTarget(TacticalActorBase actor)
		{
			return this._highPriorityTargets.Contains(actor);
		}

		private bool IsActorKnownToFaction(TacticalActorBase actor)
		{
			TacticalFactionVision vision = this._faction.Vision;
			// Either located or revealed counts as known.
			return vision.IsLocated(actor) || vision.IsRevealed(actor);
		}

		private bool IsActorEnemyToFaction(TacticalActorBase actor)
		{
			// Relations are bit flags, so a relation that includes Enemy among other flags still
			// passes.
			return (this._faction.GetRelationTo(actor.TacticalFaction) & FactionRelation.Enemy) != 0;
		}

		private bool IsActorFriendlyToFaction(TacticalActorBase actor)
		{
			return (this._faction.GetRelationTo(actor.TacticalFaction) & FactionRelation.Friend) != 0;
		}

		private bool ShouldRegisterActor(TacticalActorBase actor)
		{
			// Actors carrying the exclusion tag from the AI settings never gain aggro from any of
			// the event handlers.
			return !actor.HasGameTag(this.AISettingsDef.ExcludeFromBlackboardTagDef);
		}

		public void TryIncreaseActorAggroOnActorKilled(DeathReport deathReport)
		{
			TacticalActorBase actor = deathReport.Actor;
			// A hostile with an aggro entry has died, so its data is cleared and no aggro is
			// handed out.
			if (this._aggrosByActor.ContainsKey(actor))
			{
				this.OnActorExitedPlayEvent(actor);
				return;
			}
			if (!this.IsActorFriendlyToFaction(actor))
			{
				return;
			}
			TacticalActorBase killer = deathReport.Killer;
			if (killer == null)
			{
				return;
			}
			if (!this.ShouldRegisterActor(killer))
			{
				return;
			}
			if (!this.IsActorEnemyToFaction(killer))
			{
				return;
			}
			if (!this.IsActorKnownToFaction(killer))
			{
				return;
			}
			// A friendly victim's deployment cost sets the aggro if it is above 100. A cost of 150
			// gives 150, and a killer with no prior entry ends at 10 + 150 = 160.
			float aggro = Mathf.Max(AIBlackboard.AggroForActorKilled, (float)actor.DeploymentCost);
			this.IncreaseActorAggro(killer, aggro);
		}

		private void TryIncreaseActorAggroOnActorEnteredPlay(TacticalActorBase actor)
		{
			if (!this.ShouldRegisterActor(actor))
			{
				return;
			}
			if (!this.IsActorEnemyToFaction(actor))
			{
				return;
			}
			if (!this.IsActorKnownToFaction(actor))
			{
				return;
			}
			// Entering play adds at least 10. A cost of 5 gives 10, so a new actor ends at 10 + 10
			// = 20.
			float aggro = Mathf.Max(10f, (float)actor.DeploymentCost);
			this.IncreaseActorAggro(actor, aggro);
		}

		/// <summary>
		/// Only hostile, known instigators that hurt a friendly actor count. Beyond aggro, such an
		/// instigator is also flagged as a high-priority target.
		/// </summary>
		public void TryIncreaseActorAggroOnDamageDealt(TacticalActorBase instigator, TacticalActorBase victim, ref DamageResult damageResult)
		{
			if (instigator == null)
			{
				return;
			}
			if (!this.ShouldRegisterActor(instigator))
			{
				return;
			}
			if (!this.IsActorEnemyToFaction(instigator))
			{
				return;
			}
			if (!this.IsActorFriendlyToFaction(victim))
			{
				return;
			}
			if (!this.IsActorKnownToFaction(instigator))
			{
				return;
			}
			// Health plus armor damage, floored at 10. For example, 6 + 2 = 8 becomes 10, while 30
			// + 5 gives 35.
			float aggro = Mathf.Max(AIBlackboard.AggroForDamageDealt, damageResult.HealthDamage + damageResult.ArmorDamage);
			this.IncreaseActorAggro(instigator, aggro);
			this.MarkActorAsHighPriorityTarget(instigator);
		}

		public void TryIncreaseActorAggroOnAbilityUsed(TacticalAbility ability, object parameter)
		{
			// Idling, moving and dying do not raise aggro; any other ability by a known,
			// registered hostile adds a flat 25.
			if (ability is IdleAbility || ability is MoveAbility || ability is DieAbility)
			{
				return;
			}
			TacticalActorBase tacticalActor = ability.TacticalActor;
			if (!this.ShouldRegisterActor(tacticalActor))
			{
				return;
			}
			if (!this.IsActorEnemyToFaction(tacticalActor))
			{
				return;
			}
			if (!this.IsActorKnownToFaction(tacticalActor))
			{
				return;
			}
			this.IncreaseActorAggro(tacticalActor, AIBlackboard.AggroForAbilityUsed);
		}

		/// <summary>
		/// A first increase starts the entry at 10 before adding, so an actor's first aggro is
		/// always 10 more than the amount given.
		/// </summary>
		private void IncreaseActorAggro(TacticalActorBase actor, float aggro)
		{
			if (!this._aggrosByActor.ContainsKey(actor))
			{
				this._aggrosByActor[actor] = AIBlackboard.MinActorAggro;
			}
			this._aggrosByActor[actor] = this._aggrosByActor[actor] + aggro;
		}

		/// <summary>
		/// Tracked actors get their aggro divided by the highest aggro, floored at 0.5. With a
		/// highest of 120, an actor at 90 gets 0.75 and one at 30 gets 0.5. The maximum starts at
		/// 10 and the minimum at 10000.
		/// </summary>
		public float GetActorAggroNormalized(TacticalActorBase actor)
		{
			float maxAggro = AIBlackboard.MinActorAggro;
			float minAggro = 10000f;
			foreach (KeyValuePair<TacticalActorBase, float> keyValuePair in this._aggrosByActor)
			{
				if (maxAggro < keyValuePair.Value)
				{
					maxAggro = keyValuePair.Value;
				}
				if (minAggro > keyValuePair.Value)
				{
					minAggro = keyValuePair.Value;
				}
			}
			float actorAggro;
			if (this._aggrosByActor.TryGetValue(actor, out actorAggro))
			{
				return Mathf.Max(actorAggro / maxAggro, 0.5f);
			}
			// The maximum stays near 10 when no entry exceeds it, as with an empty table, so an
			// untracked actor then gets 1.
			if (maxAggro <= 10.01f && maxAggro >= 9.99f)
			{
				return 1f;
			}
			// An untracked actor scores 80% of the lowest aggro relative to the highest, floored
			// at 0.5. With a lowest of 100 and a highest of 120 this gives about 0.67, while a
			// lowest of 40 and a highest of 100 gives 0.32, raised to 0.5.
			return Mathf.Max(minAggro * 0.8f / maxAggro, 0.5f);
		}

		/// <summary>
		/// Filters the snapshot from BeforeAIActorEvaluation, so actors that became enemies
		/// afterwards are missing until the next refresh. With checkKnowledge set, only located or
		/// revealed actors are returned.
		/// </summary>
		public IEnumerable<TacticalActorBase> GetEnemies(ActorType enemyMask, bool checkKnowledge = true)
		{
			return from a in this._enemies
			where AIUtil.CheckActorType(a, enemyMask) && (!checkKnowledge || this._faction.Vision.IsRevealed(a) || this._faction.Vision.IsLocated(a))
			select a;
		}

		/// <summary>
		/// Lazy iterator, consumed at once by AddRange in BeforeAIActorEvaluation. Non-interactable
		/// actors, actors dead next turn and structural targets that no enemy objective cares about
		/// are skipped.
		/// </summary>
		private IEnumerable<TacticalActorBase> GetEnemies()
		{
			IEnumerable<TacticalActorBase> allAliveEnemyActors = this._faction.GetAllAliveEnemyActors<TacticalActorBase>(false);
			foreach (TacticalActorBase enemy in allAliveEnemyActors)
			{
				if (enemy.Interactable)
				{
					if (!(enemy is StructuralTarget) || this.IsEnemyObjectiveTarget(enemy))
					{
						MindControlStatus status = (enemy.Status != null) ? enemy.Status.GetStatus<MindControlStatus>() : null;
						if (status != null)
						{
							// A mind-controlled actor whose original faction is neutral or
							// friendly to this faction is not treated as an enemy.
							TacticalFaction tacticalFaction = this._faction.TacticalLevel.GetTacticalFaction(status.OriginalFaction);
							FactionRelation factionRelation = FactionRelation.Neutral | FactionRelation.Friend;
							if ((this._faction.GetRelationTo(tacticalFaction) & factionRelation) != 0)
							{
								continue;
							}
						}
						if (!enemy.IsDeadNextTurn())
						{
							yield return enemy;
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks factions whose relation to this faction is exactly Enemy. An actor counts when
		/// any of those factions has an objective interested in it.
		/// </summary>
		private bool IsEnemyObjectiveTarget(TacticalActorBase enemy)
		{
			foreach (TacticalFaction tacticalFaction in this._faction.TacticalLevel.Factions)
			{
				if (tacticalFaction.GetRelationTo(this._faction) == FactionRelation.Enemy)
				{
					foreach (FactionObjective factionObjective in tacticalFaction.Objectives)
					{
						if (factionObjective.IsInterestedInActor(enemy))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public int GetMistVoxelCountOnGroundLevel()
		{
			return this._numberOfMistVoxels;
		}

		private int GetMistVoxelCount()
		{
			// Sums the voxels of every mist entity in the current level's voxel matrix.
			IEnumerable<TacticalVoxelEntity> entities = ((Component)GameUtl.CurrentLevel())?.GetComponent<TacticalLevelController>().VoxelMatrix.GetEntities(TacticalVoxelType.Mist);
			int voxelCount = 0;
			foreach (TacticalVoxelEntity tacticalVoxelEntity in entities)
			{
				voxelCount += tacticalVoxelEntity.Voxels.Count;
			}
			// Integer division, so 10 voxels yield 3.
			return voxelCount / 3;
		}

		/// <summary>
		/// Results are cached per weapon, target and shooter position, and the same list instance
		/// is returned on later calls. Callers that change the list would change what later lookups
		/// return until the next evaluation clears the cache.
		/// </summary>
		public List<KeyValuePair<TacticalAbilityTarget, float>> GetShootTargetsWithScores(Weapon weapon, TacticalAbilityTarget target, Vector3? shooterPosition = null, TacticalTargetData targetData = null)
		{
			Tuple<Weapon, TacticalAbilityTarget, Vector3?> key = new Tuple<Weapon, TacticalAbilityTarget, Vector3?>(weapon, target, shooterPosition);
			List<KeyValuePair<TacticalAbilityTarget, float>> targetsWithScores;
			this._targetables.TryGetValue(key, out targetsWithScores);
			if (targetsWithScores == null)
			{
				targetsWithScores = AIUtil.GetShootTargetsWithScores(weapon, target, shooterPosition, null);
				this._targetables.Add(key, targetsWithScores);
			}
			return targetsWithScores;
		}

		/// <summary>
		/// Takes a faction command name as its first argument and prints that faction's
		/// high-priority targets and each aggro entry with its normalized value.
		/// </summary>
		[ConsoleCommand(Command = "ai_blackboard_data", Description = "(faction) - displays given faction blackboard data.")]
		public static void DisplayBlackboardData(IConsole console, params string[] args)
		{
			TacticalLevelController levelController = ((Component)GameUtl.CurrentLevel())?.GetComponent<TacticalLevelController>();
			if (args.Length == 0)
			{
				console.WriteLine("No faction specified", Array.Empty<object>());
				return;
			}
			AIBlackboard aiblackboard = levelController.GetFactionByCommandName(args[0]).AIBlackboard;
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("High priority targets:");
			foreach (TacticalActorBase tacticalActorBase in aiblackboard._highPriorityTargets)
			{
				stringBuilder.AppendLine("\t- " + tacticalActorBase.name);
			}
			stringBuilder.AppendLine("Aggro by actor [Aggro | NormalizedAggro]:");
			foreach (KeyValuePair<TacticalActorBase, float> keyValuePair in aiblackboard._aggrosByActor)
			{
				TacticalActorBase key = keyValuePair.Key;
				float value = keyValuePair.Value;
				float normalizedAggro = aiblackboard.GetActorAggroNormalized(key);
				stringBuilder.AppendLine(string.Format("\t- {0}: [{1:f0} | {2:f2}]", key.name, value, normalizedAggro));
			}
			console.WriteLine(stringBuilder.ToString(), Array.Empty<object>());
		}

		/// <summary>
		/// Prints the enemies from the last snapshot that the faction currently knows, of every
		/// actor type.
		/// </summary>
		[ConsoleCommand(Command = "ai_blackboard_enemies", Description = "(faction) - displays given faction blackboard enemies.")]
		public static void DisplayBlackboardEnemies(IConsole console, params string[] args)
		{
			TacticalLevelController levelController = ((Component)GameUtl.CurrentLevel())?.GetComponent<TacticalLevelController>();
			if (args.Length == 0)
			{
				console.WriteLine("No faction specified", Array.Empty<object>());
				return;
			}
			AIBlackboard aiblackboard = levelController.GetFactionByCommandName(args[0]).AIBlackboard;
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("Blackboard known enemies:");
			foreach (TacticalActorBase tacticalActorBase in aiblackboard.GetEnemies(ActorType.All, true))
			{
				stringBuilder.AppendLine("\t- " + tacticalActorBase.name);
			}
			console.WriteLine(stringBuilder.ToString(), Array.Empty<object>());
		}

		/// <summary>
		/// Every new aggro entry starts at this value. The normalization also treats a highest
		/// aggro near it as no real aggro.
		/// </summary>
		private const float MinActorAggro = 10f;

		private const float AggroForActorKilled = 100f;

		private const float AggroForDamageDealt = 10f;

		private const float AggroForAbilityUsed = 25f;

		private readonly TacticalFaction _faction;

		/// <summary>
		/// Rebuilt before each AI actor evaluation and trimmed when actors exit play.
		/// </summary>
		private readonly List<TacticalActorBase> _enemies = new List<TacticalActorBase>();

		private readonly HashSet<TacticalActorBase> _highPriorityTargets = new HashSet<TacticalActorBase>();

		private readonly Dictionary<TacticalActorBase, float> _aggrosByActor = new Dictionary<TacticalActorBase, float>();

		/// <summary>
		/// Keyed by weapon, target and optional shooter position.
		/// </summary>
		private readonly Dictionary<Tuple<Weapon, TacticalAbilityTarget, Vector3?>, List<KeyValuePair<TacticalAbilityTarget, float>>> _targetables = new Dictionary<Tuple<Weapon, TacticalAbilityTarget, Vector3?>, List<KeyValuePair<TacticalAbilityTarget, float>>>();

		/// <summary>
		/// Mist voxel count divided by three, refreshed before each AI actor evaluation.
		/// </summary>
		private int _numberOfMistVoxels;
	}
}
