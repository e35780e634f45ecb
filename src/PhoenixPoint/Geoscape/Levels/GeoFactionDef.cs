/*
 * Holds one faction's geoscape configuration as an editor asset: flat inspector fields for world
 * setup, starting resources, income, diplomacy bounds, havens, trading, vehicles and tactical
 * units. Getters group those fields into ResourcePack and DiplomacyRelation objects on first read
 * and then cache them in non-serialized fields. Visual properties forward to the assigned
 * GeoFactionViewDef. A static lookup maps each FactionTagDef to its faction def, scanning every
 * GeoFactionDef in the DefRepository once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
	/// <summary>
	/// Defs are created through the Unity asset menu, and serialization reuses BaseDef's custom
	/// creation.
	/// </summary>
	[CreateAssetMenu(fileName = "GeoFactionDef", menuName = "Defs/Levels/GeoFactions/GeoFaction")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class GeoFactionDef : BaseDef
	{
		/// <summary>
		/// Takes the name from the linked PPFactionDef, not from the localized Name field, so
		/// PPFactionDef must be assigned.
		/// </summary>
		public string GetPPName()
		{
			return this.PPFactionDef.GetName();
		}

		public ResourcePack StartingResources
		{
			get
			{
				ResourcePack result;
				// Built on first access and cached, so later edits to the Starting* fields are not
				// seen by this pack until the def is reloaded.
				if ((result = this._startingResources) == null)
				{
					result = (this._startingResources = new ResourcePack(new ResourceUnit[]
					{
						new ResourceUnit(ResourceType.Supplies, this.StartingSupplies),
						new ResourceUnit(ResourceType.Materials, this.StartingMaterials),
						new ResourceUnit(ResourceType.Tech, this.StartingTech),
						new ResourceUnit(ResourceType.AICore1, this.StartingAICore1),
						new ResourceUnit(ResourceType.AICore2, this.StartingAICore2),
						new ResourceUnit(ResourceType.AICore3, this.StartingAICore3)
					}));
				}
				return result;
			}
		}

		public ResourcePack BaseGeneratingResource
		{
			get
			{
				ResourcePack result;
				// Built once from the eight Income* fields, in the same cached way as
				// StartingResources; Research and Production appear only in this pack.
				if ((result = this._baseGeneratingResource) == null)
				{
					result = (this._baseGeneratingResource = new ResourcePack(new ResourceUnit[]
					{
						new ResourceUnit(ResourceType.Supplies, this.IncomeSupplies),
						new ResourceUnit(ResourceType.Materials, this.IncomeMaterials),
						new ResourceUnit(ResourceType.Tech, this.IncomeTech),
						new ResourceUnit(ResourceType.AICore1, this.IncomeAICore1),
						new ResourceUnit(ResourceType.AICore2, this.IncomeAICore2),
						new ResourceUnit(ResourceType.AICore3, this.IncomeAICore3),
						new ResourceUnit(ResourceType.Research, this.IncomeResearch),
						new ResourceUnit(ResourceType.Production, this.IncomeProduction)
					}));
				}
				return result;
			}
		}

		public List<DiplomacyRelation> DiplomacyTable
		{
			get
			{
				List<DiplomacyRelation> result;
				// Built lazily because it needs the DefRepository and SharedData game components,
				// which must exist at the first read.
				if ((result = this._diplomacyTable) == null)
				{
					result = (this._diplomacyTable = this.CreateDiplomacyTable());
				}
				return result;
			}
		}

		/// <summary>
		/// Builds one relation for each of the four factions in a fixed order (Phoenix, New
		/// Jericho, Anu, Synedrion), each with faction and leader reputation bounds taken from this
		/// def's fields.
		/// </summary>
		private List<DiplomacyRelation> CreateDiplomacyTable()
		{
			// Each First call below walks this sequence again and throws InvalidOperationException
			// if no loaded def links to the matching PPFactionDef.
			IEnumerable<GeoFactionDef> allDefs = GameUtl.GameComponent<DefRepository>().GetAllDefs<GeoFactionDef>();
			SharedData sharedData = GameUtl.GameComponent<SharedData>();
			List<DiplomacyRelation> relations = new List<DiplomacyRelation>
			{
				new DiplomacyRelation
				{
					FactionDiplomacy = new RangeDataInt(this.PhoenixMinFactionReputation, this.PhoenixMaxFactionReputation),
					LeaderDiplomacy = new RangeDataInt(this.PhoenixMinLeaderReputation, this.PhoenixMaxLeaderReputation),
					WithFaction = allDefs.First((GeoFactionDef f) => f.PPFactionDef == sharedData.PhoenixFactionDef)
				},
				new DiplomacyRelation
				{
					FactionDiplomacy = new RangeDataInt(this.NewJerichoMinFactionReputation, this.NewJerichoMaxFactionReputation),
					LeaderDiplomacy = new RangeDataInt(this.NewJerichoMinLeaderReputation, this.NewJerichoMaxLeaderReputation),
					WithFaction = allDefs.First((GeoFactionDef f) => f.PPFactionDef == sharedData.NewJerichoFactionDef)
				},
				new DiplomacyRelation
				{
					FactionDiplomacy = new RangeDataInt(this.AnuMinFactionReputation, this.AnuMaxFactionReputation),
					LeaderDiplomacy = new RangeDataInt(this.AnuMinLeaderReputation, this.AnuMaxLeaderReputation),
					WithFaction = allDefs.First((GeoFactionDef f) => f.PPFactionDef == sharedData.AnuFactionDef)
				},
				new DiplomacyRelation
				{
					FactionDiplomacy = new RangeDataInt(this.SynedrionMinFactionReputation, this.SynedrionMaxFactionReputation),
					LeaderDiplomacy = new RangeDataInt(this.SynedrionMinLeaderReputation, this.SynedrionMaxLeaderReputation),
					WithFaction = allDefs.First((GeoFactionDef f) => f.PPFactionDef == sharedData.SynedrionFactionDef)
				}
			};
			// Drops the relation with this faction itself, so a def matching one of the four ends
			// up with three relations; any other def keeps all four.
			relations.RemoveAll((DiplomacyRelation p) => p.WithFaction == this);
			return relations;
		}

		public ResourcePack TradeQuantities
		{
			get
			{
				ResourcePack result;
				// The integer trade fields are cast to float and cached on the first read, like
				// the other packs.
				if ((result = this._tradeQuantities) == null)
				{
					result = (this._tradeQuantities = new ResourcePack(new ResourceUnit[]
					{
						new ResourceUnit(ResourceType.Supplies, (float)this.TradeSuppliesQuantity),
						new ResourceUnit(ResourceType.Materials, (float)this.TradeMaterialsQuantity),
						new ResourceUnit(ResourceType.Tech, (float)this.TradeTechQuantity)
					}));
				}
				return result;
			}
		}

		public Material HavenMaterial
		{
			get
			{
				// Like HavenDestroyedMaterial and DefaultBaseIcon, this dereferences
				// GeoFactionViewDef directly, so a view def must be assigned before it is read.
				return this.GeoFactionViewDef.HavenMaterial;
			}
		}

		public Material HavenDestroyedMaterial
		{
			get
			{
				return this.GeoFactionViewDef.HavenDestroyedMaterial;
			}
		}

		public Color FactionColor
		{
			get
			{
				// Unlike the other view properties, this one falls back to black when no view def
				// is assigned.
				if (this.GeoFactionViewDef != null)
				{
					return this.GeoFactionViewDef.FactionColor;
				}
				return Color.black;
			}
		}

		public Sprite DefaultBaseIcon
		{
			get
			{
				return this.GeoFactionViewDef.DefaultBaseIcon;
			}
		}

		/// <summary>
		/// Returns the faction def whose Tag is the given tag, or null if no def has it. The tag
		/// must not be null, because Dictionary.ContainsKey throws on a null key.
		/// </summary>
		public static GeoFactionDef GetFactionByTag(FactionTagDef tag)
		{
			// The static map is filled on the first call only, so defs added to the repository
			// after that are never found.
			if (GeoFactionDef._tagToFaction == null)
			{
				GeoFactionDef._tagToFaction = new Dictionary<FactionTagDef, GeoFactionDef>();
				foreach (GeoFactionDef geoFactionDef in GameUtl.GameComponent<DefRepository>().GetAllDefs<GeoFactionDef>())
				{
					if (geoFactionDef.Tag != null)
					{
						// Defs without a tag are skipped; if two defs share a tag, the one
						// enumerated last wins.
						GeoFactionDef._tagToFaction[geoFactionDef.Tag] = geoFactionDef;
					}
				}
			}
			if (!GeoFactionDef._tagToFaction.ContainsKey(tag))
			{
				return null;
			}
			return GeoFactionDef._tagToFaction[tag];
		}

		/// <summary>
		/// Identifies this faction to the rest of the game; GetPPName and the diplomacy lookups
		/// compare against it.
		/// </summary>
		public PPFactionDef PPFactionDef;

		public LocalizedTextBind Name;

		public FactionTagDef Tag;

		public List<GameTagDef> StartingTags;

		[Header("World Setup:")]
		public uint ExpansionRate = 5U;

		public EarthUnits SearchRange = new EarthUnits(300f);

		public EarthUnits IncrementSearchRange = new EarthUnits(100f);

		public EarthUnits MaxSearchRange = new EarthUnits(6000f);

		[Space]
		public int CombatRating = 5;

		public int CombatRatingPerSite = 2;

		public int TakeoverCost = 20;

		/// <summary>
		/// The Range attribute only limits the inspector slider; values set from code are not
		/// clamped.
		/// </summary>
		[Range(15f, 100f)]
		public int Aggression = 30;

		[Tooltip("Range in km to search for an exploration site")]
		public float KmToSearch = 2000f;

		public EarthUnits ExpansionRangeLimit = new EarthUnits(2000f);

		[Header("Exploration params:")]
		[Tooltip("{Population / PopulationFactorExpand} is the amount of nearby sites the haven knows about, 0 means DO NOT SEARCH")]
		public int PopulationFactorExpand;

		[Tooltip("{Population / SameFactionPopFactor} is the amount of nearby sites of the same faction the haven knows about, 0 means DO NOT SEARCH")]
		public int SameFactionPopFactor;

		[Tooltip("Number of random sites to reveal")]
		public int RandomSitesToReveal;

		[Header("Stats:")]
		public EarthUnits PlayerDiscoverRadius = new EarthUnits(1700f);

		[Header("Starting Resources:")]
		public float StartingSupplies;

		public float StartingMaterials;

		public float StartingTech;

		public float StartingAICore1;

		public float StartingAICore2;

		public float StartingAICore3;

		/// <summary>
		/// Cache for StartingResources; it is NonSerialized so it is rebuilt after each load
		/// instead of being saved with the asset.
		/// </summary>
		[NonSerialized]
		private ResourcePack _startingResources;

		[Header("Resource Base Income:")]
		public float IncomeSupplies;

		public float IncomeMaterials;

		public float IncomeTech;

		public float IncomeAICore1;

		public float IncomeAICore2;

		public float IncomeAICore3;

		public float IncomeResearch;

		public float IncomeProduction;

		[NonSerialized]
		private ResourcePack _baseGeneratingResource;

		[Header("Diplomacy with Phoenix:")]
		public int PhoenixMinFactionReputation;

		public int PhoenixMaxFactionReputation;

		public int PhoenixMinLeaderReputation;

		public int PhoenixMaxLeaderReputation;

		[Header("Diplomacy with Anu:")]
		public int AnuMinFactionReputation;

		public int AnuMaxFactionReputation;

		public int AnuMinLeaderReputation;

		public int AnuMaxLeaderReputation;

		[Header("Diplomacy with New Jericho:")]
		public int NewJerichoMinFactionReputation;

		public int NewJerichoMaxFactionReputation;

		public int NewJerichoMinLeaderReputation;

		public int NewJerichoMaxLeaderReputation;

		[Header("Diplomacy with Synedrion:")]
		public int SynedrionMinFactionReputation;

		public int SynedrionMaxFactionReputation;

		public int SynedrionMinLeaderReputation;

		public int SynedrionMaxLeaderReputation;

		[Header("Diplomacy requests:")]
		public RangeDataInt DiplomaticRequestIntervalDays = new RangeDataInt(5, 8);

		[Space]
		public bool UpdateDiplomacyWithFactions;

		[Tooltip("Call update on faction once per day to do faction-specific logic")]
		public bool UpdateFaction;

		public bool HasResearch;

		public bool HasManufacturing;

		public bool UseHavenManufacturing;

		public bool ManufacturesVehicles;

		public bool ProducteDaily;

		public bool CanShareResearch;

		public bool VehiclesAttackOtherFactions;

		public GeoMissionRewardData DiplomaticRequestWinReward;

		public LocalizedTextBind AttackFactionRequestZoneDescription;

		public float HealRosterAfterHours = 1f;

		public float RecruitIntervalCheckDays = 7f;

		public float HavenPopulationToRange = 0.25f;

		public float HavenAdditionalRange = 50f;

		/// <summary>
		/// Starts as an empty pack, so recruiting adds no extra cost unless one is configured.
		/// </summary>
		public ResourcePack SoldierRecruitAdditionalCost = new ResourcePack();

		public float RecruitEquipmentCostModifier = 0.8f;

		[Header("Storage:")]
		public bool UseGlobalStorage = true;

		[Header("Site Editor:")]
		public bool VisibleInSiteEditor = true;

		/// <summary>
		/// Cache for DiplomacyTable, filled by CreateDiplomacyTable on first access.
		/// </summary>
		[NonSerialized]
		private List<DiplomacyRelation> _diplomacyTable;

		[Header("Havens:")]
		public float InitialPopulationMin;

		public float InitialPopulationMax;

		public bool HavensGenerateRecruits;

		public LocalizedTextBind[] HavenNames;

		public LocalizedTextBind[] HavenMotoes;

		[Tooltip("What zones every haven in faction will start with")]
		public List<GeoHavenZoneDef> AllHavensStartingZones;

		[Tooltip("What zones faction will start with")]
		public List<GeoFactionDef.ZoneDistributionData> StartingZones;

		[Tooltip("What zone faction try to have through the game and how much of them")]
		public List<GeoFactionDef.ZoneDistributionData> BuildZones;

		public bool HavensBoostFirendlyHavens;

		[Header("Haven Trading:")]
		public int TradeSuppliesQuantity;

		public int TradeMaterialsQuantity;

		public int TradeTechQuantity;

		[Tooltip("Ratios are from the POV of the party that is trading with this faction (haven owner)")]
		public List<TradingRatio> ResourceTradingRatios;

		[NonSerialized]
		private ResourcePack _tradeQuantities;

		[Header("Haven Defense:")]
		public GeoMissionRewardData HavenDefenseWonReward;

		public GeoMissionRewardData HavenDefenseLostReward;

		[Tooltip("Additional tag to filter haven defense plots")]
		public MissionTagDef PlotMissionTagDef;

		[Header("Haven Assault:")]
		public HavenOffenseDataDef HavenOffsenseData;

		[Header("Phoenix Base Assault:")]
		public bool CanAttackPhoenixBases;

		[Header("Aircrafts")]
		public ComponentSetDef StartingVehicle;

		public int StartingVehiclesCount;

		public VehicleFactionControllerDef VehicleControllerDef;

		public ItemDef[] StartingManufacturableItems;

		public GeoFactionViewDef GeoFactionViewDef;

		public CountryDef[] Countries;

		[Header("Tactical Units Available")]
		public GeoFactionDef.CharacterSpawnData[] Units;

		public List<SpecializationDef> InitialSpecializationDefs;

		public List<GameTagDef> UnitsAdditionalTags;

		public List<HairTagDef> AcceptableHairs;

		public List<FacialHairTagDef> AcceptableFacialHairs;

		/// <summary>
		/// Shared by all instances and filled lazily by GetFactionByTag; it stays null until the
		/// first lookup.
		/// </summary>
		private static Dictionary<FactionTagDef, GeoFactionDef> _tagToFaction;

		[Serializable]
		public class ZoneDistributionData
		{
			public GeoHavenZoneDef Zone;

			public int Amount;
		}

		[Serializable]
		public class CharacterSpawnData
		{
			public ClassTagDef ClassTag;

			public float RandomWeight;

			public bool IsEliteUnit;
		}
	}
}
