/*
 * Represents one location on the geoscape globe and holds its owner, type, state, per-faction
 * visited, visible and inspected flags, addons, stored units and at most one active mission. Most
 * property changes go through SetProperty, which writes the field, raises PropertyChanged and then
 * a more specific event, and only does so when the value actually changes. Missions are attached
 * through SetActiveMission, which calls RegisterMission. RegisterMission connects mission events
 * to the level's tactical launch and to reward application, and clears ActiveMission when an
 * updateable mission ends. Saving goes through RecordInstanceData and loading through
 * ProcessInstanceData, which also restores alien base, haven and Phoenix base component data;
 * CreateSiteActor fills in a template for older records. Static console commands act on the site
 * under the cursor.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Localization;
using Base.Serialization;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Events;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Geoscape.Levels.Factions;
using Base.Assets;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PhoenixPoint.Common.UI;

namespace PhoenixPoint.Geoscape.Entities
{
    /// <summary>
    /// Custom creation on load is taken from GeoActor; CreateSiteActor below carries the
    /// SerializeCustomCreate attribute and ends by calling GeoActor.CreateActor.
    /// </summary>
    [SerializeType(InheritCustomCreateFrom = typeof(GeoActor))]
    public class GeoSite : GeoActor, IEquatable<GeoSite>, IActorLifecycleListener, IGeoCharacterContainer, ILocalizationParamHandler, IInterpolatableObject
    {
		public delegate void SiteChangedEventHandler(GeoSite site);
		public delegate void SiteChangedEventHandler<T>(GeoSite site, T value);
		/// <summary>
		/// The third parameter is the add/remove flag: AddonsChanged passes true from AddAddon and
		/// false from RemoveAddon.
		/// </summary>
		public delegate void SiteChangedEventHandler<T, Y>(GeoSite site, T value, Y isAdded);
		public delegate void SiteChangedFactionEventHandler(GeoSite site, GeoFaction faction);
		/// <summary>
		/// Carries both the previous and the new value; OwnerChanged and TypeChanged use it through
		/// the first SetProperty overload.
		/// </summary>
		public delegate void SiteChangedFullEventHandler<T>(GeoSite site, T prevValue, T value);

		/// <summary>
		/// For any change made through SetProperty, PropertyChanged is raised before the specific
		/// event below, so handlers of both run in that order.
		/// </summary>
		public event SiteChangedFullEventHandler<GeoFaction> OwnerChanged;
		public event SiteChangedFullEventHandler<GeoSiteType> TypeChanged;
		public event SiteChangedEventHandler<GeoSiteAddonDef, bool> AddonsChanged;
		public event SiteChangedEventHandler<GeoMission> SiteMissionStarted;
		public event SiteChangedEventHandler<GeoMission> SiteMissionEnded;
		public event SiteChangedFactionEventHandler VisibleChanged;
		public event SiteChangedFactionEventHandler InspectedChanged;
		public event SiteChangedFactionEventHandler SiteVisited;
		public event SiteChangedEventHandler PropertyChanged;
		public event SiteChangedEventHandler StateChanged;
		public event SiteChangedEventHandler<ResourcePack> ProductionChanged;
		public event CharacterContainerChangedHandler OnCharacterAdded;
		public event CharacterContainerChangedHandler OnCharacterRemoved;
		public event SiteChangedEventHandler<GeoVehicle> OnVehicleArrived;
		public event SiteChangedEventHandler<GeoVehicle> OnVehicleLeft;
		public event SiteChangedEventHandler OnSiteOwnerInitialized;

		/// <summary>
		/// Backing field only; writes go through DiplomaticObjectiveFaction so that visuals refresh
		/// on a change.
		/// </summary>
		private GeoFaction _diplomaticObjectiveFaction;
		/// <summary>
		/// Read by HasActiveEncounter: a non-empty id whose event has not yet triggered counts as
		/// an active mission.
		/// </summary>
		public string EncounterID;

		public override Transform Surface { get; protected set; }

		public int StorageProvided { get; set; }
		public TimeUnit ExplorationTime { get; private set; }
		public GeoMission ActiveMission { get; set; }
		public List<string> SiteTags { get; private set; } = new List<string>();
		/// <summary>
		/// Kept as a single instance; the SiteProduction setter refills it rather than replacing
		/// it, so a reference taken from the getter earlier still reflects later values.
		/// </summary>
		private ResourcePack _production = new ResourcePack();

		public bool IsActiveSite { get { return this.Owner != GeoLevel.InactiveFaction; } }
		public bool IsOwnedByViewer { get { return this.Owner == GeoLevel.ViewerFaction; } }
		public bool IsNeutralSite { get { return this.Owner == GeoLevel.NeutralFaction; } }
		public bool HasDiplomaticObjective => this.DiplomaticObjectiveFaction != null;
		public GeoFaction DiplomaticObjectiveFaction
		{
			get { return this._diplomaticObjectiveFaction; }
			set
			{
				if (this._diplomaticObjectiveFaction == value)
					return;

				this._diplomaticObjectiveFaction = value;
				this.RefreshVisuals();
			}
		}

		private GeoFaction _owner;
		/// <summary>
		/// The setter raises PropertyChanged and then OwnerChanged with the old and new owner. A
		/// null current owner always counts as a change, even when null is set again.
		/// </summary>
		public GeoFaction Owner { get { return _owner; } set { SetProperty(ref _owner, value, OwnerChanged); } }

		private GeoSiteType _type;
		public GeoSiteType Type { get { return _type; } set { SetProperty(ref _type, value, TypeChanged); } }

		public ResourcePack SiteProduction
		{
			get
			{
				return _production;
			}
			set
			{
				_production.Clear();
				_production.AddRange(value);
				ProductionChanged?.Invoke(this, _production);
			}
		}
		/// <summary>
		/// True only when the viewer faction sees the site and its state is not None; SetInactive
		/// and DisableSite both set None.
		/// </summary>
		public bool Selectable { get { return this.GetVisible(GeoLevel.ViewerFaction) && this.State != GeoSiteState.None; } }

		private GeoSiteState _state;
		/// <summary>
		/// The setter is private, so State changes only through ActivateSite, DisableSite,
		/// AbandonSite, DestroySite, SetInactive and ProcessInstanceData, each raising StateChanged
		/// on a real change.
		/// </summary>
		public GeoSiteState State { get { return _state; } private set { SetProperty(ref _state, value, StateChanged); } }

		public string Name { get { return LocalizedSiteName; } }
		public LocalizedTextBind SiteName { get; set; } = new LocalizedTextBind();
		public string LocalizedSiteName { get { return SiteName.Localize(); } }
		public LocalizedTextBind Motto { get; set; }

		public Sprite Image { get { return this.Owner.Def.DefaultBaseIcon; } }
		/// <summary>
		/// The capacity is int.MaxValue, so in practice there is no limit and CurrentOccupiedSpace
		/// is only informative.
		/// </summary>
		public int MaxCharacterSpace { get { return int.MaxValue; } }
		/// <summary>
		/// Sums the class Volume of each character; non-character units in _tacUnits add nothing.
		/// Two characters with volumes 1 and 3 give 4.
		/// </summary>
		public int CurrentOccupiedSpace { get { return Characters.Sum((GeoCharacter p) => p.ClassDef.Volume); } }
		public int RandomSeed { get; set; }
		public bool CanBuildAddons { get; private set; }
		private readonly HashSet<GeoSiteAddonDef> _addons = new HashSet<GeoSiteAddonDef>();
		public IReadOnlyCollection<GeoSiteAddonDef> Addons { get { return _addons; } }
		/// <summary>
		/// Recomputed on every access by filtering all map vehicles whose CurrentSite is this site;
		/// nothing is cached.
		/// </summary>
		public IEnumerable<GeoVehicle> Vehicles { get { return GeoLevel.Map.Vehicles.Where((GeoVehicle veh) => veh.CurrentSite == this); } }

		/// <summary>
		/// Holds both characters and other tactical units. Characters and CharactersCount filter
		/// this list by type each time they are read.
		/// </summary>
		private readonly IList<GeoTacUnit> _tacUnits = new List<GeoTacUnit>();
		public ItemStorage ItemStorage = new ItemStorage();
		public IEnumerable<GeoTacUnit> TacUnits { get { return _tacUnits; } }
		public IEnumerable<GeoCharacter> Characters { get { return _tacUnits.OfType<GeoCharacter>(); } }
		public int CharactersCount { get { return this.Characters.Count(); } }

		public bool IsInMist { get { return GeoLevel.Map.IsInMist(this); } }
		public bool IsInMistRepeller { get { return GeoLevel.Map.IsSiteInMistRepeller(this); } }
		/// <summary>
		/// Current game time shifted by the time zone offset of the site's world position; an
		/// offset of -5 hours with Now at 12:00 gives 07:00.
		/// </summary>
		public TimeUnit LocalTime { get { return GeoLevel.Timing.Now + TimeUnit.FromHours(GeoMap.TimeZoneOffsetHrs(this.WorldPosition)); } }

		public bool CanBeRevealed { get; set; }

		/// <summary>
		/// Per-faction flag records keyed by PPFactionDef. GetFactionData creates them on demand,
		/// and ProcessInstanceData replaces the whole dictionary.
		/// </summary>
		private Dictionary<PPFactionDef, GeoSiteFactionData> _factionsData = new Dictionary<PPFactionDef, GeoSiteFactionData>();

		private GeoSiteVisualsController _visuals;
		/// <summary>
		/// A null or empty id never counts. An encounter stays active until the event system
		/// reports its id as triggered.
		/// </summary>
		public bool HasActiveEncounter => !string.IsNullOrEmpty(this.EncounterID) && !GeoLevel.EventSystem.IsEventTriggered(this.EncounterID);
		public bool HasActiveMission => this.ActiveMission != null || this.HasActiveEncounter;

		/// <summary>
		/// Returns the default value for the key, localizing it first when it is a
		/// LocalizedTextBind so the caller receives display text instead of the bind.
		/// </summary>
		public object GetValue(string key)
		{
			object defaultValue = this.GetDefaultValue(key);
			if (defaultValue is LocalizedTextBind)
			{
				return ((LocalizedTextBind)defaultValue).Localize();
			}
			return defaultValue;
		}

		/// <summary>
		/// Reset to null by SetActiveMission whenever a new mission is attached; it is saved and
		/// restored with the site.
		/// </summary>
		public MapPlotInstanceData MapPlotInstanceData = null;

		public bool GetVisited(GeoFaction faction)
		{
			return GetFactionData(faction).Visited;
		}

		public void SetVisited(GeoFaction faction, bool visited)
		{
			GeoSiteFactionData data = GetFactionData(faction);
			// SiteVisited is passed only when visited is true, so clearing the flag still raises
			// PropertyChanged but no faction event.
			SetProperty(ref data.Visited, visited, faction, visited ? SiteVisited : null);
		}

		/// <summary>
		/// State is set before Owner, so by the time OwnerChanged fires, StateChanged has already
		/// fired and the state reads None.
		/// </summary>
		public void SetInactive()
		{
			this.State = GeoSiteState.None;
			this.Owner = GeoLevel.InactiveFaction;
		}

		public bool GetVisible(GeoFaction faction)
		{
			return GetFactionData(faction).Visible;
		}

		public void SetVisible(GeoFaction faction, bool visible)
		{
			GeoSiteFactionData data = GetFactionData(faction);
			SetProperty(ref data.Visible, visible, faction, VisibleChanged);
		}

		public bool GetInspected(GeoFaction faction)
		{
			return GetFactionData(faction).Inspected;
		}

		public void SetInspected(GeoFaction faction, bool inspected)
		{
			GeoSiteFactionData data = GetFactionData(faction);
			SetProperty(ref data.Inspected, inspected, faction, InspectedChanged);
		}

		/// <summary>
		/// Creates a record on first use for a faction, so reading a flag for a new faction returns
		/// the defaults of a fresh record rather than failing. A null faction throws
		/// ArgumentNullException.
		/// </summary>
		private GeoSiteFactionData GetFactionData(GeoFaction faction)
		{
			if (faction == null)
			{
				throw new System.ArgumentNullException(nameof(faction));
			}

			GeoSiteFactionData data = null;
			// The key is the def's PPFactionDef, so two GeoFaction objects that share that def
			// share one record.
			if (!_factionsData.TryGetValue(faction.Def.PPFactionDef, out data))
			{
				data = new GeoSiteFactionData(faction.Def.PPFactionDef);
				_factionsData.Add(data.Faction, data);
			}
			return data;
		}

		/// <summary>
		/// Only relays the arrival to listeners; which vehicles are at the site is derived from
		/// each vehicle's CurrentSite, as in Vehicles.
		/// </summary>
		public void VehicleArrived(GeoVehicle vehicle)
		{
			this.OnVehicleArrived?.Invoke(this, vehicle);
		}

		public void VehicleLeft(GeoVehicle vehicle)
		{
			this.OnVehicleLeft?.Invoke(this, vehicle);
		}

		/// <summary>
		/// Adding a duplicate throws instead of being ignored. After the set is updated,
		/// AddonsChanged(true) fires and then PropertyChanged.
		/// </summary>
		public void AddAddon(GeoSiteAddonDef addon)
		{
			if (this._addons.Contains(addon))
			{
				throw new Exception($"Trying to add addon that is already present - {addon}");
			}
			this._addons.Add(addon);
			AddonsChanged?.Invoke(this, addon, true);
			PropertyChanged?.Invoke(this);
		}

		/// <summary>
		/// Removing an addon that is not present throws, which is why DestroySite removes all
		/// addons by iterating over a copy of the set.
		/// </summary>
		public void RemoveAddon(GeoSiteAddonDef addon)
		{
			if (!this._addons.Contains(addon))
			{
				throw new Exception($"Trying to remove addon that is NOT present - {addon}");
			}
			this._addons.Remove(addon);
			AddonsChanged?.Invoke(this, addon, false);
			PropertyChanged?.Invoke(this);
		}

		public bool HasAddon(GeoSiteAddonDef addon)
		{
			return this._addons.Contains(addon);
		}

		public bool Equals(GeoSite other)
		{
			return this == other;
		}

		/// <summary>
		/// Reads the site def once. The def's addons are merged into the set, and CanBuildAddons,
		/// ExplorationTime and CanBeRevealed are copied from it. Surface becomes the transform of
		/// the first SphereCollider found among the children.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			this.Surface = base.GetComponentInChildren<SphereCollider>().transform;
			_visuals = base.GetComponent<GeoSiteVisualsController>();
			GeoSiteDef siteDef = (GeoSiteDef)BaseDef;
			Global.AddRange(_addons, siteDef.Addons);
			this.CanBuildAddons = siteDef.CanBuildAddons;
			// The def stores hours; ExplorationTimeHours of 6 becomes a TimeUnit of six hours.
			this.ExplorationTime = TimeUnit.FromHours(siteDef.ExplorationTimeHours);
			CanBeRevealed = siteDef.CanBeRevealed;
		}

		/// <summary>
		/// Attaches a haven defense of the first available type and starts its updates on this
		/// site's Timing. When the owner's def tracks diplomacy and the attacker is not the alien
		/// faction, the owner's attitude toward the attacker changes by the attacker's def amount,
		/// and secondary attitudes are adjusted as well.
		/// </summary>
		public void CreateHavenDefenseMission(HavenAttacker attacker, GeoHavenZone zone = null)
		{
			// The check runs before the mission object is built, so nothing is created for a site
			// that is already busy.
			if (this.ActiveMission != null)
			{
				throw new System.Exception("Site already has a mission!");
			}
			GeoHavenDefenseMission havenDefenseMission = new GeoHavenDefenseMission(this.GeoLevel.AvailableMissionTypes.OfType<HavenDefenceMissionTypeDef>().First(), this, attacker, zone);
			this.SetActiveMission(havenDefenseMission);
			havenDefenseMission.StartUpdating(this.Timing);
			if (Owner.Def.UpdateDiplomacyWithFactions && attacker.Faction != GeoLevel.AlienFaction)
			{
				int ownerAttitudeChange = attacker.Faction.Diplomacy.Def.FactionAttacksOtherFactionDipomacyChange;
				this.Owner.Diplomacy.ModifyDiplomacy(attacker.Faction, ownerAttitudeChange);
				attacker.Faction.Diplomacy.ApplySecondaryFactionAttitudeChange(this.Owner, ownerAttitudeChange);
			}
			this.RefreshVisuals();

			// The attack is reported only when the web client instance is enabled; a missing
			// attacked zone is reported as "Unknown".
			AmplitudeWebClient awc = AmplitudeWebClient.Instance;
			if (awc.Enabled)
            {
				awc.OnHavenAttack(Owner.GetPPName(), attacker.Faction.GetPPName(), havenDefenseMission.AttackedZone?.Def.name ?? "Unknown", havenDefenseMission.DefenderDeployment, havenDefenseMission.AttackerDeployment);
            }
		}

		/// <summary>
		/// Replaces any current mission. ActiveMission is cleared first so that SetActiveMission
		/// does not throw.
		/// </summary>
		public void CreateFactionAttackAlienBaseMission(GeoFaction faction, int factionDeployment)
		{
			// Needs a GeoAlienBase component on the site; the mission type comes from that base's
			// type def.
			var missionType = this.GetComponent<GeoAlienBase>().AlienBaseTypeDef.AlienBaseMissionType;
			GeoAlienBaseAssaultMission factionAttackMission = new GeoAlienBaseAssaultMission(missionType, this, faction, factionDeployment);
			this.ActiveMission = null;
			this.SetActiveMission(factionAttackMission);
			factionAttackMission.StartUpdating(this.Timing);
			// This handler is attached after the end handler that RegisterMission adds, which
			// clears ActiveMission. CreateAlienBaseMission requires ActiveMission to be null, and
			// it is called only while the site is still Functioning, so a surviving base gets its
			// normal mission back.
			factionAttackMission.OnUpdateableMissionEnded += delegate (GeoUpdateableMission mission)
			{
				if (this.State == GeoSiteState.Functioning)
				{
					this.CreateAlienBaseMission();
				}
			};
			this.RefreshVisuals();
		}

		public void CreateScavengingMission(GeoFaction enemyFaction)
		{
			if (this.ActiveMission != null)
			{
				throw new System.Exception("Site already has a mission!");
			}
			// First() throws InvalidOperationException when the level offers no scavenging mission
			// type; the ambush and haven defense creators behave the same way.
			ScavengingMissionTypeDef missionType = this.GeoLevel.AvailableMissionTypes.OfType<ScavengingMissionTypeDef>().First();
			GeoScavengingMission mission = new GeoScavengingMission(this, missionType, enemyFaction);
			this.SetActiveMission(mission);
		}

		public void CreateAlienBaseMission()
		{
			if (this.ActiveMission != null)
			{
				throw new System.Exception("Site already has a mission!");
			}
			GeoAlienBase alienBase = this.GetComponent<GeoAlienBase>();
			// If the base type has no mission type, the site is simply left without a mission and
			// nothing is thrown.
			if (alienBase.AlienBaseTypeDef.AlienBaseMissionType != null)
			{
				GeoAlienBaseMission mission = new GeoAlienBaseMission(alienBase.AlienBaseTypeDef.AlienBaseMissionType, this);
				this.SetActiveMission(mission);
			}
		}

		public void CreateAmbushMission(GeoFaction enemyFaction)
		{
			if (this.ActiveMission != null)
			{
				throw new System.Exception("Site already has a mission!");
			}

			AmbushMissionTypeDef missionType = this.GeoLevel.AvailableMissionTypes.OfType<AmbushMissionTypeDef>().First();
			GeoAmbushMission mission = new GeoAmbushMission(this, missionType, enemyFaction);
			this.SetActiveMission(mission);
		}


		/// <summary>
		/// Unlike the other creators, this one takes its mission type from the caller instead of
		/// the level's available types.
		/// </summary>
		public void CreateCustomMission(CustomMissionTypeDef missionTypeDef)
		{
			if (this.ActiveMission != null)
			{
				throw new System.Exception("Site already has a mission!");
			}

			GeoCustomMission mission = new GeoCustomMission(missionTypeDef, this);
			this.SetActiveMission(mission);
		}

		/// <summary>
		/// Checks the site type and the availability of a defense mission type before looking at
		/// the base component. There is no direct ActiveMission check here, but SetActiveMission
		/// still throws if a mission is already attached.
		/// </summary>
		public void CreatePhoenixBaseDefenseMission(PhoenixBaseAttacker attacker)
		{
			if (this._type != GeoSiteType.PhoenixBase)
			{
				throw new System.Exception("Site is not a Phoenix Base!");
			}

			var missionTypes = this.GeoLevel.AvailableMissionTypes.OfType<PhoenixBaseDefenseMissionTypeDef>();
			if (missionTypes.Count() == 0)
			{
				throw new Exception("No Phoenix Base Defense Missions on level");
			}

			GeoPhoenixBase geoBase = this.GetComponent<GeoPhoenixBase>();
			// A base that cannot be defended is destroyed immediately instead of receiving a
			// mission.
			if (!geoBase.CanCreateBaseDefense)
			{
				this.DestroySite();
				return;
			}

			// Unlike the haven defense, updating is not started here.
			GeoPhoenixBaseDefenseMission phoenixBaseDefenseMission = new GeoPhoenixBaseDefenseMission(this, missionTypes.First(), attacker);
			this.SetActiveMission(phoenixBaseDefenseMission);
		}

		/// <summary>
		/// Ensures SiteMissionEnded fires once per registered mission, whichever comes first:
		/// completion or the end of updating. RegisterMission resets it.
		/// </summary>
		private bool _siteMissionEndedeTriggered = false;
		/// <summary>
		/// The common path for attaching a mission: it refuses a second mission, drops saved plot
		/// data and wires the mission's events.
		/// </summary>
		public void SetActiveMission(GeoMission geoMission)
		{
			if (this.ActiveMission != null)
			{
				throw new Exception("Site already has a mission!");
			}
			MapPlotInstanceData = null;
			this.ActiveMission = geoMission;
			RegisterMission(geoMission);
		}

		private void RegisterMission(GeoMission geoMission)
		{
			_siteMissionEndedeTriggered = false;
			// Activation hands the mission and its parameters to the level, which starts the
			// tactical game.
			geoMission.OnMissionActivated += delegate (GeoMission mission, PlayTacticalGameLevelResult gameParams)
			{
				GeoLevel.LaunchTacticalGame(mission, gameParams);
			};
			geoMission.OnMissionPreApplyResult += delegate (GeoMission mission)
			{
				GeoLevel.ViewerFaction.OnMissionPreApplyResult(mission, this);
			};

			// The reward is always applied to the viewer faction at this site, and the faction is
			// told the result before SiteMissionEnded is considered.
			geoMission.OnMissionCompleted += delegate (GeoMission mission, GeoFactionReward reward)
			{
				GeoFactionRewardApplyResult geoFactionRewardApplyResult = reward.Apply(GeoLevel.ViewerFaction, this);
				GeoLevel.ViewerFaction.OnMissionRewardApplied(geoFactionRewardApplyResult, mission);

				if (!_siteMissionEndedeTriggered)
				{
					this.SiteMissionEnded?.Invoke(this, mission);
					_siteMissionEndedeTriggered = true;
				}
			};
			this.SiteMissionStarted?.Invoke(this, geoMission);
			GeoUpdateableMission geoUpdateableMission = geoMission as GeoUpdateableMission;
			if (geoUpdateableMission != null)
			{
				// Only updateable missions clear ActiveMission when they end. Other missions stay
				// attached until something such as AbandonSite or DestroySite clears them.
				geoUpdateableMission.OnUpdateableMissionEnded += delegate (GeoUpdateableMission mission)
				{
					this.ActiveMission = null;
					if (!_siteMissionEndedeTriggered)
					{
						this.SiteMissionEnded?.Invoke(this, mission);
						_siteMissionEndedeTriggered = true;
					}
					RefreshVisuals();
				};
			}
		}

		public void ActivateSite()
		{
			this.State = GeoSiteState.Functioning;
		}

		public void DisableSite()
		{
			this.State = GeoSiteState.None;
		}

		/// <summary>
		/// The mission reference is cleared before the state changes, so StateChanged listeners
		/// already see no mission.
		/// </summary>
		public void AbandonSite()
		{
			this.ActiveMission = null;
			this.State = GeoSiteState.Abandoned;
		}

		/// <summary>
		/// Order: each addon is removed with its events, then the mission's updating is stopped and
		/// the mission cleared, then the state is set to Destroyed, and finally visuals refresh.
		/// </summary>
		public void DestroySite()
		{
			// Iterates over a copy because RemoveAddon changes the HashSet; enumerating the set
			// directly while removing from it would throw.
			foreach (GeoSiteAddonDef addon in _addons.ToArray())
			{
				this.RemoveAddon(addon);
			}
			if (this.ActiveMission != null)
			{
				GeoUpdateableMission geoUpdateableMission = this.ActiveMission as GeoUpdateableMission;
				if (geoUpdateableMission != null)
				{
					geoUpdateableMission.EndUpdating();
				}
				this.ActiveMission = null;
			}
			this.State = GeoSiteState.Destroyed;
			this.RefreshVisuals();
		}

		/// <summary>
		/// Sets both flags for the faction, and each raises its own event if it changes.
		/// </summary>
		public void RevealSite(GeoFaction faction)
		{
			this.SetVisible(faction, true);
			this.SetInspected(faction, true);
		}

		/// <summary>
		/// Sets only visibility, not inspection, and skips every site in range whose CanBeRevealed
		/// is false.
		/// </summary>
		public void RevealAroundSite(GeoFaction faction, EarthUnits revealDistance)
		{
			foreach (GeoSite site in GeoMap.GetSitesInRange(this, revealDistance, true, true))
			{
				if (site.CanBeRevealed)
				{
					site.SetVisible(faction, true);
				}
			}
		}

		public void RefreshVisuals()
		{
			_visuals.Refresh();
		}

		/// <summary>
		/// Does nothing while the site's visuals are hidden. Otherwise it passes fov to every
		/// FovControllableBehavior among the children, including inactive ones.
		/// </summary>
		public void UpdateVisualsForFoV(float fov)
		{
			if (!_visuals.IsVisivble())
			{
				return;
			}
			FovControllableBehavior[] componentsInChildren = base.GetComponentsInChildren<FovControllableBehavior>(true);
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].UpdateForFov(fov);
			}
		}

		public void AddDetailsVisuals(GameObject visuals)
		{
			_visuals.AddSiteDetailsVisuals(visuals);
		}

		public void RemoveDetailsVisuals(GameObject visuals)
		{
			_visuals.RemoveSiteDetailsVisuals(visuals);
		}

		public void RefreshSiteAnimations(bool isHighlighted)
		{
			_visuals.RefreshAnimations(isHighlighted);
		}

		/// <summary>
		/// A null current value always counts as a change; otherwise Equals decides. The field is
		/// written before either event fires, so handlers read the new value, and the old value is
		/// kept to pass on.
		/// </summary>
		private void SetProperty<T>(ref T oldValue, T newValue, SiteChangedFullEventHandler<T> ev)
		{
			if (oldValue == null || !oldValue.Equals(newValue))
			{
				var old = oldValue;
				oldValue = newValue;
				PropertyChanged?.Invoke(this);
				ev?.Invoke(this, old, newValue);
			}
		}

		private void SetProperty<T>(ref T oldValue, T newValue, SiteChangedEventHandler ev)
		{
			if (oldValue == null || !oldValue.Equals(newValue))
			{
				oldValue = newValue;
				PropertyChanged?.Invoke(this);
				ev?.Invoke(this);
			}
		}

		/// <summary>
		/// Used for the per-faction flags, which are passed by ref into a GeoSiteFactionData field
		/// so that the record is updated in place.
		/// </summary>
		private void SetProperty<T>(ref T oldValue, T newValue, GeoFaction faction, SiteChangedFactionEventHandler ev)
		{
			if (oldValue == null || !oldValue.Equals(newValue))
			{
				oldValue = newValue;
				PropertyChanged?.Invoke(this);
				ev?.Invoke(this, faction);
			}
		}

		/// <summary>
		/// The console commands below find their site through SelectSiteUnderCursor, which already
		/// throws when no site is found.
		/// </summary>
		[ConsoleCommand(Command = "site_destroy", Description = "Set site to destroyed")]
		public static void DestorySite(IConsole console)
		{
			GeoSite geoSite = SelectSiteUnderCursor();

			if (geoSite == null)
				throw new ConsoleCommandException("Must select active site!");

			geoSite.DestroySite();
		}

		[ConsoleCommand(Command = "site_reveal", Description = "Reveal site on map")]
		public static void RevealSite(IConsole console)
		{
			GeoSite geoSite = SelectSiteUnderCursor();

			if (geoSite == null)
				throw new ConsoleCommandException("Must select active site!");

			geoSite.RevealSite(GeoLevelController._ConsoleGetLevelController().ViewerFaction);
		}

		/// <summary>
		/// Has two paths. If the roster deployment screen is open, that screen's mission is
		/// deployed through it. Otherwise the active mission of the site under the cursor is
		/// launched with the selected vehicle. An optional first parameter picks the first plot
		/// whose name starts with it.
		/// </summary>
		[ConsoleCommand(Command = "launch_mission", Description = "Launches the active mission of the site under cursor with the soldiers from selected aircraft")]
		public static void LaunchActiveMission(IConsole console, params string[] parameters)
		{
			GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();


			GeoscapeViewState currentViewState = geoLevelController.View.CurrentViewState;
			PhoenixPoint.Geoscape.View.ViewStates.UIStateRosterDeployment geoscapeViewState = currentViewState as PhoenixPoint.Geoscape.View.ViewStates.UIStateRosterDeployment;

			MapPlotDef plotOverride = null;

			if (parameters?.Length > 0)
			{
				plotOverride = geoLevelController.AvailablePlots.FirstOrDefault(plotDef => plotDef.name.StartsWith(parameters[0]));
				if (!plotOverride)
				{
					throw new ConsoleCommandException("No plots found starting with name " + parameters[0]);
				}
			}

			if (geoscapeViewState != null)
			{
				GeoMission mission = geoscapeViewState.Mission;
				if (plotOverride != null)
				{
					mission.DebugOverridePlot = plotOverride;
					console.WriteLine($"Using plot '{plotOverride}' for mission '{mission}' ");
				}

				geoscapeViewState.DeploySquad();
				return;
			}

			GeoSite geoSite = SelectSiteUnderCursor();
			if (geoSite.ActiveMission == null)
				throw new ConsoleCommandException("No active mission on site");

			GeoVehicle geoVehicle = geoLevelController.View.SelectedActor as GeoVehicle;
			if (geoVehicle == null)
				throw new ConsoleCommandException("No vehicle selected");

			var activeMission = geoSite.ActiveMission;
			if (plotOverride != null)
			{
				activeMission.DebugOverridePlot = plotOverride;
				console.WriteLine($"Using plot '{plotOverride}' for mission '{activeMission}' ");
			}

			// Builds a squad from the mission's default deployment for the vehicle's owner and
			// vehicle, which skips the deployment screen.
			var fakeSquad = new GeoSquad(geoSite.ActiveMission.GetDefaultDeploymentSetup(geoVehicle.Owner, geoVehicle));
			geoSite.ActiveMission.Launch(fakeSquad);
		}

		[ConsoleCommand(Command = "site_stats", Description = "Print vairous stats about a site")]
		public static void PrintStats(IConsole console)
		{
			GeoSite site = GeoSite.SelectSiteUnderCursor();

			console.WriteLine($"Name: {site.SiteName.Localize()} ({site.gameObject.name}), Pos: {site.WorldPosition}, Type: {site.Type}, Owner: {site.Owner}, State: {site.State}, EncounterTag: {site.EncounterID}, Production {site.SiteProduction}, In Mist: {site.IsInMist}, In Mist Repeller: {site.IsInMistRepeller}");

			// Adds type-specific details for havens and alien bases; all other types print only
			// the common line.
			switch (site.Type)
			{
				case GeoSiteType.Haven:
					GeoHaven.PrintHavenStats(console, site.GetComponent<GeoHaven>());
					break;

				case GeoSiteType.AlienBase:
					GeoAlienBase.PrintStats(console, site.GetComponent<GeoAlienBase>());
					break;

				default:
					break;
			}

			if (site.ActiveMission != null)
			{
				console.WriteLine("Mission:");
				site.ActiveMission.PrintStats(console);
			}
		}

		/// <summary>
		/// Dispatches on "base", "scavenging", "ambush", "haven" and "alien", using the alien
		/// faction as the enemy except in "haven". An unknown type prints a message instead of
		/// throwing, while a null type throws.
		/// </summary>
		[ConsoleCommand(Command = "create_mission", Description = "Create and assign mission to a geo site")]
		public static void CreateMission(IConsole console, string missionType, params string[] parameters)
		{
			GeoSite geoSite = SelectSiteUnderCursor();

			if (missionType != null)
			{
				switch (missionType)
				{
					case "base":
						{
							GeoLevelController._ConsoleGetLevelController().AvailableMissionTypes.OfType<PhoenixBaseDefenseMissionTypeDef>().First();
							// The base defense uses a fixed attacker strength of 1000 from the
							// alien faction.
							geoSite.CreatePhoenixBaseDefenseMission(new PhoenixBaseAttacker(geoSite.GeoLevel.AlienFaction, 1000));
							break;
						}
					case "scavenging":
						geoSite.CreateScavengingMission(geoSite.GeoLevel.AlienFaction);
						break;
					case "ambush":
						geoSite.CreateAmbushMission(geoSite.GeoLevel.AlienFaction);
						break;
					case "haven":
						{
							if (parameters.Length == 0)
							{
								throw new ConsoleCommandException("Must specify faction to attack haven!");
							}
							// The attacking faction is matched by short name. Its functioning
							// sites within 1000 units, excluding mist generators, are passed to
							// the attacker.
							var attacker = geoSite.GeoLevel.Factions.FirstOrDefault((GeoFaction p) => p.Def.PPFactionDef.MatchesShortName(parameters[0]));
							var nearbySitesOwnedByAttacker = GeoMap.GetSitesInRange(geoSite.WorldPosition, new EarthUnits(1000), true)
									.Where(p => p.Owner == attacker && p.State == GeoSiteState.Functioning && p.Type != GeoSiteType.MistGenerator).ToList();
							if (attacker == null)
							{
								throw new ConsoleCommandException("Faction not found: '" + parameters[0] + "'!");
							}

							GeoHavenZone zone = null;
							if (parameters.Length > 1)
							{
								string zoneName = parameters[1].ToLower();
								// The zone is matched case-insensitively by name prefix: "ab"
								// picks the first zone whose def name starts with "ab".
								zone = geoSite.GetComponent<GeoHaven>().Zones.FirstOrDefault(z => z.Def.name.ToLower().StartsWith(zoneName));
								if (zone == null)
								{
									throw new ConsoleCommandException("Haven '" + geoSite.LocalizedSiteName + "' does not have zone '" + zoneName + "'");
								}

								console.WriteLine($"Targeting haven zone {zone.Def.ToString()}");
							}

							// An optional third parameter sets the deployment strength, and
							// int.Parse throws FormatException on non-numeric text. Without it,
							// 1000 is used.
							int deployment = parameters?.Length > 2 ? int.Parse(parameters[2]) : 1000;

							geoSite.CreateHavenDefenseMission(new HavenAttacker(attacker, new HavenAttackerDeployment
							{
								Deployment = deployment
							}, nearbySitesOwnedByAttacker), zone);
							break;
						}
					case "alien":
						geoSite.CreateAlienBaseMission();
						break;
					default:
						console.WriteLine("Invalid mission type");
						break;
				}
				return;
			}

			throw new ConsoleCommandException("Must specify a mission type");
		}

		/// <summary>
		/// Uses the same formula as LocalTime, applied to the globe point under the cursor; a NaN
		/// position means no globe was hit. The time is printed in invariant culture.
		/// </summary>
		[ConsoleCommand(Command = "geo_time", Description = "Shows what's the time on the Geoscape where the cursor is")]
		public static void GeoTime(IConsole console)
		{
			var gl = GeoLevelController._ConsoleGetLevelController();
			GeoscapeSelectionInfo selectionInfo = gl.View.SelectAtCursor();

			if (!selectionInfo.GlobePos.IsNaN())
			{
				var time = gl.Timing.Now + TimeUnit.FromHours(GeoMap.TimeZoneOffsetHrs(selectionInfo.GlobePos));
				console.WriteLine(time.DateTime.ToString(CultureInfo.InvariantCulture));
				return;
			}
			console.WriteLine("No globe under cursor");
		}

		/// <summary>
		/// Logs the site's lat/lon, UV and pixel coordinates between separator lines, then
		/// activates a mist generator there.
		/// </summary>
		[ConsoleCommand(Command = "geo_add_mist", Description = "Add mist to current site")]
		public static void AddMist(IConsole console)
		{
			GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
			GeoscapeView geoscapeView = geoLevelController.View;

			GeoSite geoSite = SelectSiteUnderCursor();
			Debug.Log("--------------");
			Debug.Log(MistRendererSystem.GetLatLon(geoSite));
			Debug.Log(MistRendererSystem.CoordsToUV(geoSite));
			Debug.Log(geoLevelController.MistRenderComponent.CoordsToPixelCoord(geoSite));
			Debug.Log("--------------");
			geoLevelController.MistRenderComponent.ActivateMistGenerator(geoSite);
		}

		[ConsoleCommand(Command = "geo_add_repeller", Description = "Add mist repeller to current site")]
		public static void AddMistRepeller(IConsole console)
		{
			GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
			GeoscapeView geoscapeView = geoLevelController.View;

			var site = SelectSiteUnderCursor();
			// Requires an existing map repeller whose Actor is this site. The command only
			// registers that repeller with the renderer.
			var repeller = geoLevelController.Map.MistRepellers.FirstOrDefault(t => t.Actor == site);
			if (repeller == null)
			{
				throw new ConsoleCommandException($"No mist repeller at this site!");
			}
			Debug.Log("--------------");
			Debug.Log(MistRendererSystem.GetLatLon(site));
			Debug.Log(MistRendererSystem.CoordsToUV(site));
			Debug.Log(geoLevelController.MistRenderComponent.CoordsToPixelCoord(site));
			Debug.Log("--------------");
			geoLevelController.MistRenderComponent.RegisterMistRepeller(repeller);
		}

		[ConsoleCommand(Command = "geo_mist_status", Description = "Get mist stats of site")]
		public static void GetMistSatatus(IConsole console)
		{
			GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
			GeoscapeView geoscapeView = geoLevelController.View;

			GeoSite geoSite = SelectSiteUnderCursor();
			// Reads mist state from the render component, not from GeoMap as IsInMist and
			// IsInMistRepeller do.
			console.WriteLine($"Site {geoSite.name}: mist - {geoLevelController.MistRenderComponent.IsInMist(geoSite)};  repeller - {geoLevelController.MistRenderComponent.IsInMistRepeller(geoSite)}");
		}
		[ConsoleCommand(Command = "toggle_scanner_view", Description = "Toggle preview of previous scans")]
		public static void PreviewScanner(IConsole console)
		{
			GeoLevelController controller = GeoLevelController._ConsoleGetLevelController();
			controller.SceneReferences.ScannerHistoryPreviewObject.Toggle();
		}

		[ConsoleCommand(Command = "find_tagged_sites", Description = "Find sites with tag")]
		public static void FindTaggedSites(IConsole console, string tag)
		{
			GeoLevelController controller = GeoLevelController._ConsoleGetLevelController();
			// Uses exact tag matching. When exactly one site matches, the view chases it.
			List<GeoSite> sitesWithTag = controller.Map.AllSites.Where(s => s.SiteTags.Contains(tag)).ToList();
			console.WriteLine(string.Join(",", sitesWithTag.Select(s => s.name)));

			if (sitesWithTag.Count == 1)
			{
				controller.View.ChaseTarget(sitesWithTag.First());
			}
		}

		/// <summary>
		/// A selected site is used directly and a vehicle is resolved through its CurrentSite. Any
		/// other actor, an empty selection or a vehicle that is not at a site throws.
		/// </summary>
		public static GeoSite SelectSiteUnderCursor()
		{
			GeoscapeView view = GeoLevelController._ConsoleGetLevelController().View;
			GeoSite geoSite = null;
			GeoscapeSelectionInfo selection = view.SelectAtCursor();

			if (selection.Actor != null)
			{
				if(selection.Actor is GeoSite)
				{
					geoSite = (GeoSite)selection.Actor;
				}
				else if(selection.Actor is GeoVehicle)
				{
					geoSite = ((GeoVehicle)selection.Actor).CurrentSite;
				}
				else
				{
					geoSite = null;
				}
			}
			if (geoSite == null)
			{
				throw new ConsoleCommandException("No site under cursor!");
			}

			return geoSite;
		}

		/// <summary>
		/// Sites always report themselves as spawned.
		/// </summary>
		public override bool IsSpawned { get { return true; } }

		/// <summary>
		/// Writes the site state into the save record, including fresh copies of ItemStorage and
		/// the unit list, the faction records, and data from each of the alien base, haven and
		/// Phoenix base components that is present.
		/// </summary>
		protected override void RecordInstanceData(ActorInstanceData data)
		{
			base.RecordInstanceData(data);
			GeoSiteInstaceData geoSiteInstaceData = (GeoSiteInstaceData)data;
			geoSiteInstaceData.ActiveMission = this.ActiveMission;
			geoSiteInstaceData.DiplomaticObjectiveFaction = this.DiplomaticObjectiveFaction?.Def;
			geoSiteInstaceData.OwnerFactionDef = this.Owner.Def;
			geoSiteInstaceData.SiteType = this.Type;
			geoSiteInstaceData.State = this.State;
			geoSiteInstaceData.Name = this.SiteName;
			geoSiteInstaceData.Motto = this.Motto;
			geoSiteInstaceData.RandomSeed = this.RandomSeed;
			geoSiteInstaceData.MapPlotInstanceData = this.MapPlotInstanceData;
			geoSiteInstaceData.Addons = this.Addons.ToList();
			geoSiteInstaceData.ItemStorage = new ItemStorage(this.ItemStorage);
			geoSiteInstaceData.TacUnits = _tacUnits.ToList();
			geoSiteInstaceData.FactionsData = _factionsData.Values.ToList();
			geoSiteInstaceData.EncounterID = this.EncounterID;
			// This is a list assignment, so the record holds the same list object as the site.
			geoSiteInstaceData.SiteTags = this.SiteTags;
			geoSiteInstaceData.CanBeRevealed = this.CanBeRevealed;
			GeoAlienBase geoAlienBase = base.GetComponent<GeoAlienBase>();
			if (geoAlienBase != null)
			{
				geoSiteInstaceData.AlienBaseData = geoAlienBase.RecordInstanceData();
			}
			GeoHaven geoHaven = base.GetComponent<GeoHaven>();
			if (geoHaven != null)
			{
				geoSiteInstaceData.HavenData = geoHaven.RecordInstanceData();
			}
			GeoPhoenixBase geoBase = base.GetComponent<GeoPhoenixBase>();
			if (geoBase != null)
			{
				geoSiteInstaceData.PhoenixBaseData = geoBase.RecordInstanceData();
			}
		}

		/// <summary>
		/// The order matters. Fields and components are restored first, and the mission is
		/// re-registered at the end so its handlers and Site refer to this instance. Owner, Type
		/// and State are set through SetProperty, so their events fire during loading.
		/// </summary>
		public override void ProcessInstanceData(ActorInstanceData data)
		{
			base.ProcessInstanceData(data);
			GeoSiteInstaceData geoSiteInstaceData = (GeoSiteInstaceData)data;
			// For records saved without tags, the tags come from the old site mapping by actor
			// name, or an empty list if there is no entry.
			if (geoSiteInstaceData.SiteTags == null)
			{
				GeoSiteSceneDef.SiteInfo siteInfo = GeoSiteTypeMappingDef.Instance.GetOldSiteByName(base.ActorCreateData.Name);
				geoSiteInstaceData.SiteTags = siteInfo?.SiteTags.ToList() ?? new List<string>();
			}

			// Only exploration sites that have tags keep the saved CanBeRevealed value; every
			// other site is made revealable.
			if (geoSiteInstaceData.SiteTags.Count == 0 || geoSiteInstaceData.SiteType != GeoSiteType.Exploration)
			{
				geoSiteInstaceData.CanBeRevealed = true;
			}
			// Assigned directly rather than through SetActiveMission, which avoids the busy-site
			// throw and a second registration before the end of this method.
			this.ActiveMission = geoSiteInstaceData.ActiveMission;
			this.DiplomaticObjectiveFaction = geoSiteInstaceData.DiplomaticObjectiveFaction != null ? this.GeoLevel.GetFaction(geoSiteInstaceData.DiplomaticObjectiveFaction) : null;
			this.Owner = this.GeoLevel.GetFaction(geoSiteInstaceData.OwnerFactionDef);
			this.Type = geoSiteInstaceData.SiteType;
			this.State = geoSiteInstaceData.State;
			this.SiteTags.Clear();
			this.SiteTags.AddRange(geoSiteInstaceData.SiteTags);
			this.SiteName = geoSiteInstaceData.Name ?? new LocalizedTextBind();
			this.Motto = geoSiteInstaceData.Motto ?? new LocalizedTextBind();
			this.RandomSeed = geoSiteInstaceData.RandomSeed;
			this.MapPlotInstanceData = geoSiteInstaceData.MapPlotInstanceData;
			// Addons from the record are merged into the existing set rather than replacing it.
			Global.AddRange(_addons, geoSiteInstaceData.Addons);
			if (geoSiteInstaceData.ItemStorage != null)
			{
				this.ItemStorage = new ItemStorage(geoSiteInstaceData.ItemStorage);
			}
			Global.AddRange(_tacUnits, geoSiteInstaceData.TacUnits);
			// The whole dictionary is replaced. Two records with the same faction in the saved
			// data would make ToDictionary throw.
			_factionsData = geoSiteInstaceData.FactionsData.ToDictionary(p => p.Faction);
			EncounterID = geoSiteInstaceData.EncounterID;
			CanBeRevealed = geoSiteInstaceData.CanBeRevealed;
			// Component data is restored only for the component that matches the site type, and
			// only when both that component and its saved data exist.
			switch (Type)
			{
				case GeoSiteType.AlienBase:
					{
						GeoAlienBase geoAlienBase = base.GetComponent<GeoAlienBase>();
						if (geoAlienBase != null && geoSiteInstaceData.AlienBaseData != null)
						{
							geoAlienBase.ProcessInstanceData(geoSiteInstaceData.AlienBaseData);
						}
						break;
					}
				case GeoSiteType.Haven:
					{
						GeoHaven geoHaven = base.GetComponent<GeoHaven>();
						if (geoHaven != null && geoSiteInstaceData.HavenData != null)
						{
							geoHaven.ProcessInstanceData(geoSiteInstaceData.HavenData);
						}
						break;
					}
				case GeoSiteType.PhoenixBase:
					{
						GeoPhoenixBase geoBase = base.GetComponent<GeoPhoenixBase>();
						if (geoBase != null && geoSiteInstaceData.PhoenixBaseData != null)
						{
							geoBase.ProcessInstanceData(geoSiteInstaceData.PhoenixBaseData);
						}
						break;
					}
			}
			if (this.ActiveMission != null)
			{
				this.ActiveMission.Site = this;
				this.RegisterMission(this.ActiveMission);
				GeoUpdateableMission geoUpdateableMission = this.ActiveMission as GeoUpdateableMission;
				if (geoUpdateableMission != null)
				{
					// Updateable missions continue updating on this site's Timing.
					geoUpdateableMission.ResumeUpdating(this.Timing);
				}
			}
		}

		/// <summary>
		/// When a record has no ActorSetDef, the site type is looked up in the old site mapping by
		/// name and the template for that type is used. If no entry exists, an error is logged and
		/// creation continues without a set def.
		/// </summary>
		[SerializeCustomCreate]
		public static ActorComponent CreateSiteActor(SerializedObjectData serObj, ActorCreateData ActorCreateData)
		{
			if (ActorCreateData.ActorSetDef == null)
			{
				GeoSiteSceneDef.SiteInfo siteInfo = GeoSiteTypeMappingDef.Instance.GetOldSiteByName(ActorCreateData.Name);
				if (siteInfo == null)
				{
					Debug.LogError($"Failed to find old site data for site '{ActorCreateData.Name}'!");
				}
				else
				{
					GeoSiteType siteType = siteInfo.Type;
					ActorCreateData.ActorSetDef = GeoSiteTypeMappingDef.Instance.GetSiteTemplate(siteType);
				}
			}

			return GeoActor.CreateActor(serObj, ActorCreateData);
		}


		public void SiteOwnerInitialized()
		{
			this.OnSiteOwnerInitialized?.Invoke(this);
		}

		public IEnumerable<GeoCharacter> GetAllCharacters()
		{
			return Characters;
		}

		public bool CanTransferBetweenContainer(IGeoCharacterContainer container)
		{
			// Transfer is allowed only to a vehicle that is currently at this site and not
			// travelling.
			return Vehicles.Any(p => !p.Travelling && p == container);
		}

		public void AddCharacter(GeoCharacter character)
		{
			_tacUnits.Add(character);
			OnCharacterAdded?.Invoke(this, character);
		}

		public void RemoveCharacter(GeoCharacter character)
		{
			_tacUnits.Remove(character);
			OnCharacterRemoved?.Invoke(this, character);
		}

		/// <summary>
		/// Characters go through AddCharacter so that OnCharacterAdded fires; other units are
		/// stored without any event.
		/// </summary>
		public void AddUnit(GeoTacUnit unit)
		{
			GeoCharacter character = unit as GeoCharacter;
			if (character != null)
			{
				AddCharacter(character);
				return;
			}
			_tacUnits.Add(unit);
		}

		public void RemoveUnit(GeoTacUnit unit)
		{
			GeoCharacter character = unit as GeoCharacter;
			if (character != null)
			{
				RemoveCharacter(character);
				return;
			}
			_tacUnits.Remove(unit);
		}

		/// <summary>
		/// Removes from the front until the list is empty, going through RemoveUnit so that each
		/// character raises OnCharacterRemoved.
		/// </summary>
		public void ClearUnits()
		{
			while (_tacUnits.Count > 0)
			{
				RemoveUnit(_tacUnits[0]);
			}
		}

		public int GetCharacterCount()
		{
			return Characters.Count();
		}

		public void OnActorInitialized(ActorComponent actor)
		{

		}

		public void OnActorEnteredPlay(ActorComponent actor)
		{

		}

		/// <summary>
		/// When the actor leaves play, an updateable mission stops updating, and the mission
		/// reference is cleared whatever the mission type.
		/// </summary>
		public void OnActorExitedPlay(ActorComponent actor)
		{
			GeoUpdateableMission geoUpdateableMission = this.ActiveMission as GeoUpdateableMission;
			if (geoUpdateableMission != null)
			{
				geoUpdateableMission.EndUpdating();
			}
			this.ActiveMission = null;
		}
	}
}
