/*
 * Sets up and runs a tactical mission on a loaded level. SetTacticalLevel tags scene layers, gives
 * each faction its mission role, experience multiplier and faction effects, and sets default and
 * then mission-type faction relations. It then enables only the scene objects and the single
 * deployment set that match the mission type. OnLevelStart binds deploy zones to factions and
 * either builds participant spawns and deploys turn zero, or only reinitializes spawns that
 * already exist. OnNewTurn deploys for the faction whose turn begins, and OnLevelEnd drops the
 * spawns. The serialized spawn list and deployment set id carry this state through saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Levels.Layers;
using Base.Levels.SceneObjectIds;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Levels.FactionEffects;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PhoenixPoint.Tactical.Levels.Missions
{
	[SerializeType(InheritCustomCreateFrom = typeof(Defineable))]
	public class TacMission : Defineable
	{
		public BaseDef BaseDef { get; set; }

		public TacMissionDef TacMissionDef
		{
			get
			{
				return this.Def<TacMissionDef>();
			}
		}

		public TacticalLevelController TacticalLevel { get; protected set; }

		public SceneLayerManager LayerManager { get; protected set; }

		public SharedData SharedData
		{
			get
			{
				return this.TacticalLevel.SharedData;
			}
		}

		public TacDeploymentRulesDef DeploymentRules { get; private set; }

		private TacMissionData TacMissionData
		{
			get
			{
				return this.TacMissionDef.MissionData;
			}
		}

		/// <summary>
		/// Logs the error and also appends it to the static Problems list, which is shared by every
		/// mission; nothing in this class clears it.
		/// </summary>
		public static void ReportProblem(string message, UnityEngine.Object context = null)
		{
			Debug.LogError(message, context);
			TacMission.Problems.Add(new TacMission.DeploymentProblem
			{
				Message = message,
				Context = context
			});
		}

		public void Init(BaseDef def, DefRepository repo)
		{
			this.BaseDef = def;
		}

		/// <summary>
		/// The order matters: LayerManager and _levelParams must be set before InitSceneLayers
		/// reads them. Participant kinds must be assigned before SetMissionFactionRelations, which
		/// finds factions by ParticipantKind. Mission relations run after the defaults so they
		/// overwrite them.
		/// </summary>
		public void SetTacticalLevel(TacticalLevelController level)
		{
			this.TacticalLevel = level;
			this._levelParams = level.TacticalGameParams;
			this.LayerManager = level.GetComponent<SceneLayerManager>();
			this.InitSceneLayers();
			this.SetParticipantKindsAndEffects();
			this.SetDefaultFactionRelations();
			this.SetMissionFactionRelations();
			// OnLevelStart reads OrderOfDeployment from these rules, so they must be set before
			// the level starts.
			this.DeploymentRules = this.TacMissionDef.MissionData.MissionType.DefaultDeploymentRules;
			this.RunMissionActivators();
		}

		private void SetParticipantKindsAndEffects()
		{
			// The environment faction is forced to the Environment kind first; if it also has a
			// mission entry, that entry overwrites the kind, and the check below logs any
			// mismatch.
			TacticalFaction environmentFaction = this.TacticalLevel.GetTacticalFaction(this.TacticalLevel.TacticalLevelControllerDef.EnvironmentFaction);
			environmentFaction.ParticipantKind = TacMissionParticipant.Environment;
			foreach (TacticalFaction faction in this.TacticalLevel.Factions)
			{
				// Factions are matched by FactionDef; a faction with no mission entry keeps its
				// current ParticipantKind and experience multiplier.
				TacMissionFactionData tacMissionFactionData = this.TacMissionData.MissionParticipants.FirstOrDefault((TacMissionFactionData f) => f.FactionDef == faction.Faction.FactionDef);
				if (tacMissionFactionData != null)
				{
					faction.ParticipantKind = tacMissionFactionData.ParticipantKind;
					faction.ExperienceMutliplier = tacMissionFactionData.ExperienceMultiplier;
					if (faction != environmentFaction && faction.ParticipantKind == TacMissionParticipant.Environment)
					{
						Debug.LogError(string.Format("Environment participant should always be Environment faction, not {0}, {1}", faction, TacMissionDef.name), TacMissionDef);
					}
					if (faction == environmentFaction && faction.ParticipantKind != TacMissionParticipant.Environment)
					{
						Debug.LogError(string.Format("Environment faction should always be Environment participant, not {0}, {1}", faction.ParticipantKind, TacMissionDef.name), TacMissionDef);
					}
					if (tacMissionFactionData.ActorModifierEffects != null && tacMissionFactionData.ActorModifierEffects.Count != 0)
					{
						// Only tactical faction effect defs are applied, and a def the faction
						// already has an effect for is skipped, so a repeat call adds no second
						// copy.
						foreach (TacticalFactionEffectDef factionEffectDef in tacMissionFactionData.ActorModifierEffects.OfType<TacticalFactionEffectDef>())
						{
							if (!faction.HasFactionEffect((TacticalFactionEffect e) => e.TacticalFactionEffectDef == factionEffectDef))
							{
								TacticalFactionEffect.ApplyToFaction(faction.Repo, factionEffectDef, faction);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Environment becomes neutral to itself and to every other faction, wild beasts become
		/// enemies of themselves and of every other faction, and each remaining faction is friendly
		/// to itself. Relations between two ordinary factions are not set here;
		/// SetMissionFactionRelations sets them.
		/// </summary>
		private void SetDefaultFactionRelations()
		{
			TacticalFaction environmentFaction = this.TacticalLevel.GetTacticalFaction(this.TacticalLevel.TacticalLevelControllerDef.EnvironmentFaction);
			TacticalFaction wildBeastFaction = this.TacticalLevel.GetTacticalFaction(this.TacticalLevel.TacticalLevelControllerDef.WildBeastFaction);
			TacticalFaction.SetMutualRelation(environmentFaction, environmentFaction, FactionRelation.Neutral);
			TacticalFaction.SetMutualRelation(wildBeastFaction, wildBeastFaction, FactionRelation.Enemy);
			foreach (TacticalFaction faction in this.TacticalLevel.Factions)
			{
				if (faction != environmentFaction && faction != wildBeastFaction)
				{
					TacticalFaction.SetMutualRelation(faction, faction, FactionRelation.Friend);
					TacticalFaction.SetMutualRelation(environmentFaction, faction, FactionRelation.Neutral);
					TacticalFaction.SetMutualRelation(wildBeastFaction, faction, FactionRelation.Enemy);
				}
			}
		}

		/// <summary>
		/// Each pair uses the first faction holding each participant kind, so if two factions share
		/// a kind only the first gets the relation. A pair with a missing side is logged and
		/// skipped, and a later pair for the same factions overwrites an earlier one.
		/// </summary>
		private void SetMissionFactionRelations()
		{
			MutualParticipantsRelations[] participantsRelations = this.TacMissionData.MissionType.ParticipantsRelations;
			for (int i = 0; i < participantsRelations.Length; i++)
			{
				MutualParticipantsRelations relation = participantsRelations[i];
				TacticalFaction firstFaction = this.TacticalLevel.Factions.FirstOrDefault((TacticalFaction f) => f.ParticipantKind == relation.FirstParticipant);
				TacticalFaction secondFaction = this.TacticalLevel.Factions.FirstOrDefault((TacticalFaction f) => f.ParticipantKind == relation.SecondParticipant);
				if (firstFaction == null)
				{
					Debug.LogError(string.Format("No faction for relation participant {0}", relation.FirstParticipant));
				}
				else if (secondFaction == null)
				{
					Debug.LogError(string.Format("No faction for relation participant {0}", relation.SecondParticipant));
				}
				else
				{
					TacticalFaction.SetMutualRelation(firstFaction, secondFaction, relation.MutualRelation);
				}
			}
		}

		/// <summary>
		/// Switches on every inactive object that carries either activator in all loaded scenes, so
		/// that RunMissionActivators then sets each one's active flag afresh.
		/// </summary>
		public static void PrepareMissionActivators()
		{
			for (int i = 0; i < SceneManager.sceneCount; i++)
			{
				Scene sceneAt = SceneManager.GetSceneAt(i);
				if (sceneAt.isLoaded)
				{
					foreach (GameObject rootObject in sceneAt.GetRootGameObjects())
					{
						foreach (Transform transform in UnityUtil.GetTransformsInChildrenStable(rootObject))
						{
							if (!transform.gameObject.activeSelf && (transform.GetComponent<TacMissionObjectActivator>() != null || transform.GetComponent<TacMissionDeploymentSetActivator>() != null))
							{
								transform.gameObject.SetActive(true);
							}
						}
					}
				}
			}
		}

		private void RunMissionActivators()
		{
			// deploymentSets collects every set in the loaded scenes; matchingSets holds only
			// those listing the current mission type.
			List<TacMissionDeploymentSetActivator> deploymentSets = new List<TacMissionDeploymentSetActivator>();
			List<TacMissionDeploymentSetActivator> matchingSets = new List<TacMissionDeploymentSetActivator>();
			// Calls OnExitPlay on each in-play actor beneath a transform before that object is
			// disabled.
			Action<Transform> takeOutOfPlay = delegate (Transform transform)
			{
				foreach (TacticalActorBase tacticalActorBase in transform.GetComponentsInChildren<TacticalActorBase>())
				{
					if (tacticalActorBase.InPlay)
					{
						tacticalActorBase.OnExitPlay();
					}
				}
			};
			for (int i = 0; i < SceneManager.sceneCount; i++)
			{
				Scene sceneAt = SceneManager.GetSceneAt(i);
				if (sceneAt.isLoaded)
				{
					foreach (GameObject rootObject in sceneAt.GetRootGameObjects())
					{
						foreach (Transform child in UnityUtil.GetTransformsInChildrenStable(rootObject))
						{
							TacMissionObjectActivator objectActivator = child.GetComponent<TacMissionObjectActivator>();
							TacMissionDeploymentSetActivator setActivator;
							if (objectActivator != null)
							{
								// Object activators are applied at once: active only when their
								// Missions list contains this mission type.
								bool active = objectActivator.Missions.Contains(this.TacMissionData.MissionType);
								if (!active)
								{
									takeOutOfPlay(objectActivator.transform);
								}
								Debug.Log(string.Format("Applying activator {0} to {1}", objectActivator.name, active), objectActivator);
								objectActivator.gameObject.SetActive(active);
							}
							// The same transform may also carry a set activator, which is
							// collected separately.
							setActivator = child.GetComponent<TacMissionDeploymentSetActivator>();
							if (setActivator != null)
							{
								deploymentSets.Add(setActivator);
								if (setActivator.Missions.Contains(this.TacMissionData.MissionType))
								{
									matchingSets.Add(setActivator);
								}
							}
						}
					}
				}
			}
			if (deploymentSets.Count > 0)
			{
				// Random pick among matching sets, for example Next() returning 7 with 3 matching
				// sets gives index 1. The value is -1 when none match; the count check before
				// indexing keeps it from being used.
				int chosenIndex = (matchingSets.Count > 0) ? (this.SharedData.Random.Next() % matchingSets.Count) : -1;
				// On a loaded game the saved set replaces the random pick, so the same set is
				// restored. The random draw above still happens whenever any set matches, so the
				// shared random sequence advances either way.
				if (this.DeploymentSetId.IsValid)
				{
					TacMissionDeploymentSetActivator savedSet = SceneObjectIdsComponent.GetObjectById(this.DeploymentSetId, SceneManager.GetActiveScene(), true)?.GetComponent<TacMissionDeploymentSetActivator>();
					if (savedSet != null)
					{
						chosenIndex = matchingSets.IndexOf(savedSet);
						if (chosenIndex == -1)
						{
							Debug.LogError("Loaded game with " + savedSet.name + " deployment set, but it doesn't match the currently loaded mission type " + this.TacMissionData.MissionType.name, savedSet);
							// Falls back to the first matching set; if no set matches, matchingSets is
							// empty and the index is not used because the selection below checks
							// the count first.
							chosenIndex = 0;
						}
					}
					else
					{
						// Here chosenIndex keeps the random pick made above.
						Debug.LogError("Loaded game with saved deployment set that is missing from the level. It was probably deleted. Using random deployment set.");
					}
				}
				// With no matching set this is null, so every deployment set is disabled and taken
				// out of play.
				TacMissionDeploymentSetActivator chosenSet = (matchingSets.Count > 0) ? matchingSets[chosenIndex] : null;
				foreach (TacMissionDeploymentSetActivator deploymentSet in deploymentSets)
				{
					bool isChosen = deploymentSet == chosenSet;
					if (!isChosen)
					{
						takeOutOfPlay(deploymentSet.transform);
					}
					Debug.Log(string.Format("Applying deployment set activator {0} to {1}", deploymentSet.name, isChosen), deploymentSet);
					deploymentSet.gameObject.SetActive(isChosen);
				}
				if (chosenSet)
				{
					// The chosen set's scene id is stored in the serialized field so a reload
					// restores the same set.
					this.DeploymentSetId = SceneObjectIdsComponent.GetIdInScene(chosenSet.gameObject, chosenSet.gameObject.scene, false);
					return;
				}
			}
			else if (this.DeploymentSetId.IsValid)
			{
				// No sets in the scene but a saved id: only logged, and nothing is enabled or
				// disabled.
				Debug.LogError("Loaded game doesn't have any deployment sets matching the current mission, but has saved deployment set. Will do nothing.");
			}
		}

		public void OnLevelStart()
		{
			// Zones are bound to factions before any spawn is initialized or deploys.
			this.InitDeployZones();
			// A non-null list means spawns already exist, for example ones restored through the
			// serialized field. They are only reinitialized below, so turn zero is not deployed
			// again.
			if (this.ParticipantSpawns == null)
			{
				this.ParticipantSpawns = new List<TacParticipantSpawn>();
				// Participants with the None kind get no spawn.
				HashSet<TacMissionFactionData> remainingParticipants = new HashSet<TacMissionFactionData>(from mp in this.TacMissionData.MissionParticipants
				where mp.ParticipantKind != TacMissionParticipant.None
				select mp);
				// Each kind in the deployment order takes the first remaining participant of that
				// kind. For example, order [Player, Enemy] with participants Player, Enemy and
				// Neutral gives Player, Enemy, then Neutral appended below. The leftovers come in
				// HashSet enumeration order, which is not defined.
				foreach (TacMissionParticipant participantKind in this.DeploymentRules.OrderOfDeployment)
				{
					TacMissionFactionData tacMissionFactionData = remainingParticipants.FirstOrDefault((TacMissionFactionData mp) => mp.ParticipantKind == participantKind);
					if (tacMissionFactionData != null)
					{
						remainingParticipants.Remove(tacMissionFactionData);
						this.ParticipantSpawns.Add(new TacParticipantSpawn(tacMissionFactionData, this));
					}
				}
				this.ParticipantSpawns.AddRange(remainingParticipants.Select((TacMissionFactionData mp) => new TacParticipantSpawn(mp, this)));
				using (List<TacParticipantSpawn>.Enumerator enumerator2 = this.ParticipantSpawns.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						TacParticipantSpawn participantSpawn = enumerator2.Current;
						// Spawns initialize and deploy turn zero one by one in list order, so
						// earlier entries deploy first.
						participantSpawn.Initialize();
						participantSpawn.DeployForTurn(0);
					}
					// Leaves the method here so the reinitialize loop below runs only for spawns
					// that already existed.
					return;
				}
			}
			foreach (TacParticipantSpawn participantSpawn in this.ParticipantSpawns)
			{
				participantSpawn.Initialize();
			}
		}

		private void InitSceneLayers()
		{
			this.LayerManager.SetLayerTags(this._levelParams.MapPlotGenerationData.Tags);
		}

		/// <summary>
		/// Zones with the None kind are left alone. A zone whose kind has no participant in this
		/// mission is reset to None while keeping its current faction; any other zone gets that
		/// participant's faction.
		/// </summary>
		private void InitDeployZones()
		{
			using (List<TacticalDeployZone>.Enumerator enumerator = this.TacticalLevel.Map.GetActors<TacticalDeployZone>(null).ToList<TacticalDeployZone>().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					TacticalDeployZone tacticalDeployZone = enumerator.Current;
					if (tacticalDeployZone.MissionParticipant != TacMissionParticipant.None)
					{
						TacMissionFactionData missionFactionData = this.GetMissionFactionData(tacticalDeployZone.MissionParticipant);
						if (missionFactionData == null)
						{
							tacticalDeployZone.SetFaction(tacticalDeployZone.TacticalFaction, TacMissionParticipant.None);
						}
						else
						{
							tacticalDeployZone.SetFaction(this.TacticalLevel.GetTacticalFaction(missionFactionData.FactionDef), tacticalDeployZone.MissionParticipant);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the first participant of that kind, or null when the mission has none.
		/// </summary>
		public TacMissionFactionData GetMissionFactionData(TacMissionParticipant participant)
		{
			return this.TacMissionData.MissionParticipants.FirstOrDefault((TacMissionFactionData p) => p.ParticipantKind == participant);
		}

		/// <summary>
		/// Compares against tacticalFactionDef.FactionDef, so a null argument throws.
		/// </summary>
		public TacMissionFactionData GetMissionFactionData(TacticalFactionDef tacticalFactionDef)
		{
			return this.TacMissionData.MissionParticipants.FirstOrDefault((TacMissionFactionData p) => p.FactionDef == tacticalFactionDef.FactionDef);
		}

		public void OnLevelEnd()
		{
			// Clearing the list makes the next OnLevelStart build fresh spawns;
			// GetParticipantSpawn needs a list and must not be called until then.
			this.ParticipantSpawns = null;
		}

		public TacParticipantSpawn GetParticipantSpawn(TacticalFaction faction)
		{
			// Matches by FactionDef and returns null when the faction has no spawn.
			return this.ParticipantSpawns.FirstOrDefault((TacParticipantSpawn p) => p.MissionFactionData.FactionDef == faction.Faction.FactionDef);
		}

		public void OnNewTurn(TacticalFaction prevFaction, TacticalFaction nextFaction)
		{
			TacParticipantSpawn tacParticipantSpawn = this.GetParticipantSpawn(nextFaction);
			if (tacParticipantSpawn == null)
			{
				return;
			}
			// Factions without a spawn are skipped. Otherwise this deploys for the faction's next
			// turn number, for example TurnNumber 2 requests turn 3.
			tacParticipantSpawn.DeployForTurn(nextFaction.TurnNumber + 1);
		}

		public bool HasFinishedDeploying(TacticalDeployZone zone)
		{
			TacParticipantSpawn participantSpawn = this.GetParticipantSpawn(zone.TacticalFaction);
			// A zone whose faction has no spawn counts as finished.
			return participantSpawn == null || participantSpawn.HasFinishedDeploying();
		}

		public void WriteDebugInfo(TextWriter writer, string prefix)
		{
			writer.WriteLine(prefix + "[TacticalMission]");
			writer.WriteLine(prefix + "  MissionDef: " + this.TacMissionDef?.name);
			writer.WriteLine(prefix + "  MissionTypeDef: " + this.TacMissionDef?.MissionData.MissionType.name);
			// When the def lookup gives null, names print empty and integrity prints -1.
			writer.WriteLine(prefix + "  StructuralTargetsIntegrity: " + (this.TacMissionDef?.MissionData.StructuralTargetsIntegrity ?? -1f));
			writer.WriteLine(prefix + "  DeploymentRules: " + this.DeploymentRules?.name);
			if (this.ParticipantSpawns != null)
			{
				writer.WriteLine(prefix + "  TacParticipantSpawns: " + this.ParticipantSpawns.Count);
				writer.WriteLine(prefix + "    ~~ C-Chance, DC-DeploymentCost, U-Unique, P-Priority, I-Initial, R-Reinforcement ~~");
				foreach (TacParticipantSpawn tacParticipantSpawn in this.ParticipantSpawns)
				{
					// Spawns with no deployment points print only a two-line summary instead of
					// their full details.
					if (tacParticipantSpawn.DeploymentPointsTotal > 0f)
					{
						tacParticipantSpawn.WriteDebugInfo(writer, prefix + "    ");
					}
					else
					{
						writer.WriteLine(prefix + "    [TacParticipantSpawn]");
						writer.WriteLine(prefix + "    " + string.Format("    {0} with {1} deployment points.", tacParticipantSpawn.ParticipantKind, tacParticipantSpawn.DeploymentPointsTotal));
					}
				}
			}
		}

		/// <summary>
		/// Returns without output when the current level has no TacticalLevelController.
		/// </summary>
		[ConsoleCommand(Command = "mission_details", Description = "displays mission details.")]
		public static void MissionDetails(IConsole console)
		{
			TacticalLevelController level = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
			if (level == null)
			{
				return;
			}
			StringWriter stringWriter = new StringWriter();
			level.TacMission.WriteDebugInfo(stringWriter, "");
			console.WriteLine(stringWriter.ToString(), Array.Empty<object>());
		}

		/// <summary>
		/// Serialized so saves keep the spawns; it is null before OnLevelStart and after
		/// OnLevelEnd.
		/// </summary>
		[SerializeMember]
		public List<TacParticipantSpawn> ParticipantSpawns;

		/// <summary>
		/// Serialized id of the chosen deployment set; it stays invalid until RunMissionActivators
		/// picks a set.
		/// </summary>
		[SerializeMember]
		private SceneObjectId DeploymentSetId;

		private TacticalGameParams _levelParams;

		/// <summary>
		/// Static, so problems from every mission collect in one list.
		/// </summary>
		public static readonly List<TacMission.DeploymentProblem> Problems = new List<TacMission.DeploymentProblem>();

		public struct DeploymentProblem
		{
			public string Message;

			/// <summary>
			/// The Unity object passed to ReportProblem, which may be null.
			/// </summary>
			public object Context;
		}
	}
}
