using System;
using Base.Levels;
using Base.Lighting;
using Base.Serialization.General;
using Base.UI.VideoPlayback;
using Base.Utils;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;

namespace PhoenixPoint.Common.Levels.Params
{
	/// <summary>
	/// Level params of a tactical battle: the mission, how its plot is generated (or the plot
	/// already generated), the time and place, and the cutscenes around it.
	/// </summary>
	[Serializable]
	[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
	public class TacticalGameParams : ILevelParams
	{
		public TacMissionDef MissionDef;
		public MapPlotGenerationData MapPlotGenerationData;
		public MapPlotInstanceData MapPlotInstanceData;
		public UnityDateTime GlobalTime;
		public string LocationName;
		public LightingSettingsDef LightingSettingsDef;
		public VideoPlaybackSourceDef EnterMissionCutscene;
		public VideoPlaybackSourceDef ExitMissionWinCutscene;
		public VideoPlaybackSourceDef ExitMissionLoseCutscene;
		public bool EnumPlotsMode;
		public GeoPhoenixBaseTemplate BaseTemplate;
		public GeoPhoenixBaseLayoutDef BaseLayoutDef;
		public bool GenerateFakes;
	}
}
