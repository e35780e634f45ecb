/*
 * A mission type whose objectives are authored as FactionObjectiveDef assets instead of being
 * built in code. SetupFactionObjectives passes the tactical level to each objective's Process.
 * GetMissionObjectiveData filters the objectives by participant, and GetAllCustomObjectives
 * flattens each objective's chain of next objectives. ValidateObject logs an error for a missing
 * map plot, for an empty objective list, or for any non-environment participant that has no
 * objective.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Defs;
using Base.Serialization.General;
using Newtonsoft.Json;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Missions
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(fileName = "CustomMissionTypeDef", menuName = "Defs/Levels/Missions/CustomMissionTypeDef")]
	public class CustomMissionTypeDef : TacMissionTypeDef
	{
		public IEnumerable<FactionObjectiveDef> GetAllCustomObjectives()
		{
			// Each top-level objective is expanded through GetAllNextObjectives, in array order.
			foreach (FactionObjectiveDef customObjective in this.CustomObjectives.SelectMany((FactionObjectiveDef obj) => obj.GetAllNextObjectives()))
			{
				yield return customObjective;
			}
			yield break;
		}

		public override void SetupFactionObjectives(TacticalLevelController tacticalLevel)
		{
			foreach (FactionObjectiveDef objDef in this.CustomObjectives)
			{
				// Objectives are processed in array order.
				objDef.Process(tacticalLevel);
			}
		}

		public override void ValidateObject()
		{
			base.ValidateObject();
			if (this.MapPlotDef == null)
			{
				Debug.LogError(base.name + " custom mission does not have MapPlotDef set!");
			}
			if (this.CustomObjectives.Length == 0)
			{
				Debug.LogError(base.name + " custom mission does not have any objectives!", this);
			}
			using (HashSet<TacMissionParticipant>.Enumerator enumerator = this.GetAllParticipants().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					TacMissionParticipant participant = enumerator.Current;
					// Environment is exempt. Example: with participants Player, Intruder and
					// Environment, and objectives only for Player, one error is logged, for
					// Intruder.
					if (participant != TacMissionParticipant.Environment && this.CustomObjectives.All((FactionObjectiveDef o) => o.Participant != participant))
					{
						Debug.LogError(string.Format("{0} custom mission does not have any objectives for participant {1}!", base.name, participant), this);
					}
				}
			}
		}

		public override IEnumerable<MissionObjectiveData> GetMissionObjectiveData(TacMissionParticipant participant)
		{
			// A lazy query over top-level objectives only; chained next objectives are not
			// included.
			return from obj in this.CustomObjectives
			where obj.Participant == participant
			select obj into s
			select s.MissionObjectiveData;
		}

		public MapPlotDef MapPlotDef;

		[Header("Preset Participant Data")]
		public List<CustomMissionParticipantData> PresetParticipants;

		[Header("Objectives")]
		public FactionObjectiveDef[] CustomObjectives;
	}
}
