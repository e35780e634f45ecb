/*
 * Groups the state of a Geoscape level into one object: timing, faction data, tactical units, the
 * pending mission, mist, events, difficulty, tutorial, log, Phoenixpedia and scanner history. It
 * implements IInstanceData.
 */
using System;
using System.Collections.Generic;
using Base.Core;
using Base.Serialization.General;
using static PhoenixPoint.Geoscape.MistRendererSystem;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.DifficultySystem;
using PhoenixPoint.Geoscape.Events;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape
{
	[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
	public class GeoLevelInstanceData : IInstanceData
	{
		/// <summary>
		/// Returns InstanceDataComponent as the holder component type for this data.
		/// </summary>
		public Type GetHolderComponentType()
		{
			return typeof(InstanceDataComponent);
		}

		public TimingInstanceData TimingData;

		public int NextTacUnitId;

		public List<GeoFactionInstanceData> FactionsInstanceData;

		public List<GeoTacUnit> TacUnits;

		public GeoMission MissionToComplete;

		/// <summary>
		/// Built when the object is created, so it is not null until replaced. Most other reference
		/// fields here start as null.
		/// </summary>
		public MistRendererInstanceData MistData = new MistRendererInstanceData();

		public GeoscapeEventSystem.EventSystemInstanceData EventSystemInstanceData;

		public DynamicDifficultySystem.DifficultyInstanceData DynamicDifficultySystemInstanceData;

		public GameDifficultyLevelDef CurrentDifficultyLevel;

		public GeoscapeTutorial.InstanceData TutorialInstanceData;

		public GeoscapeLog GeoscapeLog;

		public GeoPhoenixpedia.InstanceData PhoenixpediaData;

		/// <summary>
		/// Starts as an empty list, so it can be read or added to before any scanner history
		/// exists.
		/// </summary>
		public List<GeoScanner.ScannerHistoryData> ScannerHistoryData = new List<GeoScanner.ScannerHistoryData>();
	}
}
