/*
 * Implements a box-shaped deploy zone actor that spawns actors from fixed or mission deploy data.
 * Initialize caches the box collider and the deployment locks. The deploy conditions are built
 * lazily from whichever data list applies, and each is asked to deploy at level start and at every
 * turn start. Candidate positions come from floor casts on a grid inside the box. They are ordered
 * by distance to the box center or shuffled, then filtered by exclusion zones and standability,
 * and the actor spawns at the first one left. Reinforcement zones also place an arrow marker,
 * shown only while no lock is engaged, and console commands for spawning and inspection sit
 * alongside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Levels;
using Base.Levels.Nav;
using Base.Serialization;
using Base.Serialization.General;
using Base.Utils;
using Base.Utils.Dbg;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels.Missions;
using PhoenixPoint.Tactical.View;
using UnityEngine;
using Cursor = UnityEngine.Cursor;
using Object = UnityEngine.Object;

namespace PhoenixPoint.Tactical.Levels.ActorDeployment
{
	[SerializeType(InheritCustomCreateFrom = typeof(ActorComponent))]
	[RequireComponent(typeof(BoxCollider))]
	public class TacticalDeployZone : TacticalActorBase, ITurnBased
	{
		public TacticalDeployZoneDef TacticalDeployZoneDef => (TacticalDeployZoneDef)BaseDef;

		/// <summary>
		/// A zone counts as a mission zone only when it has no fixed entries and a participant
		/// above zero; with even one fixed entry it uses fixed conditions instead.
		/// </summary>
		public bool IsMissionZone => FixedDeployment.Count == 0 && MissionParticipant > 0;

		/// <summary>
		/// True when any included mission entry has a positive DeactivateAfterTurn; OnEnterPlay
		/// uses this to decide whether to create the arrow marker.
		/// </summary>
		public bool IsReinforcementZone => MissionDeployment.Any(x => !x.ExcludeActor && x.DeactivateAfterTurn > 0);

		/// <summary>
		/// Built on first access and then kept; because the backing field is serialized, a restored
		/// list is used as is rather than rebuilt from the data lists.
		/// </summary>
		public List<DeployCondition> DeployConditions => _deployConditions ?? (_deployConditions = CreateDeployConditions());

		public ITacticalDeploymentLock[] DeploymentLocks { get; private set; }

		public bool RandomizeSpawnPositions;

		public List<FixedDeployConditionData> FixedDeployment;

		public List<MissionDeployConditionData> MissionDeployment;

		[SerializeMember]
		private List<DeployCondition> _deployConditions;

		public bool HideReinforcementZoneVisualMark;

		private BoxCollider _boxCollider;

		private GameObject _arrows;

		/// <summary>
		/// GetValidSpawnPosition reuses this list on every call, and the read-only view it returns
		/// wraps this same list, so the next call clears and refills what an earlier caller holds.
		/// </summary>
		private List<Vector3> __validPositionsCache = new List<Vector3>(10);

		public override void Initialize()
		{
			base.Initialize();
			DeploymentLocks = GetComponents<ITacticalDeploymentLock>();
			// Every lock's LockChanged re-evaluates marker visibility, so the arrows show or hide
			// as locks change.
			DeploymentLocks.ForEach(l => l.LockChanged += RefreshVisuals);
			_boxCollider = GetComponent<BoxCollider>();
			_boxCollider.isTrigger = true;
		}

		protected override void OnEnterPlay()
		{
			base.OnEnterPlay();
			if (IsReinforcementZone && !HideReinforcementZoneVisualMark && TacticalDeployZoneDef.ReinforcementZoneArrows != null)
			{
				CreateVisuals();
				RefreshVisuals();
			}
		}

		private void CreateVisuals()
		{
			var cast = new PhysicsCast { LayerMask = UnityLayers.WallsAllMask };
			// Sorted rather than shuffled, so the marker lands near the box center even in
			// randomized zones.
			var orderedSpawnPositions = GetOrderedSpawnPositions(true);

			var testBoxSize = new Vector3(0.9f, 1f, 0.9f);
			// Each candidate is tested with a 0.9 by 1 by 0.9 box against the wall layers; a hit
			// means a wall overlaps the spot and the spot is dropped.
			var validSpawnPositions = orderedSpawnPositions.Where(x =>
			{
				cast.Box = new Box(AABB.FromCenterSize(x, testBoxSize), Quaternion.identity);
				return !cast.Cast();
			});
			
			if (validSpawnPositions.Any())
			{
				_arrows = Instantiate(TacticalDeployZoneDef.ReinforcementZoneArrows, transform);
				_arrows.transform.position = validSpawnPositions.First() + TacticalDeployZoneDef.VisualsOffset;
				// Divides by the zone's own scale because the marker is parented to the zone; with
				// VisualMarkScale (2,1,2) and zone scale (4,1,4), local scale (0.5,1,0.5) yields a
				// world size of (2,1,2).
				_arrows.transform.localScale = new Vector3(TacticalDeployZoneDef.VisualMarkScale.x / transform.localScale.x, TacticalDeployZoneDef.VisualMarkScale.y / transform.localScale.y, TacticalDeployZoneDef.VisualMarkScale.z / transform.localScale.z);
			}
		}

		public override void OnExitPlay()
		{
			base.OnExitPlay();
			// _arrows is set only when a marker was created, so zones without a marker skip the
			// destroy.
			if (_arrows)
			{
				Destroy(_arrows);
			}
		}

		public bool IsLocked()
		{
			// Any single engaged lock locks the whole zone; with no locks the zone is unlocked.
			foreach (var deploymentLock in DeploymentLocks)
			{
				if (deploymentLock.IsLocked())
				{
					return true;
				}
			}
			return false;
		}

		private void RefreshVisuals()
		{
			if (_arrows)
			{
				_arrows.SetActive(!IsLocked());
			}
		}

		public void StartTurn()
		{
			// Each turn start gives every deploy condition another chance to deploy.
			TryDeployActors();
		}

		public void EndTurn()
		{
		}

		private bool TryDeployActors()
		{
			bool result = false;
			foreach (DeployCondition dc in DeployConditions)
			{
				// The non-short-circuit |= keeps calling TryDeploy on every condition even after
				// one has succeeded; the result is true if any condition deployed.
				result |= dc.TryDeploy();
			}
			return result;
		}

		private List<DeployCondition> CreateDeployConditions()
		{
			if (!IsMissionZone)
			{
				// One condition is created per data entry, and each points back at this zone.
				return (from f in FixedDeployment select new FixedDeployCondition { DeployZone = this, FixedData = f }).Cast<DeployCondition>().ToList();
			}
			return (from m in MissionDeployment select new MissionDeployCondition { DeployZone = this, MissionData = m }).Cast<DeployCondition>().ToList();
		}

		public IEnumerable<T> GetDeployConditions<T>() where T : DeployCondition
		{
			return DeployConditions.OfType<T>();
		}

		public T GetDeployCondition<T>() where T : DeployCondition
		{
			return GetDeployConditions<T>().FirstOrDefault();
		}

		public TacticalActorBase SpawnActor(ComponentSetDef actorSetDef, ActorInstanceData instanceDataTemplate, IEnumerable<ActorDeploymentTagDef> deploymentTags, Transform forceSpawnAt, bool canFail, object requester)
		{
			Vector3 spawnPosition;
			// A forced transform bypasses the position search, the exclusion zones and the
			// standability check entirely.
			if (!forceSpawnAt)
			{
				var orderedSpawnPositions = GetOrderedSpawnPositions();
				var validSpawnPositions = GetValidSpawnPosition(actorSetDef, deploymentTags, orderedSpawnPositions);
				if (!validSpawnPositions.Any())
				{
					if (!canFail)
					{
						// These diagnostics serve only the problem report: checking walkability of
						// the whole collider bounds for the actor's nav areas tells a zone with no
						// navigable floor apart from one that is merely full.
						NavAreas navAreas = actorSetDef.Components.OfType<NavMeshNavigationComponentDef>().FirstOrDefault().GetNavAreas(Map.INavMesh);

						var error = Map.INavMesh.CheckWalkability(_boxCollider.bounds, navAreas);
						string errorMessage = error.Message;
						if (error == ErrorCode.Success)
						{
							errorMessage = "Navigation has valid positions, so there is not enough free space";
						}
						TacMission.ReportProblem($"Deploy zone {this} trying to spawn actor {actorSetDef} on behalf of request from {requester}, but no valid position could be found inside the zone for it, error message: {errorMessage}", this);
					}
					// null is returned whether or not the failure was reported; canFail only
					// silences the report.
					return null;
				}
				spawnPosition = validSpawnPositions.First();
			}
			else
			{
				spawnPosition = forceSpawnAt.position;
			}

			// Spawns with this zone's faction, participant and rotation, and records the zone as
			// the source, which print_deploy_zone later reads back.
			return SpawnActor(actorSetDef, instanceDataTemplate, TacticalFaction.TacticalFactionDef, MissionParticipant, spawnPosition, transform.rotation, this);
		}

		/// <summary>
		/// Level start also deploys, so conditions get a first attempt before any turn begins.
		/// </summary>
		public void OnLevelStart() => TryDeployActors();

		public void OnLevelEnd()
		{
		}

		public static TacticalActorBase SpawnActor(ComponentSetDef actorSetDef, ActorInstanceData instanceDataTemplate, TacticalFactionDef factionDef, TacMissionParticipant missionParticipant, Vector3 spawnPosition, Quaternion spawnRotation, object source)
		{
			// The template's Clone() is used when a template is given; otherwise fresh instance
			// data comes from the set's first TacticalActorBaseDef, and First throws if the set
			// has none.
			ActorInstanceData actorInstanceData = ((instanceDataTemplate != null) ? instanceDataTemplate.Clone() : actorSetDef.Components.OfType<TacticalActorBaseDef>().First().CreateInstanceData());
			actorInstanceData.OverrideTransform = true;
			actorInstanceData.Pos = spawnPosition;
			actorInstanceData.Rot = spawnRotation;
			actorInstanceData.Source = source;

			// Faction and participant are set only on tactical instance data; other kinds of data
			// spawn without them.
			if (actorInstanceData is TacActorBaseInstanceData tacActorBaseInstanceData)
			{
				tacActorBaseInstanceData.FactionDef = factionDef;
				tacActorBaseInstanceData.MissionParticipant = missionParticipant;
			}

			return ActorSpawner.SpawnActor<TacticalActorBase>(actorSetDef, actorInstanceData, true);
		}

		public List<Vector3> GetOrderedSpawnPositions(bool keepPositionsSorted = false)
		{
			var posList = GetDeploymentPositions().ToList();
			// Randomizing spawn positions relies on shuffling a list of positions
			if (!keepPositionsSorted && RandomizeSpawnPositions)
			{
				posList.Shuffle(SharedData.Random);
			}
			else
			{
				var spawnCenter = _boxCollider.bounds.center;
				// sorts by distance to box center
				posList.Sort((p0, p1) => (int)Mathf.Sign((p0 - spawnCenter).sqrMagnitude - (p1 - spawnCenter).sqrMagnitude));
			}

			return posList;
		}

		public IReadOnlyCollection<Vector3> GetValidSpawnPosition(ComponentSetDef cmpSetDef, IEnumerable<ActorDeploymentTagDef> tags, IEnumerable<Vector3> spawnPositions)
		{
			__validPositionsCache.Clear();

			var navigationComponentDef = cmpSetDef.Components.OfType<NavMeshNavigationComponentDef>().FirstOrDefault();
			var perceptionComponentDef = cmpSetDef.Components.OfType<PerceptionComponentDef>().FirstOrDefault();

			// Map.CanStandAt needs both defs; without either, the problem is reported and an empty
			// collection is returned.
			if (navigationComponentDef == null || perceptionComponentDef == null)
			{
				TacMission.ReportProblem($"DeployZone {name} can't spawn actor from {cmpSetDef} because it is missing navigation or perception def(s)", this);
				return __validPositionsCache.AsReadOnly();
			}

			foreach (var pos in spawnPositions)
			{
				// Exclusion is checked first against the requested deployment tags, so an
				// exclusion zone blocks only actors whose tags it lists, or every actor when it
				// lists the any-mission-actor tag.
				if (Map.ExclusionZones.Any(e => e.ExcludesPos(tags, pos)))
				{
					continue;
				}

				if (Map.CanStandAt(navigationComponentDef, perceptionComponentDef, pos))
				{
					__validPositionsCache.Add(pos);
				}
			}

			return __validPositionsCache.AsReadOnly();
		}

		/// <summary>
		/// Runs lazily as an iterator, so the checks and floor casts happen each time the result is
		/// enumerated, and any problems are reported then.
		/// </summary>
		private IEnumerable<Vector3> GetDeploymentPositions()
		{
			if (_boxCollider == null)
			{
				TacMission.ReportProblem("Tactical deploy zone " + name + " needs a box collider but doesn't have one", this);
				yield break;
			}

			// The oriented box is kept for the final containment test, while the axis-aligned
			// bounds drive the grid; for a rotated collider the bounds are larger, and
			// box.Contains filters out the extra points.
			Box box = _boxCollider.BoxFromCollider();
			if (UnityUtil.GetIntersection(Map.Bounds, _boxCollider.bounds).IsEmpty())
			{
				TacMission.ReportProblem("Tactical deploy zone " + name + " is outside of the map bounds", this);
				yield break;
			}

			Rect rect = new Rect
			{
				xMin = _boxCollider.bounds.min.x,
				yMin = _boxCollider.bounds.min.z,
				xMax = _boxCollider.bounds.max.x,
				yMax = _boxCollider.bounds.max.z
			};
			// Grid points sit at the map's maximum height, above every floor inside the map.
			IEnumerable<Vector3> gridPoints = TacticalMap.PointsOnXZGrid(rect, Map.Bounds.max.y, null);

			// Only floor hits that lie inside the oriented box are kept as deployment positions.
			foreach (CastResult res in Map.CastAllFloorsAt(gridPoints, UnityLayers.FloorAllMask, (CastResult res) => box.Contains(res.Point), 0.3f))
			{
				yield return res.Point;
			}
		}

		public override void WriteDebugInfo(TextWriter writer, string prefix)
		{
			base.WriteDebugInfo(writer, prefix);

			if (IsLocked())
			{
				// Reports how many locks are engaged, not just that the zone is locked.
				writer.WriteLine(prefix + "  Locked: " + DeploymentLocks.Count(l => l.IsLocked()));
			}
		}

		[ConsoleCommand(Command = "print_deploy_zone", Description = "Prints and logs the deploy zone of the actor under cursor")]
		public static void CmdPrintDeployZone(IConsole console)
		{
			TacticalView view = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>()?.View;
			if (view == null)
			{
				return;
			}
			SelectionInfo selectionInfo = view.SelectAtCursor();
			if (selectionInfo.Actor == null)
			{
				console.WriteLine("No actor under the cursor");
				return;
			}
			// Source holds whatever spawned the actor: the deploy zone for zone spawns, or the
			// actor itself for console spawns.
			var deployZone = selectionInfo.Actor.Source;
			string str = $"Actor {selectionInfo.Actor} was spawned by source {deployZone}";
			console.WriteLine(str);
			// Passing the source as the log context lets the Unity console highlight it when it is
			// a Unity object; otherwise the context is null.
			UnityEngine.Debug.Log(str, deployZone as Object);
		}

		[ConsoleCommand(Command = "spawn", Description = "(spawn_id, faction: (pp, aln, ... | 1, 2, ...)) spawn an actor under the cursor. If faction is skipped the faction whose turn is at the moment is used")]
		public static void CmdSpawnActor(IConsole console, params string[] args)
		{
			DefRepository defRepo = GameUtl.GameComponent<DefRepository>();
			// Built as a delegate, so the list of ids is assembled only when an error message
			// needs it.
			Func<string> validSpawnIds = () => string.Join(", ", from cd in defRepo.GetAllDefs<TacActorDef>()
																where !string.IsNullOrEmpty(cd.SpawnCommandId)
																orderby cd.SpawnCommandId
																select cd.SpawnCommandId);
			if (args.Length < 1)
			{
				throw new ConsoleCommandException("You must specify spawn id. Valid values are: " + validSpawnIds());
			}
			TacticalLevelController tacLevel = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>();
			TacticalView view = tacLevel?.View;
			if (view == null)
			{
				throw new ConsoleCommandException("This command only works in a tactical level");
			}
			string spawnId = args[0];
			// Matching is by case-insensitive prefix and the first matching def wins, so a short
			// id may select any of several defs.
			TacActorDef actorDef = defRepo
											 .GetAllDefs<TacActorDef>()
											 .FirstOrDefault(chDef => chDef.SpawnCommandId != null && chDef.SpawnCommandId.StartsWith(spawnId, StringComparison.OrdinalIgnoreCase));
			if (actorDef == null)
			{
				throw new ConsoleCommandException("Invalid spawn id: '" + spawnId + "'. Valid values are: " + validSpawnIds());
			}
			SelectionInfo selChx = view.SelectAtCursor();
			if (selChx.Actor != null)
			{
				throw new ConsoleCommandException("Grid position already has an actor");
			}
			if (Utl.IsNaN(selChx.ActionGridPos))
			{
				throw new ConsoleCommandException("Invalid position to spawn actor");
			}
			if (!tacLevel.Map.Bounds.Contains(selChx.ActionGridPos))
			{
				throw new ConsoleCommandException("Spawn position is outside the playable area");
			}
			// With no second argument null is passed, which the command description says selects
			// the faction whose turn it is.
			TacticalFaction faction = tacLevel.GetFactionByCommandName((args.Length > 1) ? args[1] : null);
			// load all def resources just in case the actor that will be spawned has references to other def resources at runtime
			Action spawnCompleteCallback = () =>
			{
				// Everything in this callback runs only after the asset loader finishes, which is
				// after the command itself has returned.
				var actorData = new ActorDeployData(actorDef);
				actorData.InitializeInstanceData();
				TacticalActorBase actor = SpawnActor(actorData.ComponentSetDef, actorData.InstanceData, faction.TacticalFactionDef, faction.ParticipantKind, selChx.ActionGridPos, Quaternion.identity, null);
				// Console-spawned actors name themselves as their source, so print_deploy_zone
				// reports the actor itself.
				actor.Source = actor;
				// An actor spawned during its own faction's turn gets StartTurn called at once,
				// since that faction's turn start has already passed.
				if (actor is TacticalActor tacticalActor && tacticalActor.TacticalLevel.CurrentFaction == tacticalActor.TacticalFaction)
				{
					tacticalActor.StartTurn();
				}
				// invalidate spawn cache so when the actor moves around nearby it does not panick if it sees it right away
				tacLevel.SituationCache.Invalidate();
				// this spawnning causes a delay in UI initialization for a specific character. This is a hack to improve upon that
				tacLevel.View.ResetCharacterSelectedState();
			};
			tacLevel.AssetsLoader.StartLoadingRoots(actorDef.AsEnumerable(), console, spawnCompleteCallback);
		}

		[ConsoleCommand(Command = "can_stand_here", Description = "Checks if the selected character can stand at its place depending on its perception capsule collider")]
		public static void CanStandHere(IConsole console, params string[] args)
		{
			TacticalView view = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>()?.View;
			TacticalActor actor = view.SelectedActor;
			
			// Have to disable nav obstacle so it doesn't block the nav grid resolution
			actor.NavigationComponent.NavObstacle.SetEnabled(false);
			bool canStand = actor.TacticalPerception.CanStandAt(actor.Pos);
			// The obstacle is re-enabled straight after the check, so the actor blocks navigation
			// again.
			actor.NavigationComponent.NavObstacle.SetEnabled(true);
			console.WriteLine($"{canStand}");
		}
	}
}
