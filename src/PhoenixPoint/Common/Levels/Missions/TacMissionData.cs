/*
 * Serializable data for a tactical mission: its id, its type def, and the participating factions
 * with their deployment budgets. TacMissionData's builder methods append participants and work out
 * the split between initial and reinforcement points. Environment participants are merged per
 * faction, so crate actors from several calls gather in one entry. Validation reports problems by
 * logging errors against a context object rather than throwing. TacMissionDef wraps the data as an
 * asset and runs that validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Defs;
using Base.Entities.Effects;
using Base.Serialization.General;
using Base.Utils.Maths;
using JetBrains.Annotations;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Common.Levels.MapGeneration;
using UnityEngine;
using Random = System.Random;

namespace PhoenixPoint.Common.Levels.Missions
{
	[Serializable]
	public struct MutualParticipantsRelations
	{
		public TacMissionParticipant FirstParticipant;
		public TacMissionParticipant SecondParticipant;
		public FactionRelation MutualRelation;

		/// <summary>
		/// The check ignores slot order, so a relation matches its participant whichever side holds
		/// it.
		/// </summary>
		public bool HasParticipant(TacMissionParticipant participant) => FirstParticipant == participant || SecondParticipant == participant;
	}
	/// <summary>
	/// Wraps a GUID string. A default-constructed id holds null and counts as invalid, just like
	/// Invalid.
	/// </summary>
	[SerializeType]
	public struct MissionId
	{
		[SerializeMember]
		private string _guidString;

		/// <summary>
		/// Both null and the Invalid value's string fail this check.
		/// </summary>
		public bool IsValid => !string.IsNullOrEmpty(_guidString);

		public static MissionId CreateNew()
		{
			return new MissionId {_guidString = Guid.NewGuid().ToString()};
		}

		public override string ToString()
		{
			if (!IsValid)
			{
				return "<Invalid>";
			}
			return _guidString;
		}

		public static MissionId Invalid = new MissionId { _guidString = String.Empty };

	}
	[Serializable]
	[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
	public class TacMissionFactionData
	{
		public TacMissionParticipant ParticipantKind;
		public PPFactionDef FactionDef;
		public float ExperienceMultiplier = 1f;
		/// <summary>
		/// These defaults hold for participants built by AddPlayer and AddEnvironment. AddFaction
		/// overwrites all three, and AddEquipmentCrates replaces the initial points.
		/// </summary>
		public float InitialDeploymentPoints = 2000;
		public float ReinforcementDeploymentPoints = 1000;
		public float ReinforcementDeltaPerTurn = 100;
		public List<ActorDeployData> ActorDeployData;
		public List<EffectDef> ActorModifierEffects;

		/// <summary>
		/// Returns null when no actor entry carries the requested deployment tag. Otherwise it
		/// picks one compatible entry at random, weighted by ChanceWeight, using the caller's
		/// Random.
		/// </summary>
		public ActorDeployData GetDeployData(ActorDeploymentTagDef actorTagDef, Random rng)
		{
			var compatibleActors = ActorDeployData.Where(a => a.DeploymentTags.Contains(actorTagDef)).ToList();
			if (compatibleActors.Count == 0)
				return null;
			return Global.WeightedRandomElement(compatibleActors, a => a.ChanceWeight, rng);
		}

		/// <summary>
		/// The three checks run independently for each element, so one entry can log several
		/// errors, each identified by its list index.
		/// </summary>
		public void ValidateObject(UnityEngine.Object context)
		{
			for (int i = 0; i < ActorDeployData.Count; i++)
			{
				ActorDeployData data = ActorDeployData[i];
				if (!data.CanBeInitialDeployment && !data.CanBeReinforcement)
				{
					Base.Utils.Dbg.Diag.LogError($"{context.name} has participant {this.ParticipantKind} with actor data {i} element that has initial and reinforcement deployment to false. It must be atleast one of those.", context);
				}
				if (data.InstanceDef == null)
				{	
					Base.Utils.Dbg.Diag.LogError($"{context.name} has participant {this.ParticipantKind} with actor data {i} element that has no actor InstanceDef.", context);
				}
				if (Utl.LesserThanOrEqualTo(data.ChanceWeight, 0))
				{

					Base.Utils.Dbg.Diag.LogError($"{context.name} has participant {this.ParticipantKind} with actor data {i} element that has {data.ChanceWeight} chance.", context);
				}
			}
		}
	}
	[Serializable, SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
	public class TacMissionData
	{
		public MissionId MissionId;		
		public TacMissionTypeDef MissionType;
		[Header("PX Base generation settings")]
		[Tooltip("Set to true to use the layout from phoenix base layout data")]
		public bool UsePhoenixBaseLayout;
		[Tooltip("DELETE IN DEF IF YOU WANT LAYOUT TO REGENERATE")]
		public PhoenixBaseLayoutData PhoenixBaseLayout;
		public List<TacMissionFactionData> MissionParticipants;

		[Range(0f, 1f)]
		public float StructuralTargetsIntegrity = 1f;

		public bool CrateStructuralTargets = true;

		/// <summary>
		/// The player entry copies the actors into a new list and keeps the default deployment
		/// figures. Nothing stops a faction from being added twice; duplicates only surface in
		/// ValidateObject.
		/// </summary>
		public TacMissionFactionData AddPlayer(PPFactionDef faction, IEnumerable<ActorDeployData> actors)
		{	
			TacMissionFactionData participant = new TacMissionFactionData
			{
				ParticipantKind = TacMissionParticipant.Player,
				FactionDef = faction,
				ActorDeployData = actors.ToList()
			};
			MissionParticipants.Add(participant);
			return participant;
		}
		public TacMissionFactionData AddIntruders(PPFactionDef faction, IEnumerable<ActorDeployData> actors, int totalDeployment, int reinforcements, int reinforcementsTurns)
		{
			return AddFaction(faction, actors, TacMissionParticipant.Intruder, totalDeployment, reinforcements, reinforcementsTurns, false);
		}
		public TacMissionFactionData AddResidents(PPFactionDef faction, IEnumerable<ActorDeployData> actors, int totalDeployment, int reinforcements = 0, int reinforcementsTurns = 0, bool infReinf = false)
		{
			return AddFaction(faction, actors, TacMissionParticipant.Residents, totalDeployment, reinforcements, reinforcementsTurns, infReinf);
		}
		/// <summary>
		/// Example: totalDeployment 3000, reinforcements 1000 and reinforcementsTurns 5 give a
		/// per-turn delta of 200 and 2000 initial points. With 0 turns, the delta is the whole
		/// 1000.
		/// </summary>
		private TacMissionFactionData AddFaction(PPFactionDef faction, IEnumerable<ActorDeployData> actors, TacMissionParticipant kind, int totalDeployment, int reinforcements, int reinforcementsTurns, bool infReinf = false)
		{
			float delta = reinforcements;
			if (reinforcementsTurns > 0)
			{
				delta = (float)reinforcements / reinforcementsTurns;
			}

			float initial = totalDeployment - reinforcements;
			// Runs after the initial points and delta are computed, so only the reinforcement pool
			// is inflated while the initial budget and per-turn delta keep the original figure.
			if (infReinf)
            {
				reinforcements = 10000000;
            }

			TacMissionFactionData participant = new TacMissionFactionData
			{
				ParticipantKind = kind,
				FactionDef = faction,
				InitialDeploymentPoints = initial,
				ReinforcementDeploymentPoints = reinforcements,
				ReinforcementDeltaPerTurn = delta,
				ActorDeployData = actors.ToList(),
				ExperienceMultiplier = 1.0f
			};
			MissionParticipants.Add(participant);
			return participant;
		}
		/// <summary>
		/// Appends to the faction's existing environment entry and replaces its
		/// InitialDeploymentPoints, so the last call's deployment value wins.
		/// </summary>
		public TacMissionFactionData AddEquipmentCrates(PPFactionDef faction, IEnumerable<ActorDeployData> actors, int deployment)
		{
			TacMissionFactionData participant = this.AddEnvironment(faction);
			participant.ActorDeployData.AddRange(actors);
			participant.InitialDeploymentPoints = deployment;
			return participant;
		}
		/// <summary>
		/// Nothing is added when the plot allows at most zero crates or lists no crate types.
		/// Otherwise a count is drawn from the range, and each crate picks a type weighted by
		/// SpawnWeight. Each crate is added as a zero-cost unique actor that may fail to spawn.
		/// </summary>
		public void AddResourceCrates([NotNull]PPFactionDef faction, MapPlotDef plotDef)
		{
			if (plotDef.ResourceCratesCount.Max == 0 || plotDef.ResourceCratesDeployInfos.Length == 0)
			{
				return;
			}
			int crates = plotDef.ResourceCratesCount.RandomValue();
			for (int i = 0; i < crates; i++)
			{	
				MapPlotDef.ResourceCrateDeployInfo crateInfo = UnityUtil.WeightedRandomElement(plotDef.ResourceCratesDeployInfos, sw => sw.SpawnWeight);
				AddEnvironment(faction).ActorDeployData.Add(new ActorDeployData
				{
					InstanceDef = crateInfo.CrateDef.CrateActorDef,
					DeployCost = 0f,
					Unique = true,
					CanFailToSpawn = true
				});
			}
		}
		/// <summary>
		/// Only an Environment entry for the same faction is reused. If that faction already
		/// appears under another role, a second entry is created, which the duplicate check will
		/// report.
		/// </summary>
		public TacMissionFactionData AddEnvironment(PPFactionDef facton)
		{
			TacMissionFactionData participant = MissionParticipants.FirstOrDefault(p => p.FactionDef == facton && p.ParticipantKind == TacMissionParticipant.Environment);
			if (participant == null)
			{
				participant = new TacMissionFactionData
				{
					ParticipantKind = TacMissionParticipant.Environment,
					FactionDef = facton,
					ActorDeployData = new List<ActorDeployData>()
				};
				MissionParticipants.Add(participant);
			}
			return participant;
		}
		public void ValidateObject(UnityEngine.Object context)
		{
			// The Unity object check treats a missing or destroyed mission type as false, which
			// skips the participant cross-checks.
			if (this.MissionType)
			{
				HashSet<TacMissionParticipant> allParticipants = this.MissionType.GetAllParticipants();
				// Only the first participant absent from the mission type is reported, not all of
				// them.
				TacMissionFactionData missionFactionData = MissionParticipants.FirstOrDefault(mp => !allParticipants.Contains(mp.ParticipantKind));
				if (missionFactionData != null)
				{
					Base.Utils.Dbg.Diag.LogError($"Mission participant {missionFactionData.ParticipantKind} in {context.name} mission does not exist in the mission type: {this.MissionType.name}", context);
				}
				TacMissionParticipant notDefinedParticipant = allParticipants.FirstOrDefault(p => MissionParticipants.All(mp => mp.ParticipantKind != p));
				// FirstOrDefault gives the enum's zero value when every participant of the type is
				// defined, so zero is read as nothing missing.
				if (notDefinedParticipant != 0)
				{
					Base.Utils.Dbg.Diag.LogError($"Participant {notDefinedParticipant} of mission type {this.MissionType.name} is not defined in the mission {context.name}: ", context);
				}
			}
			// Duplicates are grouped by faction def alone, whatever their participant roles.
			IEnumerable<PPFactionDef> duplicates = MissionParticipants.GroupBy(p => p.FactionDef)
				.Where(g => g.Count() > 1)
				.Select(g => g.Key);
			foreach (var duplicate in duplicates)
            {
				Base.Utils.Dbg.Diag.LogError(context.name + " has participants with duplicating \"" + duplicate.name + "\"", context);
            }
			foreach (var participant in MissionParticipants)
			{
				participant.ValidateObject(context);
			}
		}
	}
	[DefTarget(null, TargetNamespace = "PhoenixPoint.Tactical.Levels.Missions")]
	[CreateAssetMenu(fileName = "TacMissionDef", menuName = "Defs/Levels/Missions/TacMissionDef")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef), SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
	public class TacMissionDef : BaseDef
	{
		public TacMissionData MissionData;

		/// <summary>
		/// Base validation runs first. The def is then passed as context, so logged errors name
		/// this asset and link back to it.
		/// </summary>
		public override void ValidateObject()
		{
			base.ValidateObject();
			this.MissionData.ValidateObject(this);
		}
    }
}
