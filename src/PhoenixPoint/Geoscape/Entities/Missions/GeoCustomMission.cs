/*
 * Runs a tactical mission whose participants, map plot and outcome events are preset in its def.
 * PrepareTacticalGame adds the squad plus any preset unique characters for the player. For every
 * other preset participant it then gathers generated and unique units and registers them as
 * intruders, residents or environment. After battle, GenerateTacticalReward stores the win or lose
 * event ID, and TriggerOutcomeEncounter has to be called afterwards to fire it; before any result
 * the ID is null and nothing fires. Cancel hands the site back to the KeepEncounterID event when
 * one is set.
 */
using PhoenixPoint.Common.Levels.Missions;

using PhoenixPoint.Geoscape.Core;
using Base.Serialization.General;
using Base.Utils;
using Base.Levels;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using Base.Core;
using UnityEngine;
using System.Collections.Generic;
using Base;
using Base.Entities.Abilities;
using Base.UI;
using System.Linq;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Geoscape.View;
using PhoenixPoint.Geoscape.View.ViewModules;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical;
using Base.Defs;
using PhoenixPoint.Geoscape.Events; //GeoscapeEventContext

namespace PhoenixPoint.Geoscape.Entities.Missions
{
	[SerializeType(Version = 2)]
	public class GeoCustomMission : GeoMission
	{
		/// <summary>
		/// Event fired after a win; LoseTriggerEventID covers every other faction state.
		/// </summary>
		[SerializeMember]
		public string WinTriggerEventID;

		[SerializeMember]
		public string LoseTriggerEventID;

		[SerializeMember]
		public string KeepEncounterID;

		/// <summary>
		/// Holds the event chosen by the last GenerateTacticalReward; unlike the three IDs above,
		/// it carries no SerializeMember attribute.
		/// </summary>
		private string _triggerOutcomeEventId;

		public CustomMissionTypeDef MissionTypeDef => (CustomMissionTypeDef)MissionDef;

		public GeoCustomMission(CustomMissionTypeDef missionType, GeoSite site)
			: base(missionType, site)
		{
		}

		public override GeoFaction GetEnemyFaction()
		{
			// Only the first Intruder participant counts; with none, the site owner is treated as
			// the enemy.
			CustomMissionParticipantData customMissionParticipantData = MissionTypeDef.PresetParticipants.FirstOrDefault((CustomMissionParticipantData pp) => pp.ParticipantKind == TacMissionParticipant.Intruder);
			if (customMissionParticipantData != null)
			{
				return base.Site.GeoLevel.GetFaction(customMissionParticipantData.FactionDef);
			}
			return base.Site.Owner;
		}

		protected override void GenerateTacticalReward(TacMissionResult result, GeoFactionReward reward)
		{
			GeoLevelController levelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
			FactionResult resultByFacionDef = result.GetResultByFacionDef(levelController.ViewerFaction.Def.PPFactionDef);
			_triggerOutcomeEventId = null;
			// Any state other than Won, such as a loss, selects LoseTriggerEventID.
			if (resultByFacionDef.State == TacFactionState.Won)
			{
				_triggerOutcomeEventId = WinTriggerEventID;
			}
			else
			{
				_triggerOutcomeEventId = LoseTriggerEventID;
			}
			// Frees the site's mission slot only if it still holds this mission; exploration sites
			// are then removed entirely, while other site types stay.
			if (base.Site.ActiveMission == this)
			{
				base.Site.ActiveMission = null;
			}
			if (Site.Type == GeoSiteType.Exploration)
			{
				Site.DestroySite();
			}
		}

		public void TriggerOutcomeEncounter()
		{
			GeoLevelController levelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
			// A null or empty ID means no event is fired; the selected actor is passed only if it
			// is a GeoVehicle, otherwise the context gets null.
			if (!string.IsNullOrEmpty(_triggerOutcomeEventId))
			{
				GeoscapeEventContext context = new GeoscapeEventContext(Site, levelController.ViewerFaction, levelController.View.SelectedActor as GeoVehicle);
				levelController.EventSystem.TriggerGeoscapeEvent(_triggerOutcomeEventId, context);
			}
		}

		public override void Cancel()
		{
			// Without KeepEncounterID, cancelling leaves the site and its active mission
			// untouched.
			if (!string.IsNullOrEmpty(KeepEncounterID))
			{
				base.Site.ActiveMission = null;
				base.Site.GeoLevel.EventSystem.SetEventForSite(base.Site, KeepEncounterID);
			}
		}

		protected override PlayTacticalGameLevelResult PrepareTacticalGame(GeoSite site, GeoSquad squad)
		{
			GeoLevelController geoLevel = site.GeoLevel;
			SharedData sharedData = SharedData.GetSharedDataFromGame();
			// Position of the current difficulty in the shared list, e.g. the third entry gives 2;
			// every unique-character generator receives it.
			int difficultyIndex = Global.IndexOf(sharedData.DifficultyLevels, geoLevel.CurrentDifficultyLevel);
			TacMissionData tacMissionData = new TacMissionData
			{
				MissionType = MissionDef,
				MissionParticipants = new List<TacMissionFactionData>()
			};
			DefRepository repo = GameUtl.GameComponent<DefRepository>();
			List<ActorDeployData> playerDeployData = squad.Units.Select((GeoTacUnit p) => p.CreateDeployData()).ToList();
			// Only the first Player participant supplies unique characters for the squad; the loop
			// below skips every Player entry.
			CustomMissionParticipantData playerParticipant = MissionTypeDef.PresetParticipants.FirstOrDefault((CustomMissionParticipantData p) => p.ParticipantKind == TacMissionParticipant.Player);
			if (playerParticipant != null)
			{
				GeoFaction viewerFaction = geoLevel.ViewerFaction;
				foreach (ActorDeployData uniqueCharacter in playerParticipant.GenerateUniqueCharactersDeployData(difficultyIndex, viewerFaction, repo, sharedData, site.GeoLevel.CharacterGenerator))
				{
					playerDeployData.Add(uniqueCharacter);
				}
			}
			tacMissionData.AddPlayer(geoLevel.ViewerFactionDef.PPFactionDef, playerDeployData);
			// One deployment budget is computed and shared by every non-player participant; the
			// reinforcement values stay zero, so no participant gets reinforcements.
			int deployment = CalculateDeployment();
			int reinforcementsDeployment = 0;
			int reinforcementsTurns = 0;
			List<CustomMissionParticipantData> presetParticipants = MissionTypeDef.PresetParticipants;
			foreach (CustomMissionParticipantData participant in presetParticipants)
			{
				if (participant.ParticipantKind == TacMissionParticipant.Player)
				{
					continue;
				}
				// The code allows a null faction here, in which case only unique characters are
				// deployed for this participant.
				GeoFaction faction = geoLevel.GetFaction(participant.FactionDef, true);
				List<ActorDeployData> participantDeployData = new List<ActorDeployData>();
				// Generated units are requested only for non-environment participants that have
				// GenerateGeoCharacters set.
				if (faction != null && participant.ParticipantKind != TacMissionParticipant.Environment && participant.GenerateGeoCharacters)
				{
					List<GeoTacUnit> deploymentForMission = faction.GetDeploymentForMission(this, deployment);
					IgnoreDeployment(deploymentForMission);
					// Alien units go through DistributeActorDeploymentWeight, while other factions
					// get one plain deploy entry per unit.
					if (faction == geoLevel.AlienFaction)
					{
						participantDeployData.AddRange(GeoAlienFaction.DistributeActorDeploymentWeight(deploymentForMission));
					}
					else
					{
						participantDeployData.AddRange(deploymentForMission.Select((GeoTacUnit u) => u.CreateDeployData()));
					}
				}
				// Unique characters are added even when generated units were skipped, e.g. for
				// environment participants.
				foreach (ActorDeployData uniqueCharacter in participant.GenerateUniqueCharactersDeployData(difficultyIndex, faction, repo, sharedData, site.GeoLevel.CharacterGenerator))
				{
					participantDeployData.Add(uniqueCharacter);
				}
				if (participant.ParticipantKind == TacMissionParticipant.Intruder)
				{
					tacMissionData.AddIntruders(participant.FactionDef, participantDeployData, deployment, reinforcementsDeployment, reinforcementsTurns);
				}
				else if (participant.ParticipantKind == TacMissionParticipant.Residents)
				{
					tacMissionData.AddResidents(participant.FactionDef, participantDeployData, deployment, reinforcementsDeployment, reinforcementsTurns);
				}
				else if (participant.ParticipantKind == TacMissionParticipant.Environment)
				{
					TacMissionFactionData tacMissionFactionData = tacMissionData.AddEnvironment(participant.FactionDef);
					// A null from AddEnvironment is only logged, and this participant's units are
					// then not deployed.
					if (tacMissionFactionData == null)
					{
						Debug.LogError("Environment faction missing from participants in mission def!");
					}
					else
					{
						tacMissionFactionData.ActorDeployData = participantDeployData;
					}
				}
			}
			// The plot comes straight from the def instead of GetPlotForMission, and no crates are
			// added.
			LevelSceneBinding levelSceneBinding = PrepareLevel(tacMissionData, MissionTypeDef.MapPlotDef, site.LocalTime.DateTime, site.RandomSeed);
			SetMissionLevelCinematic(levelSceneBinding, squad);
			return new PlayTacticalGameLevelResult
			{
				LevelSceneBinding = levelSceneBinding
			};
		}

		private GeoCustomMission()
			: base(null, null)
		{
		}
	}
}
