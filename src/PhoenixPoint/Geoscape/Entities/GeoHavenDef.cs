using Base.Defs;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
	/// <summary>
	/// Per-population rates in this asset are plain fractions. For example, PopulationAsDeployment
	/// 0.4 turns a population of 1000 into 400 deployment points.
	/// </summary>
	[CreateAssetMenu(fileName = "GeoHavenDef", menuName = "Defs/Levels/Sites/GeoHavenDef")]
	public class GeoHavenDef : ObjectDef
	{
		/// <summary>
		/// How much of population should be used as food.
		/// </summary>
		[Tooltip("How much of population should be used as food.")]
		public float PopulationAsFood;

		/// <summary>
		/// How much of population should be used as research.
		/// </summary>
		[Tooltip("How much of population should be used as research.")]
		public float PopulationAsResearch;

		/// <summary>
		/// Range defs for Mist Repeller sites.
		/// </summary>
		public GeoRangeComponentDef MistRepellerRangeDef;

		/// <summary>
		/// Scan def for Haven scan ability.
		/// </summary>
		public GeoScanComponentDef SitesScanDef;

		/// <summary>
		/// Header only adds an inspector label above the next field. The XML summary between them
		/// still belongs to DefensePopulationBaseline.
		/// </summary>
		[Header("Haven Defense")]
		/// <summary>
		/// Max population at which haven defense reward will be increased by 100%.
		/// </summary>
		[Tooltip("Max population at which haven defense reward will be increased by 100%.")]
		public int DefensePopulationBaseline = 10000;

		/// <summary>
		/// RecruitmentBaseChance is a whole percent limited to 0 to 100, not a 0 to 1 fraction like
		/// the float rates below.
		/// </summary>
		[Header("Recruitment")]
		/// <summary>
		/// Base chance to spawn new soldier for recruitment.
		/// </summary>
		[Range(0, 100)]
		[Tooltip("Base chance in % to spawn new soldier for recruitment.")]
		public int RecruitmentBaseChance = 20;
		
		/// <summary>
		/// Maximum soldiers in Phoenix before stopping new recruitment generation.
		/// As soldiers gets closer to this value, spawn chance will drop.
		/// </summary>
		[Tooltip("Maximum soldiers in Phoenix before stopping new recruitment generation. As soldiers gets closer to this value, spawn chance will drop.")]
		public int PhoenixSoldiersCap = 50;

		/// <summary>
		/// Max population at which 0% cost penalty will be applied for recruitment.
		/// </summary>
		[Tooltip("Max population at which 0% cost penalty will be applied for recruitment.")]
		public int RecruitmentPopulationBaseline = 15000;

		/// <summary>
		/// Defaults start a haven with 2 of the 6 zones allowed by MaxZones.
		/// </summary>
		public int StartingSpecialZones = 2;

		/// <summary>
		/// How much other havens in range will provide benefits to this haven
		/// </summary>
		[Tooltip("How much other havens in range will provide benefits to this haven")]
		public float BonusHavenStatsMultiplier = 0.5f;

		/// <summary>
		/// MaxZones is the zone ceiling, so at the defaults four zones remain to be built after the
		/// starting ones.
		/// </summary>
		public int MaxZones = 6;

		/// <summary>
		/// How much % of starving population will die each day.
		/// </summary>
		[Tooltip("How much % of starving population will die each day.")]
		public float StarvationDeathsPart = 0.01f;

		/// <summary>
		/// How much % of starving population will die each day if in mist.
		/// </summary>
		[Tooltip("How much % of starving population will die each day if in mist.")]
		public float StarvationMistDeathsPart = 0.05f;
		
		/// <summary>
		/// Additional deaths of starving population each day.
		/// </summary>
		[Tooltip("Additional deaths of starving population each day.")]
		public int StarvationDeathsFlat = 5;

		/// <summary>
		/// Additional deaths of starving population each day if in mist.
		/// </summary>
		[Tooltip("Additional deaths of starving population each day if in mist.")]
		public int StarvationMistDeathsFlat = 20;

		/// <summary>
		/// How much of population should be used as deployment points.
		/// </summary>
		[Tooltip("How much of population should be used as deployment points.")]
		public float PopulationAsDeployment = 0.4f;
		
		/// <summary>
		/// How much of population should be used as production point.
		/// </summary>
		[Tooltip("How much of population should be used as production point.")]
		public float PopulationAsProduction = 0.01f;

		/// <summary>
		/// Max range of mist repeller in km
		/// </summary>
		[Tooltip("Max range of mist repeller in km")]
		public EarthUnits MaxMistRepellerRange = new EarthUnits(1000);

		/// <summary>
		/// How much to reduce mist repeller range in km per day, when no mist repellers work
		/// </summary>
		[Tooltip("How much to reduce mist repeller range in km per day, when no mist repellers work")]
		public EarthUnits MistRepellerDecay = new EarthUnits(300);

		/// <summary>
		/// Used in formula when zone must be build nearby enemy havens
		/// </summary>
		[Tooltip("Used in formula when zone must be build nearby enemy havens")]
		public int NearbyEnemiesZoneBuildPriority = 2000;
		/// <summary>
		/// Sits alongside the other population baselines. Defaults are 5000 for trading, 10000 for
		/// defence and 15000 for recruitment.
		/// </summary>
		public int TradingPopulationBaseline = 5000;

		/// <summary>
		/// Lowers the alert status (normal, alert, high) after days of no attacks
		/// </summary>
		[Tooltip("Lowers the alert status (normal, alert, high) after days of no attacks")]
		public int AlertStateCooldownDays = 2;

		/// <summary>
		/// Havens get immunity for X hours after winning a haven defense mission
		/// </summary>
		[Tooltip("Havens get immunity for X hours after winning a haven defense mission")]
		public int AlienAttackImmunityCounter = 48;
	}
}
