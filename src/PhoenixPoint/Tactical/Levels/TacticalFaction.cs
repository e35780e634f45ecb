/*
 * Holds one side of a tactical battle: its control type, its relations to the other sides, its
 * faction-wide effects, its vision and AI state, and the coroutine that runs its turn. Init must
 * run first, then SetTacticalLevel, because the actor, deploy-zone and door queries all go through
 * the level's map. The level drives each turn through PlayTurnCrt, which starts every owned
 * object's turn, then either waits for the human to end the turn or runs the AI. The AI runs
 * queued forced actions if there are any, and otherwise evaluates and executes actions actor by
 * actor. After a mission, GiveExperienceForObjectives turns achieved objectives into skill points
 * and splits experience among the surviving soldiers, and RecordInstanceData and
 * ProcessInstanceData save and restore the faction's state by faction def.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Base;
using Base.AI;
using Base.AI.Defs;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.UI;
using Base.UI.MessageBox;
using Base.Utils;
using Base.Utils.Dbg;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.AI.Actions;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Levels.FactionEffects;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using PhoenixPoint.Tactical.Levels.Missions;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PhoenixPoint.Tactical.Levels
{
	public class TacticalFaction : Defineable, IDebugInfoWriter
	{
		public TacticalFactionVision Vision { get; } = new TacticalFactionVision();

		public ObjectivesManager Objectives { get; private set; } = new ObjectivesManager();

		/// <summary>
		/// Saved and restored with the instance data, but not applied anywhere in the experience
		/// split below.
		/// </summary>
		public float ExperienceMutliplier { get; set; } = 1f;

		/// <summary>
		/// Can be toggled from the game console; when false, PlayTurnCrt skips all AI work, so an
		/// AI faction's turn ends with no actions.
		/// </summary>
		[ConsoleVariable(Alias = "ai_enabled")]
		public static bool ConsoleVar_AIEnabled { get; set; } = true;

		public BaseDef BaseDef { get; set; }

		public DefRepository Repo { get; private set; }

		public TacticalLevelController TacticalLevel { get; private set; }

		public TacticalFactionDef TacticalFactionDef
		{
			get
			{
				return this.Def<TacticalFactionDef>();
			}
		}

		public FactionControlType ControlType { get; private set; }

		public bool IsControlledByPlayer
		{
			get
			{
				return this.ControlType == FactionControlType.Human;
			}
		}

		public bool IsControlledByAI
		{
			get
			{
				return this.ControlType == FactionControlType.AI;
			}
		}

		/// <summary>
		/// Queried from the map on every access, so the result reflects the actors this faction
		/// owns at that moment.
		/// </summary>
		public IEnumerable<TacticalActorBase> Actors
		{
			get
			{
				return this.TacticalLevel.Map.GetTacActors<TacticalActorBase>(this);
			}
		}

		public TacMissionParticipant ParticipantKind { get; set; }

		/// <summary>
		/// Must run before OnLevelStart, the actor queries or ProcessInstanceData, because each of
		/// them dereferences TacticalLevel.
		/// </summary>
		public void SetTacticalLevel(TacticalLevelController tacticalLevel)
		{
			this.State = TacFactionState.Playing;
			this.TacticalLevel = tacticalLevel;
		}

		public IEnumerable<TacticalActor> TacticalActors
		{
			get
			{
				return this.TacticalLevel.Map.GetTacActors<TacticalActor>(this);
			}
		}

		public IEnumerable<StructuralTarget> StructuralTargets
		{
			get
			{
				return this.TacticalLevel.Map.GetTacActors<StructuralTarget>(this);
			}
		}

		public int TurnNumber { get; set; }

		public bool IsPlayingTurn { get; private set; }

		public bool IsViewerFaction
		{
			get
			{
				return this.TacticalLevel.View.ViewerFaction == this;
			}
		}

		public TacFactionState State { get; set; }

		public IEnumerable<TacticalDeployZone> DeployZones
		{
			get
			{
				// Locked zones are left out, so locked zones get no level, turn or deployment
				// calls through this property.
				return from z in this.TacticalLevel.Map.GetActors<TacticalDeployZone>(null)
				where z.TacticalFaction == this && !z.IsLocked()
				select z;
			}
		}

		public IEnumerable<SlidingDoor> SlidingDoors
		{
			get
			{
				// Not filtered by faction: every door on the map is returned, so each faction's
				// turn start calls StartTurn on all doors.
				return this.TacticalLevel.Map.GetActors<SlidingDoor>(null);
			}
		}

		public AIScoredTarget AIEvaluationResult
		{
			get
			{
				// Holds whatever the most recent evaluation produced, whether it came from the
				// turn loop or from one of the EvaluateAi methods.
				return this._aiFaction.EvaluationResult;
			}
		}

		public int Skillpoints { get; private set; }

		public AIBlackboard AIBlackboard { get; private set; }

		public bool IsAIActing { get; private set; }

		public event TacticalFaction.FactionTurnEvent StartTurnEvent;

		public event TacticalFaction.FactionTurnEvent EndTurnEvent;

		/// <summary>
		/// Needs TacticalFactionDef to be resolvable from def, because Faction and ControlType are
		/// read from it. The AI faction and blackboard are created here, so AIEvaluationResult and
		/// the blackboard calls are only valid after Init.
		/// </summary>
		public void Init(BaseDef def, DefRepository repo)
		{
			this.BaseDef = def;
			this.Repo = repo;
			SharedData sharedData = repo.GetComponent<SharedData>();
			this.Faction = sharedData.GetPPFaction(this.TacticalFactionDef.FactionDef);
			this.ControlType = this.TacticalFactionDef.ControlType;
			this.Objectives.SetFaction(this);
			this.Vision.Init(this);
			this._aiFaction = new AIFaction(repo, sharedData.AISettingsDef)
			{
				TimeBudget = 0.01f
			};
			this.AIBlackboard = new AIBlackboard(this);
		}

		public void OnLevelStart()
		{
			// Copied to a list first so the loop works on a fixed snapshot even if a zone's
			// OnLevelStart changes the map's actor set.
			foreach (TacticalDeployZone zone in this.DeployZones.ToList<TacticalDeployZone>())
			{
				zone.OnLevelStart();
			}
			this.Vision.OnLevelStart();
			this.AIBlackboard.OnLevelStart();
		}

		public void OnLevelEnd()
		{
			foreach (TacticalDeployZone zone in this.DeployZones.ToList<TacticalDeployZone>())
			{
				zone.OnLevelEnd();
			}
			this.Vision.OnLevelEnd();
			this.AIBlackboard.OnLevelEnd();
		}

		/// <summary>
		/// The queue is created on first use. PlayTurnCrt empties it on the next AI turn, in
		/// first-in, first-out order.
		/// </summary>
		public void EnqueueForcedAIAction(ForcedAIAction forceAIAction)
		{
			if (this._forcedAIActions == null)
			{
				this._forcedAIActions = new Queue<ForcedAIAction>();
			}
			this._forcedAIActions.Enqueue(forceAIAction);
		}

		public void SetControlType(FactionControlType controlType)
		{
			this.ControlType = controlType;
		}

		/// <summary>
		/// The source argument is not used here. List.Add allows duplicates, so adding the same
		/// effect twice stores it twice.
		/// </summary>
		public void AddFactionEffect(TacticalFactionEffect effect, object source = null)
		{
			this._factionEffects.Add(effect);
		}

		public void RemoveFactionEffect(TacticalFactionEffect effect)
		{
			// Removes only the first matching entry, so an effect added twice needs two removals.
			this._factionEffects.Remove(effect);
		}

		public IEnumerable<TacticalFactionEffect> GetFactionEffects(Func<TacticalFactionEffect, bool> predicate)
		{
			return this._factionEffects.Where(predicate);
		}

		public bool HasFactionEffect(Func<TacticalFactionEffect, bool> predicate)
		{
			return this._factionEffects.Any(predicate);
		}

		/// <summary>
		/// Matches on the effect's def, so two separate effects made from the same def both count.
		/// </summary>
		public bool HasFactionEffect(TacticalFactionEffectDef effectDef)
		{
			using (List<TacticalFactionEffect>.Enumerator enumerator = this._factionEffects.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (enumerator.Current.EffectDef == effectDef)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Works only with objectives that are Achieved after a fresh Evaluate. Skillpoints is
		/// overwritten, not added to, so calling this twice does not double the points.
		/// </summary>
		public void GiveExperienceForObjectives()
		{
			if (this.Objectives.Count == 0)
			{
				return;
			}
			this.Objectives.Evaluate();
			int earnedSkillpoints = 0;
			int experience = 0;
			using (IEnumerator<FactionObjective> enumerator = this.Objectives.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					FactionObjective factionObjective = enumerator.Current;
					if (factionObjective.State == FactionObjectiveState.Achieved)
					{
						experience += factionObjective.GetActualExperienceReward();
						earnedSkillpoints += factionObjective.GetActualSkillPointsReward();
					}
				}
			}
			// Example: 200 experience with a conversion rate of 0.05 adds RoundToInt(10) = 10
			// skill points on top of the objective rewards.
			if (experience > 0)
			{
				float expConvertedToSkillpoints = this.TacticalLevel.SharedData.ExpConvertedToSkillpoints;
				earnedSkillpoints += Mathf.RoundToInt(experience * expConvertedToSkillpoints);
			}
			this.Skillpoints = earnedSkillpoints;
			// Deferred query: each Any, Sum, Count, foreach and ElementAt below runs the filter
			// and sort again. Soldiers come out sorted from highest to lowest contribution, so the
			// leftover points at the end go to the top contributors.
			IEnumerable<TacticalActor> soldiers = from p in this.TacticalActors
			where p.LevelProgression != null && p.IsAlive
			orderby p.Contribution.Contribution descending
			select p;
			if (soldiers.Any<TacticalActor>() && experience > 0)
			{
				int contributionSum = soldiers.Sum((TacticalActor p) => p.Contribution.Contribution);
				int undistributed = experience;
				// A fixed share of the experience is split evenly first. Example: 100 XP with an
				// equal part of 0.5 over 3 soldiers gives 50/3 = 16 each, so 48 goes out and undistributed
				// keeps 52 as the remainder tracker.
				int equalShare = Mathf.RoundToInt(experience * this.TacticalLevel.SharedData.ExpEqualDistributionPart) / soldiers.Count<TacticalActor>();
				foreach (TacticalActor soldier in soldiers)
				{
					undistributed -= equalShare;
					if (equalShare > 0)
					{
						soldier.LevelProgression.AddExperience(equalShare);
					}
				}
				// From here on, experience is the amount left after the even split, and
				// undistributed keeps counting down as shares go out.
				experience = undistributed;
				if (contributionSum > 0)
				{
					foreach (TacticalActor soldier in soldiers)
					{
						float contributionShare = (float)soldier.Contribution.Contribution / (float)contributionSum;
						// Shares are floored. Continuing the example of 52 left, contributions of
						// 6, 3 and 1 give 31, 15 and 5, so 51 points go out and 1 point stays
						// undistributed.
						int contributionExperience = Mathf.FloorToInt(experience * contributionShare);
						undistributed -= contributionExperience;
						if (contributionExperience > 0)
						{
							soldier.LevelProgression.AddExperience(contributionExperience);
						}
					}
				}
				else
				{
					// With no recorded contribution, the remainder is split evenly. Integer
					// division drops the rest, which the final loop hands out.
					int evenShare = experience / soldiers.Count<TacticalActor>();
					if (evenShare > 0)
					{
						foreach (TacticalActor soldier in soldiers)
						{
							undistributed -= evenShare;
							soldier.LevelProgression.AddExperience(evenShare);
						}
					}
				}
				// Hands the remaining points out one at a time, starting from the soldier with the
				// highest contribution.
				for (int i = 0; i < undistributed; i++)
				{
					soldiers.ElementAt(i).LevelProgression.AddExperience(1);
				}
			}
		}

		public bool HasAliveActors<TActorType>() where TActorType : TacticalActorBase
		{
			return this.Actors.OfType<TActorType>().Any((TActorType a) => a.IsAlive);
		}

		public bool HasTacActorsThatCanWin()
		{
			// Paralysed actors and actors flagged not to count for game end are ignored, so a side
			// with only such actors cannot win.
			return this.TacticalActors.Any((TacticalActor a) => a.IsActive && a.ConsiderForGameEnd && !a.Status.HasStatus<ParalysedStatus>());
		}

		public bool HasAliveEnemies()
		{
			return this.TacticalLevel.Factions.Any((TacticalFaction f) => this.GetRelationTo(f) == FactionRelation.Enemy && f.HasAliveActors<TacticalActor>());
		}

		public bool HasEnemiesThatCanWin()
		{
			return this.TacticalLevel.Factions.Any((TacticalFaction f) => this.GetRelationTo(f) == FactionRelation.Enemy && f.HasTacActorsThatCanWin());
		}

		/// <summary>
		/// A mind-controlled actor counts for the faction it was taken from, not for the faction
		/// that now controls it. An actor this faction has mind-controlled is therefore not listed
		/// here.
		/// </summary>
		public IEnumerable<TActor> GetOwnedActors<TActor>() where TActor : TacticalActorBase
		{
			return from ac in this.TacticalLevel.Map.GetActors<TActor>(null)
			let status = ac.Status.GetStatus<MindControlStatus>()
			where (status == null && ac.TacticalFaction == this) || (status != null ? status.OriginalFaction : null) == this.TacticalFactionDef
			select ac;
		}

		public IEnumerable<TActor> GetAllAliveFriendlyActors<TActor>(TacticalActorBase skipActor) where TActor : TacticalActorBase
		{
			return from ac in this.TacticalLevel.Map.GetActors<TActor>(null)
			where ac != skipActor && ac.IsActive && this.GetRelationTo(ac.TacticalFaction) == FactionRelation.Friend
			select ac;
		}

		/// <summary>
		/// With checkKnowledge, only enemies this faction's vision has revealed or located are
		/// returned. Without it, every active enemy on the map is returned.
		/// </summary>
		public IEnumerable<TActor> GetAllAliveEnemyActors<TActor>(bool checkKnowledge) where TActor : TacticalActorBase
		{
			return from ac in this.TacticalLevel.Map.GetActors<TActor>(null)
			where ac.IsActive && this.GetRelationTo(ac.TacticalFaction) == FactionRelation.Enemy && (!checkKnowledge || this.Vision.IsRevealed(ac) || this.Vision.IsLocated(ac))
			select ac;
		}

		/// <summary>
		/// True as soon as any unlocked zone has a deploy condition that has not finished
		/// deploying.
		/// </summary>
		public bool HasUndeployedTacActors()
		{
			using (IEnumerator<TacticalDeployZone> enumerator = this.DeployZones.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					TacticalDeployZone deployZone = enumerator.Current;
					if (deployZone.DeployConditions.Any((DeployCondition dc) => !dc.HasFinishedDeploying()))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool HasUndeployedEnemies()
		{
			return this.TacticalLevel.Factions.Any((TacticalFaction f) => this.GetRelationTo(f) == FactionRelation.Enemy && f.HasUndeployedTacActors());
		}

		/// <summary>
		/// Sets one direction only. The public path is SetMutualRelation, which keeps both sides in
		/// step.
		/// </summary>
		private void SetRelationTo(TacticalFaction faction, FactionRelation relation)
		{
			this.RelationTo[faction] = relation;
		}

		public static void SetMutualRelation(TacticalFaction faction1, TacticalFaction faction2, FactionRelation relation)
		{
			faction1.SetRelationTo(faction2, relation);
			faction2.SetRelationTo(faction1, relation);
		}

		/// <summary>
		/// A faction with no stored entry, including this faction itself unless one was set, is
		/// treated as Neutral.
		/// </summary>
		public FactionRelation GetRelationTo(TacticalFaction faction)
		{
			FactionRelation result;
			if (!this.RelationTo.TryGetValue(faction, out result))
			{
				result = FactionRelation.Neutral;
			}
			return result;
		}

		/// <summary>
		/// Only sets a flag. The human wait loop in PlayTurnCrt and the actor loop in AIUpdateCrt
		/// read it, and the next PlayTurnCrt clears it.
		/// </summary>
		public void RequestEndTurn()
		{
			this._endTurnRequested = true;
			Debug.Log("End turn requested by \"" + this.TacticalFactionDef.GetName() + "\"", this.TacticalFactionDef);
		}

		/// <summary>
		/// Runs one full turn as a coroutine. The order is turn number and start event,
		/// start-of-turn calls, waiting for the map, the turn itself, waiting for panic to finish,
		/// end-of-turn calls, and finally the end event.
		/// </summary>
		public IEnumerator<NextUpdate> PlayTurnCrt(Action turnStartAction)
		{
			this._endTurnRequested = false;
			this.TurnNumber++;
			TacticalFaction.FactionTurnEvent startTurnEvent = this.StartTurnEvent;
			if (startTurnEvent != null)
			{
				startTurnEvent();
			}
			this.TacticalLevel.VoxelMatrix.StartTurn();
			this.Vision.OnFactionStartTurn();
			// The view switches to this faction only for a human faction that is still Playing.
			if (this.IsControlledByPlayer && this.State == TacFactionState.Playing)
			{
				this.TacticalLevel.View.SetViewerTacticalFaction(this);
			}
			// Each group is copied with ToList, so StartTurn calls that add or remove objects do
			// not change the list being walked.
			using (List<TacticalDeployZone>.Enumerator enumerator = this.DeployZones.ToList<TacticalDeployZone>().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.StartTurn();
				}
			}
			using (List<SlidingDoor>.Enumerator enumerator2 = this.SlidingDoors.ToList<SlidingDoor>().GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					enumerator2.Current.StartTurn();
				}
			}
			using (List<StructuralTarget>.Enumerator enumerator3 = this.StructuralTargets.ToList<StructuralTarget>().GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					enumerator3.Current.StartTurn();
				}
			}
			if (this.IsControlledByAI)
			{
				// Clears the just-alerted mark on alerted actors at the start of each AI turn, so
				// the mark lasts at most until this faction's next turn.
				foreach (TacticalActor tacticalActor in from a in this.TacticalActors
				where a.AIActor.IsAlerted
				select a)
				{
					tacticalActor.AIActor.JustAlerted = false;
				}
			}
			using (List<TacticalActor>.Enumerator enumerator5 = this.TacticalActors.ToList<TacticalActor>().GetEnumerator())
			{
				while (enumerator5.MoveNext())
				{
					enumerator5.Current.StartTurn();
				}
			}
			using (List<TacticalFactionEffect>.Enumerator enumerator6 = this._factionEffects.ToList<TacticalFactionEffect>().GetEnumerator())
			{
				while (enumerator6.MoveNext())
				{
					enumerator6.Current.StartTurn();
				}
			}
			while (this.TacticalLevel.Map.IsMapUpdateInProgress)
			{
				yield return NextUpdate.NextFrame;
			}
			// Covers every actor on the map, not only this faction's, and handles them one after
			// another.
			foreach (TacticalActor actor in this.TacticalLevel.Map.GetActors<TacticalActor>(null))
			{
				yield return Timing.Current.Call(actor.TacticalNav.EnsureNavObstacleInProperState(), null);
			}
			// Set before turnStartAction runs, so that callback already sees the turn as in
			// progress.
			this.IsPlayingTurn = true;
			if (turnStartAction != null)
			{
				turnStartAction();
			}
			if (this.ControlType == FactionControlType.AI)
			{
				if (TacticalFaction.ConsoleVar_AIEnabled)
				{
					// When forced actions are queued, they replace the normal AI update for this
					// whole turn. Only those actions run, and all of them are drained from the
					// queue.
					if (this._forcedAIActions == null || this._forcedAIActions.Count == 0)
					{
						yield return Timing.Current.Call(this.AIUpdateCrt(), null);
					}
					else
					{
						while (this._forcedAIActions.Count > 0)
						{
							ForcedAIAction forcedAction = this._forcedAIActions.Dequeue();
							Action beforeExecution = forcedAction.BeforeExecution;
							if (beforeExecution != null)
							{
								beforeExecution();
							}
							// Waits for the action's coroutine and then for active abilities and
							// map updates to settle before AfterExecution runs, so the callback
							// sees the finished result.
							yield return Timing.Current.Call(forcedAction.AIAction.Execute(forcedAction.AIScoredTarget), null);
							while (this.TacticalLevel.View.IsWaitingForActiveAbilitiesAndMapUpdate())
							{
								yield return NextUpdate.NextFrame;
							}
							Action afterExecution = forcedAction.AfterExecution;
							if (afterExecution != null)
							{
								afterExecution();
							}
						}
					}
				}
			}
			else
			{
				// Waits until abilities, map updates and the camera are idle, and until the turn
				// has been requested to end or the game is over. Busy views keep the turn open
				// even after an end request.
				while (this.TacticalLevel.View.IsWaitingForActiveAbilitiesAndMapUpdate() || this.TacticalLevel.View.CameraDirector.Busy || (!this._endTurnRequested && !this.TacticalLevel.IsGameOver))
				{
					yield return NextUpdate.NextFrame;
				}
			}
			// Applies to both AI and human turns: the turn does not close while any actor's panic
			// is between None and Recovered.
			while (this.AnyPanicActionsExecuting())
			{
				yield return NextUpdate.NextFrame;
			}
			this.IsPlayingTurn = false;
			this.TacticalLevel.VoxelMatrix.EndTurn();
			using (IEnumerator<TacticalDeployZone> enumerator7 = this.DeployZones.GetEnumerator())
			{
				while (enumerator7.MoveNext())
				{
					enumerator7.Current.EndTurn();
				}
			}
			// End-of-turn calls mirror the start-of-turn ones, except that sliding doors get no
			// EndTurn here.
			using (List<StructuralTarget>.Enumerator enumerator8 = this.StructuralTargets.ToList<StructuralTarget>().GetEnumerator())
			{
				while (enumerator8.MoveNext())
				{
					enumerator8.Current.EndTurn();
				}
			}
			using (List<TacticalActor>.Enumerator enumerator9 = this.TacticalActors.ToList<TacticalActor>().GetEnumerator())
			{
				while (enumerator9.MoveNext())
				{
					enumerator9.Current.EndTurn();
				}
			}
			using (List<TacticalFactionEffect>.Enumerator enumerator10 = this._factionEffects.ToList<TacticalFactionEffect>().GetEnumerator())
			{
				while (enumerator10.MoveNext())
				{
					enumerator10.Current.EndTurn();
				}
			}
			// Invalidated after all end-of-turn changes, so the next faction's queries are not
			// served stale data.
			this.TacticalLevel.SituationCache.Invalidate();
			TacticalFaction.FactionTurnEvent endTurnEvent = this.EndTurnEvent;
			if (endTurnEvent != null)
			{
				endTurnEvent();
			}
			yield break;
		}

		public bool ShouldAutoEndTurn()
		{
			// All returns true for an empty list, so a faction with no tactical actors counts as
			// ready to auto-end.
			return this.TacticalActors.All((TacticalActor a) => !a.IsActive || a.IsDisabled || a.IsOnStandBy || a.HasAbilityTrait("terminal"));
		}

		private bool AnyPanicActionsExecuting()
		{
			using (IEnumerator<TacticalActor> enumerator = this.TacticalActors.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PanicStatus status = enumerator.Current.Status.GetStatus<PanicStatus>();
					// Relies on the enum order: only states strictly after None and before
					// Recovered count as executing.
					if (status != null && status.State > PanicStatus.PanicState.None && status.State < PanicStatus.PanicState.Recovered)
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool IsFactionLosing()
		{
			// A faction with no participant spawn is never reported as losing.
			TacParticipantSpawn participantSpawn = this.TacticalLevel.TacMission.GetParticipantSpawn(this);
			if (participantSpawn == null)
			{
				return false;
			}
			float deploymentPointsTotal = participantSpawn.DeploymentPointsTotal;
			float deploymentPointsLeft = participantSpawn.DeploymentPointsLeft;
			float aliveZoneActorsCost = 0f;
			foreach (TacticalActorBase zoneActor in this.Actors.Where((TacticalActorBase a) => a.IsAlive && a.Source is TacticalDeployZone))
			{
				aliveZoneActorsCost += zoneActor.DeploymentCost;
			}
			// Adds the deployment points not yet spent to the cost of living actors that came from
			// deploy zones, and compares that with the total. Example: total 100, 10 left and 20
			// alive gives 0.30, which is below 0.34, so the faction is losing. A zero total yields
			// infinity or NaN, both of which compare false.
			return (deploymentPointsLeft + aliveZoneActorsCost) / deploymentPointsTotal < 0.34f;
		}

		private bool ShouldBecomeEnemyToEnvironment()
		{
			TacticalFaction playerFaction = this.TacticalLevel.GetTacticalFaction(TacMissionParticipant.Player);
			TacticalFaction environmentFaction = this.TacticalLevel.GetTacticalFaction(TacMissionParticipant.Environment);
			// All four conditions must hold: the player is not hostile to the environment, this
			// faction is hostile to the player, this faction is not yet hostile to the
			// environment, and this faction is losing.
			return playerFaction.GetRelationTo(environmentFaction) != FactionRelation.Enemy && this.GetRelationTo(playerFaction) == FactionRelation.Enemy && this.GetRelationTo(environmentFaction) != FactionRelation.Enemy && this.IsFactionLosing();
		}

		private IEnumerator<NextUpdate> AIUpdateCrt()
		{
			AIFaction.TargetEvaluatedHandler onEvaluated = null;
			while (this.TacticalLevel.View.IsWaitingForActiveAbilitiesAndMapUpdate())
			{
				yield return NextUpdate.NextFrame;
			}
			// Checked once at the start of each AI turn. Once set, the mutual enemy relation stays
			// until something else changes it.
			if (this.ShouldBecomeEnemyToEnvironment())
			{
				TacticalFaction environmentFaction = this.TacticalLevel.GetTacticalFaction(TacMissionParticipant.Environment);
				TacticalFaction.SetMutualRelation(this, environmentFaction, FactionRelation.Enemy);
				Debug.Log(this.TacticalFactionDef.GetName() + " became enemy with " + environmentFaction.TacticalFactionDef.GetName());
			}
			// Mounted and dead actors are left out. The shuffle is followed by a sort on
			// TurnOrderPriority, so a lower value acts first and the order among actors with equal
			// priority varies from turn to turn.
			List<TacticalActor> actors = (List<TacticalActor>)UnityUtil.Shuffle<TacticalActor>(this.TacticalActors.Where((TacticalActor actor) => actor.IsAlive && !actor.IsMounted).ToList<TacticalActor>());
			actors.Sort((TacticalActor a, TacticalActor b) => a.AIActor.TacAIActorDef.TurnOrderPriority - b.AIActor.TacAIActorDef.TurnOrderPriority);
			long evaluationTimeMS = 0L;
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Restart();
			using (IEnumerator<TacticalActor> enumerator = ((IEnumerable<TacticalActor>)actors).GetEnumerator())
			{
				// Stops picking new actors once the game is over. An end request is checked only
				// between actors, so an actor already acting finishes first.
				while (!this.TacticalLevel.IsGameOver && enumerator.MoveNext())
				{
					while (this.AnyPanicActionsExecuting())
					{
						yield return NextUpdate.NextFrame;
					}
					if (this._endTurnRequested)
					{
						break;
					}
					this.IsAIActing = true;
					TacticalActor currentActor = enumerator.Current;
					Debug.Log(string.Format("[EVALUATE AI ACTOR] {0} at {1}", currentActor.name, stopwatch.ElapsedMilliseconds / 1000.0), currentActor);
					bool activated = false;
					// Each actor keeps evaluating and executing one action at a time until it can
					// no longer act, the evaluation returns nothing, or the game ends.
					while (currentActor.IsActive && currentActor.CanAct())
					{
						yield return this.TacticalLevel.Timing.Call(this._aiFaction.EvaluateActionsAsync(Global.Enumerate<TacticalActor>(new TacticalActor[]
						{
							currentActor
						}), this, onEvaluated), null);
						// Adds up the AI's own evaluation time, which the log line at the end
						// reports separately from the whole turn.
						evaluationTimeMS += this._aiFaction.TotalTimeElapsedMS;
						if (this.TacticalLevel.IsGameOver)
						{
							break;
						}
						AIScoredTarget evaluationResult = this._aiFaction.EvaluationResult;
						if (evaluationResult == null)
						{
							break;
						}
						Debug.Log(string.Format("[EXECUTE AI ACTION] '{0}': {1} at {2}", currentActor.name, evaluationResult.Action.ActionDef.name, stopwatch.ElapsedMilliseconds / 1000.0));
						// The activation sound plays once per actor, on its first chosen action,
						// and not when that action is ending the actor's turn.
						if (!activated)
						{
							activated = true;
							if (!(evaluationResult.Action is AIActionEndCharacterTurn))
							{
								TacticalEventDef actorActivated = SharedData.GetSharedDataFromGame().SharedSoundEvents.ActorActivated;
								currentActor.TacActorEventusComponent.RaiseEvent(actorActivated, false);
							}
						}
						yield return this.TacticalLevel.Timing.Call(evaluationResult.Action.Execute(evaluationResult), null);
						while (this.TacticalLevel.View.IsWaitingForActiveAbilitiesAndMapUpdate())
						{
							yield return NextUpdate.NextFrame;
						}
					}
					this.IsAIActing = false;
				}
			}
			stopwatch.Stop();
			Debug.Log(string.Format("AI faction {0} turn took {1} s total, with {2} s to evaluate", this.TacticalFactionDef.name, stopwatch.ElapsedMilliseconds / 1000.0, evaluationTimeMS / 1000.0));
			yield break;
		}

		/// <summary>
		/// Evaluates a single action def for one actor. The result can be read through
		/// AIEvaluationResult after the coroutine completes.
		/// </summary>
		public IEnumerator<NextUpdate> EvaluateAiActionAsync(TacticalActor actor, AIActionDef actionDef)
		{
			AIFaction.TargetEvaluatedHandler onEvaluated = null;
			yield return Timing.Current.Call(this._aiFaction.EvaluateActionAsync(actor, actionDef, this, onEvaluated), null);
			yield break;
		}

		public IEnumerator<NextUpdate> EvaluateAiActionsAsync(TacticalActor actor)
		{
			AIFaction.TargetEvaluatedHandler onEvaluated = null;
			yield return Timing.Current.Call(this._aiFaction.EvaluateActionsAsync(Global.Enumerate<TacticalActor>(new TacticalActor[]
			{
				actor
			}), this, onEvaluated), null);
			yield break;
		}

		/// <summary>
		/// Must run after SetTacticalLevel, because stored relations are keyed by faction def and
		/// resolved back to live factions through the level. Saved effects are re-applied through
		/// each effect's own ApplyToFaction.
		/// </summary>
		public void ProcessInstanceData(TacFactionData factionData)
		{
			this.TurnNumber = factionData.TurnNumber;
			this.ExperienceMutliplier = factionData.ExperienceMultiplier;
			foreach (KeyValuePair<TacticalFactionDef, FactionRelation> keyValuePair in factionData.Relations)
			{
				TacticalFaction tacticalFaction = this.TacticalLevel.GetTacticalFaction(keyValuePair.Key);
				this.RelationTo[tacticalFaction] = keyValuePair.Value;
			}
			foreach (TacticalFactionEffect tacticalFactionEffect in factionData.FactionEffects)
			{
				tacticalFactionEffect.ApplyToFaction(this);
			}
			this.Vision.ProcessInstanceData(factionData);
			this.AIBlackboard.ProcessInstanceData(factionData);
		}

		public TacFactionData RecordInstanceData()
		{
			// The effect list is copied with ToList, so later additions or removals on the faction
			// do not change the recorded data.
			TacFactionData tacFactionData = new TacFactionData
			{
				FactionDef = this.Faction.FactionDef,
				TurnNumber = this.TurnNumber,
				FactionEffects = this._factionEffects.ToList<TacticalFactionEffect>(),
				ExperienceMultiplier = this.ExperienceMutliplier
			};
			tacFactionData.Relations = new Dictionary<TacticalFactionDef, FactionRelation>();
			using (Dictionary<TacticalFaction, FactionRelation>.Enumerator enumerator = this.RelationTo.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<TacticalFaction, FactionRelation> relation = enumerator.Current;
					// Keyed by the other faction's def, the form that ProcessInstanceData turns
					// back into live factions.
					tacFactionData.Relations[relation.Key.TacticalFactionDef] = relation.Value;
				}
			}
			this.Vision.RecordInstanceData(tacFactionData);
			this.AIBlackboard.RecordInstanceData(tacFactionData);
			return tacFactionData;
		}

		private void DebugDrawEvaluatedTarget(IAITarget aiTarget, float score)
		{
			TacAITarget tacAITarget = (TacAITarget)aiTarget;
			if (!tacAITarget.Pos.IsNaN())
			{
				// The cross is lifted slightly above the target and coloured from red at score 0
				// to green at score 1. Targets with a NaN position are not drawn.
				DbgUtil.DrawCross(AIFaction.CtxAI, tacAITarget.Pos + Vector3.up * 0.1f, Vector3.up, 5f, new Color?(Color.Lerp(Color.red, Color.green, score)), 0.25f, false);
			}
		}

		/// <summary>
		/// Nested items get a deeper prefix: actors, vision and objectives are each indented four
		/// spaces under this faction's header.
		/// </summary>
		public void WriteDebugInfo(TextWriter writer, string prefix)
		{
			writer.WriteLine(prefix + "[TacticalFaction]");
			writer.WriteLine(prefix + "  Faction: " + this.TacticalFactionDef.GetName());
			writer.WriteLine(prefix + "  Participant kind: " + this.ParticipantKind.ToString());
			writer.WriteLine(prefix + "  Control type: " + this.ControlType.ToString());
			writer.WriteLine(prefix + "  Actors: " + this.Actors.Count<TacticalActorBase>().ToString());
			foreach (TacticalActorBase tacticalActorBase in this.Actors)
			{
				tacticalActorBase.WriteDebugInfo(writer, prefix + "    ");
			}
			this.Vision.WriteDebugInfo(writer, prefix + "    ");
			writer.WriteLine(prefix + "  Objectives: " + this.Objectives.Count.ToString());
			foreach (FactionObjective factionObjective in this.Objectives)
			{
				factionObjective.WriteDebugInfo(writer, prefix + "    ");
			}
		}

		public override string ToString()
		{
			return "Faction: " + this.TacticalFactionDef.name;
		}

		[ConsoleCommand(Command = "end_turn_current_faction")]
		public static void ConsoleRequestEndTurn(IConsole console)
		{
			// Throws when there is no current level or no current faction, and the console reports
			// that message.
			TacticalFaction currentFaction = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>().CurrentFaction;
			if (currentFaction == null)
			{
				throw new ConsoleCommandException("No tactical faction found at current level!");
			}
			currentFaction.RequestEndTurn();
		}

		[ConsoleCommand(Command = "faction_relations")]
		public static void PrintFactionRelations(IConsole console)
		{
			TacticalLevelController tacticalLevelController = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>();
			if (tacticalLevelController == null)
			{
				throw new ConsoleCommandException("Tactical level is null");
			}
			StringBuilder stringBuilder = new StringBuilder();
			List<TacticalFaction> factions = tacticalLevelController.Factions;
			for (int i = 0; i < factions.Count; i++)
			{
				for (int j = 0; j < factions.Count; j++)
				{
					if (i != j)
					{
						TacticalFaction faction = factions[i];
						TacticalFaction otherFaction = factions[j];
						// Each pair is printed once, from the later index, when both directions
						// agree, and in both directions when they differ. Example: for symmetric
						// factions A, B and C, it prints B-A, C-A and C-B.
						if (i >= j || faction.GetRelationTo(otherFaction) != otherFaction.GetRelationTo(faction))
						{
							stringBuilder.AppendLine(string.Format("\t{0}, {1} - {2}", faction.TacticalFactionDef.GetName(), otherFaction.TacticalFactionDef.GetName(), faction.GetRelationTo(otherFaction)));
						}
					}
				}
			}
			console.WriteLine(stringBuilder.ToString(), Array.Empty<object>());
		}

		[ConsoleCommand(Command = "is_faction_losing", Description = "(faction) - the faction which will be tested")]
		public static void IsFactionLosing(IConsole console, params string[] args)
		{
			// Prints a message instead of failing when no argument is given. The first argument is
			// matched by the level's command name for a faction.
			TacticalLevelController level = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
			if (args.Length == 0)
			{
				console.WriteLine("No faction specified", Array.Empty<object>());
				return;
			}
			TacticalFaction factionByCommandName = level.GetFactionByCommandName(args[0]);
			console.WriteLine(string.Format("{0}", factionByCommandName.IsFactionLosing()), Array.Empty<object>());
		}

		/// <summary>
		/// Maps each other faction to this faction's stance toward it. A missing entry means
		/// Neutral, and the two directions of a pair can differ.
		/// </summary>
		protected Dictionary<TacticalFaction, FactionRelation> RelationTo = new Dictionary<TacticalFaction, FactionRelation>();

		private readonly List<TacticalFactionEffect> _factionEffects = new List<TacticalFactionEffect>();

		public readonly Queue<TacticalActor> ForcedAIActionsQueue = new Queue<TacticalActor>();

		public PPFaction Faction;

		private AIFaction _aiFaction;

		private Queue<ForcedAIAction> _forcedAIActions;

		/// <summary>
		/// Set by RequestEndTurn and cleared at the start of each PlayTurnCrt.
		/// </summary>
		private bool _endTurnRequested;

		/// <summary>
		/// Signature of the parameterless start-of-turn and end-of-turn events raised by
		/// PlayTurnCrt.
		/// </summary>
		public delegate void FactionTurnEvent();
	}
}
