/*
 * Describes one kind of haven zone as a BaseDef asset that is edited in the Unity inspector. It
 * covers what the zone needs in order to be built, what it provides, which missions it offers,
 * what winning its defense pays and how it shifts faction attitudes. Two values are derived from
 * these fields on first read and kept in NonSerialized fields for the life of the def: the defense
 * reward pack and the attitude change table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Sites
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef), Embedded = true)]
	[CreateAssetMenu(fileName = "GeoHavenZoneDef", menuName = "Defs/Levels/Sites/GeoHavenZoneDef")]
	public class GeoHavenZoneDef : BaseDef
	{
		/// <summary>
		/// Built on first access and cached without being serialized, so later changes to the three
		/// reward fields are not reflected.
		/// </summary>
		public ResourcePack HavenDefenseWonResourceReward
		{
			get
			{
				ResourcePack resourcePack = this._havenDefenseWonResourceReward;
				if (resourcePack == null)
				{
					// The pack always holds all three units, even ones of zero. For example,
					// rewards of 50, 0 and 20 give Supplies 50, Materials 0 and Tech 20, each cast
					// from int to float.
					resourcePack = (this._havenDefenseWonResourceReward = new ResourcePack(new ResourceUnit[]
					{
						new ResourceUnit(ResourceType.Supplies, (float)this.HavenDefenseWonSuppliesReward),
						new ResourceUnit(ResourceType.Materials, (float)this.HavenDefenseWonMaterialsReward),
						new ResourceUnit(ResourceType.Tech, (float)this.HavenDefenseWonTechReward)
					}));
				}
				return resourcePack;
			}
		}

		/// <summary>
		/// Cached on first access. Building it needs SharedData and a current level with a
		/// GeoLevelController.
		/// </summary>
		public Dictionary<PPFactionDef, int> AttitudeChangeTable
		{
			get
			{
				Dictionary<PPFactionDef, int> attitudeChangeTable;
				// The assignment inside the condition fills the cache on the first read only.
				// Later reads return the same dictionary object, so any change a caller makes to
				// it persists.
				if ((attitudeChangeTable = this._attitudeChangeTable) == null)
				{
					attitudeChangeTable = (this._attitudeChangeTable = this.CreateAttiteChangeTable());
				}
				return attitudeChangeTable;
			}
		}

		/// <summary>
		/// Only nonzero changes get an entry, so an absent faction key means no attitude change.
		/// </summary>
		private Dictionary<PPFactionDef, int> CreateAttiteChangeTable()
		{
			IReadOnlyList<GeoFactionDef> allDefs = GameUtl.GameComponent<DefRepository>().GetAllDefs<GeoFactionDef>().ToList();
			SharedData sharedData = GameUtl.GameComponent<SharedData>();
			GeoLevelController levelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
			Dictionary<PPFactionDef, int> attitudeChanges = new Dictionary<PPFactionDef, int>();
			// For example, NJ 5, Anu 0 and Synedrion -3 give two entries, keyed by the faction
			// defs held in SharedData.
			if (this.AttitudeToNJChange != 0)
			{
				attitudeChanges.Add(sharedData.NewJerichoFactionDef, this.AttitudeToNJChange);
			}
			if (this.AttitudeToAnuChange != 0)
			{
				attitudeChanges.Add(sharedData.AnuFactionDef, this.AttitudeToAnuChange);
			}
			if (this.AttitudeToSynedrionChange != 0)
			{
				attitudeChanges.Add(sharedData.SynedrionFactionDef, this.AttitudeToSynedrionChange);
			}
			return attitudeChanges;
		}

		public GameObject AddonVisualModel;

		public bool IsSpecialZone;

		public bool IsUnique;

		public int BuildPriority;

		public GeoHavenZoneDef.SiteBuildPriorityType SiteBuildPriority;

		public int PopulationRequirements;

		public GeoHavenZoneDef UpgradeFromZone;

		/// <summary>
		/// The fields under this header are plain numbers and flags; nothing in this class reads or
		/// checks them.
		/// </summary>
		[Header("Output")]
		public int ProvidesResearch;

		public int ProvidesProduction;

		public int ProvidesFood;

		public bool ProvidesPower;

		public int ProvidesDeploymentPoints;

		public EarthUnits ProvidesMistRepellerRange;

		public bool ProvidesVision;

		public float HavenAdditionalRangeMultiplier;

		public float DrainPopulationPart;

		public bool ProvidesRecruitment;

		public bool ProvidesEliteRecruitment;

		[Header("Missions")]
		public List<TacMissionTypeDef> AvailableMissions;

		public List<MissionTagDef> PlotZoneTags;

		public HavenDefenseObjectiveType HavenDefenseObjective;

		public int HavenDefenseWonSuppliesReward;

		public int HavenDefenseWonMaterialsReward;

		public int HavenDefenseWonTechReward;

		[NonSerialized]
		private ResourcePack _havenDefenseWonResourceReward;

		/// <summary>
		/// These three feed AttitudeChangeTable. A zero leaves its faction out, and a value set
		/// after the table was first read has no effect.
		/// </summary>
		[Header("Secondary diplomacy effects parameters")]
		public int AttitudeToNJChange;

		public int AttitudeToAnuChange;

		public int AttitudeToSynedrionChange;

		public LocalizedTextBind NewJerichoZoneDescription;

		public LocalizedTextBind AnuZoneDescription;

		public LocalizedTextBind SynedrionZoneDescription;

		[NonSerialized]
		private Dictionary<PPFactionDef, int> _attitudeChangeTable;

		public int MaxZoneCount = 1;

		/// <summary>
		/// This is per zone unit. GeoHavenZone multiplies it by its zone count for max health.
		/// </summary>
		public int Health = 1000;

		[Tooltip("Used to group/identify zones from gesocape encounters")]
		public List<string> Keywords = new List<string>();

		/// <summary>
		/// RequiresPower defaults to true, so a def that is created without editing this field is
		/// flagged as requiring power.
		/// </summary>
		[Header("Operational Requirements")]
		public bool RequiresPower = true;

		public ViewElementDef ViewElementDef;

		/// <summary>
		/// The declared order gives HighestProduction 0 and NearbyEnemies 1, which is what Unity
		/// stores in serialized assets, so reordering these values changes the meaning of saved
		/// defs.
		/// </summary>
		public enum SiteBuildPriorityType
		{
			HighestProduction,
			NearbyEnemies
		}
	}
}
