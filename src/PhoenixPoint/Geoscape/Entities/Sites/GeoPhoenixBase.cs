/*
 * Runs a base that sits on a geoscape site. It owns the facility layout and the stats derived from
 * it, and keeps both in step with facility, power and site events. Building, repairing and
 * scrapping go through the owner's wallet. InitFacility and UninitFacility hook each facility's
 * events to handlers here, and those handlers call UpdateStats, RoutePower and the soldier and
 * vehicle auto-assignment passes. Hourly and daily updates drive facility updates, healing,
 * stamina, training, repair and skill points. The shared _suppressStatsUpdate flag batches bulk
 * changes into one stats update, and OnActorInitialized must run before OnActorEnteredPlay, which
 * applies any data given to ProcessInstanceData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Serialization.General;
using Base.UI;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Geoscape.Entities.Abilities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Sites
{
	/// <summary>
	/// Only one per game object, since the site is found with GetComponent&lt;GeoSite&gt; and other
	/// bases are found with GetComponent&lt;GeoPhoenixBase&gt;.
	/// </summary>
	[DisallowMultipleComponent]
	public class GeoPhoenixBase : DefineableBehavior, IActorLifecycleListener
	{
		/// <summary>
		/// Snapshot written by RecordInstanceData and read back by ProcessInstanceData.
		/// </summary>
		[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
		public class InstanceData
		{
			public GeoPhoenixBaseLayout Layout;
			/// <summary>
			/// Applied to MistRepeller.Range.Range in OnActorEnteredPlay, after the repeller has
			/// been initialised with the site.
			/// </summary>
			public EarthUnits MistRepellerRange;
			public bool AutoAssignEnabled;
			public LocalizedTextBind LocationDescription;
		}

		public delegate void GeoPhoenixBaseEventHander(GeoPhoenixBase pxBase);

		/// <summary>
		/// Scratch lists reused by the auto-assignment passes. Both passes clear them before and
		/// after use, so they hold nothing between calls.
		/// </summary>
		private List<GeoCharacter> _unassignedCharacters = new List<GeoCharacter>();

		private List<GeoCharacter> _assignedCharacters = new List<GeoCharacter>();

		private List<GeoVehicle> _unassignedVehicles = new List<GeoVehicle>();

		private List<GeoVehicle> _assignVehicles = new List<GeoVehicle>();

		/// <summary>
		/// Maps each character to the soldier component whose slot holds them.
		/// Facility_SoldierSlotChanged keeps it current, and it is used to release slots when
		/// characters or vehicles leave.
		/// </summary>
		public Dictionary<GeoCharacter, UseSoldiersFacilityComponent> AssignmentCache = new Dictionary<GeoCharacter, UseSoldiersFacilityComponent>();

		/// <summary>
		/// Rebuilt each hour so the facility collection is snapshotted before any facility updates.
		/// </summary>
		private List<GeoPhoenixFacility> _updatingFacilities = new List<GeoPhoenixFacility>();

		/// <summary>
		/// While true, UpdateStats does nothing. Bulk changes set it so that stats are recomputed
		/// once, after every facility is in place.
		/// </summary>
		private bool _suppressStatsUpdate;

		public LocalizedTextBind LocationDescription;

		/// <summary>
		/// Last reported underpowered state. OnUnderpoweredChanged fires only when
		/// Stats.Underpowered differs from it.
		/// </summary>
		private bool _underpowered;

		/// <summary>
		/// Kept from ProcessInstanceData so OnActorEnteredPlay can restore the mist repeller range.
		/// </summary>
		private InstanceData _instanceData;

		public GeoPhoenixBaseLayout Layout { get; private set; }

		public GeoPhoenixBaseDef PhoenixBaseDef => this.Def<GeoPhoenixBaseDef>();

		public PhoenixBaseStats Stats { get; private set; }

		public bool AutoAssignEnabled { get; private set; }

		public MistRepeller MistRepeller { get; private set; }

		public IEnumerable<GeoVehicle> VehiclesAtBase => Site.Vehicles.Where((GeoVehicle v) => !v.Travelling);

		/// <summary>
		/// The site's own units plus the units aboard parked vehicles, keeping only GeoCharacter.
		/// Mutogs and ground vehicles are included and are filtered by ClassDef where needed.
		/// </summary>
		public IEnumerable<GeoCharacter> SoldiersInBase => Site.TacUnits.Concat(VehiclesAtBase.SelectMany((GeoVehicle s) => s.TacUnits)).OfType<GeoCharacter>();

		public bool CanCreateBaseDefense => SoldiersInBase.Any();

		public GeoSite Site { get; private set; }

		public event GeoPhoenixBaseEventHander AutoAssignChanged;

		public event GeoPhoenixFacility.FacilityStateEventHandler OnFacilityStateChanged;

		public event GeoPhoenixFacility.FacilityEventHandler OnFacilitySoldierSlotChanged;

		public bool IsBaseBuilding => Stats.IsConstructing;

		public event Action<GeoPhoenixBase> OnUnderpoweredChanged;

		/// <summary>
		/// Template name and motto replace the site's only when their localization key is
		/// non-empty. Any existing layout has its facilities unhooked before it is dropped. Stats
		/// updates are suppressed while the new layout is hooked up and powered, then computed
		/// once.
		/// </summary>
		public void InitWithTemplate(GeoPhoenixBaseTemplate template)
		{
			if (!string.IsNullOrEmpty(template.Name?.LocalizationKey))
			{
				Site.SiteName = template.Name;
			}
			if (!string.IsNullOrEmpty(template.Motto?.LocalizationKey))
			{
				Site.Motto = template.Motto;
			}
			_suppressStatsUpdate = true;
			if (Layout != null)
			{
				foreach (GeoPhoenixFacility facility in Layout.Facilities)
				{
					UninitFacility(facility);
				}
				Layout = null;
				Stats = null;
			}
			// The site's random seed is passed so the layout is generated from it.
			Layout = template.CreateBaseLayout(PhoenixBaseDef.LayoutDef, Site.RandomSeed);
			Stats = new PhoenixBaseStats(Layout, PhoenixBaseDef);
			foreach (GeoPhoenixFacility facility in Layout.Facilities)
			{
				InitFacility(facility);
			}
			// Every facility with a positive power cost is switched on first. The RoutePower call
			// at the end then switches off facilities by routing priority until the deficit is
			// covered.
			foreach (GeoPhoenixFacility facility in Layout.Facilities)
			{
				if (facility.Def.PowerCost > 0)
				{
					facility.SetPowered(powered: true);
				}
			}
			_suppressStatsUpdate = false;
			UpdateStats();
			RoutePower();
		}

		/// <summary>
		/// Places and hooks up a facility without the wallet charge, construction start or power
		/// check that ConstructFacility performs.
		/// </summary>
		private GeoPhoenixFacility PlaceFacility(PhoenixFacilityDef facilityDef, Vector2Int position, PhoenixBaseLayoutRotation rotation = PhoenixBaseLayoutRotation.Rot0)
		{
			GeoPhoenixFacility geoPhoenixFacility = Layout.PlaceFacility(facilityDef, position, false, rotation);
			InitFacility(geoPhoenixFacility);
			return geoPhoenixFacility;
		}

		/// <summary>
		/// Checks only that the owner can afford the cost. Placement is not checked here.
		/// </summary>
		public bool CanBuildFacility(PhoenixFacilityDef facilityDef)
		{
			return Site.Owner.Wallet.HasResources(facilityDef.ResourceCost);
		}

		/// <summary>
		/// Takes the cost without checking the wallet, so CanBuildFacility is the matching test.
		/// The new facility is powered only if the spare power covers its cost, which means
		/// building never creates a deficit. BuildInstant completes it at once.
		/// </summary>
		public GeoPhoenixFacility ConstructFacility(PhoenixFacilityDef facilityDef, Vector2Int position, PhoenixBaseLayoutRotation rotation = PhoenixBaseLayoutRotation.Rot0)
		{
			Site.Owner.Wallet.Take(facilityDef.ResourceCost, OperationReason.Purchase);
			AmplitudeWebClient instance = AmplitudeWebClient.Instance;
			if (instance.Enabled)
			{
				// When the web client is enabled it is told the cost taken, tagged "Build".
				instance.OnResourcesTaken(facilityDef.ResourceCost, "Build");
			}
			GeoPhoenixFacility geoPhoenixFacility = Layout.PlaceFacility(facilityDef, position, true, rotation);
			InitFacility(geoPhoenixFacility);
			geoPhoenixFacility.FacilityUnderConstruction();
			if (geoPhoenixFacility.CanBePowered && geoPhoenixFacility.Def.PowerCost <= Stats.RemainingPower)
			{
				geoPhoenixFacility.SetPowered(powered: true);
			}
			if (GameUtl.BuildInstant)
			{
				geoPhoenixFacility.CompleteFacility();
			}
			return geoPhoenixFacility;
		}

		public bool CanRepairFacility(GeoPhoenixFacility facility)
		{
			// Returns false for a facility that is not damaged or is already being repaired,
			// before the cost is checked.
			if (!facility.IsDamaged || facility.IsRepairing)
			{
				return false;
			}
			ResourcePack repairCost = facility.GetRepairCost();
			return Site.Owner.Wallet.HasResources(repairCost);
		}

		/// <summary>
		/// Charges the repair cost with no affordability check; CanRepairFacility is the matching
		/// test.
		/// </summary>
		public void RepairFacility(GeoPhoenixFacility facility)
		{
			ResourcePack repairCost = facility.GetRepairCost();
			Site.Owner.Wallet.Take(repairCost, OperationReason.Purchase);
			AmplitudeWebClient instance = AmplitudeWebClient.Instance;
			if (instance.Enabled)
			{
				instance.OnResourcesTaken(repairCost, "RepairFacility");
			}
			facility.StartRepair();
			if (GameUtl.BuildInstant)
			{
				facility.CompleteFacility();
			}
		}

		/// <summary>
		/// Throws for a facility marked CannotDemolish. A refund is paid only when scrap is true
		/// and the facility had a cost. Site_StateChanged calls this without scrap, so a destroyed
		/// base refunds nothing.
		/// </summary>
		public void RemoveFacility(GeoPhoenixFacility facility, bool scrap = false)
		{
			if (facility.CannotDemolish)
			{
				throw new Exception("Tried to destroy facility that cannot be demolished: " + facility.Def.name);
			}
			if (scrap && !facility.Def.ResourceCost.IsEmpty)
			{
				ResourcePack refundForFacilityScrap = GetRefundForFacilityScrap(facility);
				Site.Owner.Wallet.Give(refundForFacilityScrap, OperationReason.Scrap);
				AmplitudeWebClient instance = AmplitudeWebClient.Instance;
				if (instance.Enabled)
				{
					instance.OnResourcesGiven(refundForFacilityScrap, "Demolish");
				}
			}
			facility.DestroyFacility();
			// The facility is removed from the layout before its handlers are unhooked and stats
			// are recomputed, so the new stats no longer count it.
			Layout.RemoveFacility(facility);
			UninitFacility(facility);
			UpdateStats();
		}

		/// <summary>
		/// Built facilities refund health times ScrapRefundResourcesPercentage. Under construction,
		/// the built share is refunded at that rate and the unbuilt share in full. For example,
		/// with construction at 0.3 and a rate of 0.5, the fraction is 0.15 + 0.7 = 0.85. The
		/// fraction is then rounded up to hundredths, so 0.333 becomes 0.34, and multiplied into
		/// the cost. An empty cost gives an empty pack.
		/// </summary>
		public ResourcePack GetRefundForFacilityScrap(GeoPhoenixFacility facility)
		{
			ResourcePack result = new ResourcePack();
			if (!facility.Def.ResourceCost.IsEmpty)
			{
				float refundPart = facility.HealthPercentage * PhoenixBaseDef.ScrapRefundResourcesPercentage;
				if (facility.State == GeoPhoenixFacility.FacilityState.UnderContstruction)
				{
					refundPart = facility.ConstructionPercentage * PhoenixBaseDef.ScrapRefundResourcesPercentage;
					refundPart += 1f - facility.ConstructionPercentage;
				}
				refundPart = Mathf.Ceil(refundPart * 100f) / 100f;
				result = facility.Def.ResourceCost * refundPart;
			}
			return result;
		}

		public void BaseDailyUpdate()
		{
			// Skill points are added only when the owner is a GeoPhoenixFaction.
			if (Site.Owner is GeoPhoenixFaction geoPhoenixFaction)
			{
				geoPhoenixFaction.Skillpoints += Stats.GainSP;
			}
		}

		public void BaseHourlyUpdate()
		{
			_updatingFacilities.Clear();
			// Facilities are copied out before updating, so state changes during UpdateFacility do
			// not disturb the enumeration. Cheaper power users update first.
			_updatingFacilities.AddRange(from f in Layout.Facilities
				where f.IsUpdating
				orderby f.Def.PowerCost
				select f);
			foreach (GeoPhoenixFacility updatingFacility in _updatingFacilities)
			{
				updatingFacility.UpdateFacility();
			}
			SoldiersRecoverHealthGlobal();
			SoldiersRecoverStaminaGlobal();
			SoldiersTrainGlobal();
			VehiclesRepairGlobal();
		}

		/// <summary>
		/// Pushes storage capacity and mist repeller range to the site and repeller, and trims
		/// storage to capacity. SiteProduction is reassigned only when the count, a type or a value
		/// differs from ResourceOutput, so unchanged output leaves the site's pack untouched.
		/// </summary>
		public void UpdateStats()
		{
			if (!_suppressStatsUpdate)
			{
				Stats.Update();
				Site.StorageProvided = Stats.ItemCapacity;
				MistRepeller.RangeIncrease = Stats.MistRepellerRangeIncrease;
				TrimStorage();
				ResourcePack siteProduction = Site.SiteProduction;
				if (siteProduction.Count != Stats.ResourceOutput.Count)
				{
					Site.SiteProduction = Stats.ResourceOutput;
				}
				else
				{
					for (int i = 0; i < Stats.ResourceOutput.Count; i++)
					{
						if (siteProduction[i].Type != Stats.ResourceOutput[i].Type || siteProduction[i] != Stats.ResourceOutput[i])
						{
							Site.SiteProduction = Stats.ResourceOutput;
							break;
						}
					}
				}
				if (_underpowered != Stats.Underpowered)
				{
					_underpowered = Stats.Underpowered;
					this.OnUnderpoweredChanged?.Invoke(this);
				}
			}
		}

		/// <summary>
		/// Free stamina goes to characters with fatigue below max who hold no worker slot. It is
		/// skipped when their user slot belongs to a facility whose heal component already restores
		/// stamina, so they are not healed twice.
		/// </summary>
		private void SoldiersRecoverStamina()
		{
			UseSoldiersFacilityComponent[] soldierFacilities = Layout.QueryFacilitiesWithComponent<UseSoldiersFacilityComponent>().ToArray();
			foreach (GeoCharacter soldier in SoldiersInBase)
			{
				if (soldier.Fatigue != null && (float)soldier.Fatigue.Stamina.Value != (float)soldier.Fatigue.Stamina.Max && !soldierFacilities.Any((UseSoldiersFacilityComponent s) => s.IsSoldierInAnySlot(soldier, UseSoldiersFacilityComponent.SlotType.Worker)))
				{
					UseSoldiersFacilityComponent useSoldiersFacilityComponent = soldierFacilities.FirstOrDefault((UseSoldiersFacilityComponent f) => f.IsSoldierInAnySlot(soldier, UseSoldiersFacilityComponent.SlotType.User));
					if (useSoldiersFacilityComponent != null)
					{
						HealFacilityComponent healComponent = useSoldiersFacilityComponent.Facility.GetComponent<HealFacilityComponent>();
						if (healComponent != null && healComponent.StaminaHealOutput > 0f)
						{
							continue;
						}
					}
					soldier.Fatigue.Stamina.AddRestrictedToMax(PhoenixBaseDef.FreeSoldiersStaminaHeal);
				}
			}
		}

		private void SoldiersRecoverStaminaGlobal()
		{
			// A zero stamina heal skips the loop. Gains are capped at max by AddRestrictedToMax.
			if (Stats.HealSoldiersStamina == 0)
			{
				return;
			}
			foreach (GeoCharacter soldier in SoldiersInBase)
			{
				if (soldier.Fatigue != null && (float)soldier.Fatigue.Stamina.Value != (float)soldier.Fatigue.Stamina.Max)
				{
					soldier.Fatigue.Stamina.AddRestrictedToMax(Stats.HealSoldiersStamina);
				}
			}
		}

		private void SoldiersRecoverHealthGlobal()
		{
			// Humans and mutogs are healed from separate stats, and each group is skipped when its
			// amount is not positive. Characters at full health are not touched.
			if (Stats.HealSoldiersHP > 0)
			{
				foreach (GeoCharacter humanCharacter in from s in SoldiersInBase
					where s.ClassDef.IsHuman
					select s)
				{
					if ((float)humanCharacter.Health.Value != (float)humanCharacter.Health.Max)
					{
						humanCharacter.Heal(Stats.HealSoldiersHP);
					}
				}
			}
			if (Stats.HealMutogHP <= 0)
			{
				return;
			}
			foreach (GeoCharacter mutogCharacter in from s in SoldiersInBase
				where s.ClassDef.IsMutog
				select s)
			{
				if ((float)mutogCharacter.Health.Value != (float)mutogCharacter.Health.Max)
				{
					mutogCharacter.Heal(Stats.HealMutogHP);
				}
			}
		}

		private void SoldiersTrainGlobal()
		{
			// Characters without progression or at max level get no experience.
			if (Stats.TrainSoldiersXP == 0)
			{
				return;
			}
			foreach (GeoCharacter soldier in SoldiersInBase)
			{
				if (soldier.Progression != null && !soldier.Progression.LevelProgression.IsMaxLevel)
				{
					soldier.Progression.LevelProgression.AddExperience(Stats.TrainSoldiersXP);
				}
			}
		}

		private void VehiclesRepairGlobal()
		{
			// An aircraft's maintenance points fall by RepairAircraftHP each hour while above
			// zero. For example, 5 points with a repair of 3 leaves 2.
			if (Stats.RepairAircraftHP > 0)
			{
				foreach (GeoVehicle baseAircraft in VehiclesAtBase)
				{
					if (!(baseAircraft.Stats.MaintenancePoints <= 0f))
					{
						baseAircraft.AddMaintenancePoints(-1 * Stats.RepairAircraftHP);
					}
				}
			}
			if (Stats.RepairVehiclesHP <= 0)
			{
				return;
			}
			// Ground vehicles are units in the base, so they are repaired through Heal like
			// soldiers, from RepairVehiclesHP.
			foreach (GeoCharacter vehicleCharacter in from s in SoldiersInBase
				where s.ClassDef.CheckIsVehicle()
				select s)
			{
				if ((float)vehicleCharacter.Health.Value != (float)vehicleCharacter.Health.Max)
				{
					vehicleCharacter.Heal(Stats.RepairVehiclesHP);
				}
			}
		}

		/// <summary>
		/// Capacity is the sum of StorageHealth over all of the owner's functioning bases, with a
		/// base lacking stats counting 0, because the owner's item storage covers them all. A site
		/// with no owner is skipped.
		/// </summary>
		private void TrimStorage()
		{
			if (Site.Owner == null)
			{
				return;
			}
			_ = Site.Owner.GetItemStorage(Site);
			int count = Site.Owner.Sites.Where((GeoSite s) => s.Type == GeoSiteType.PhoenixBase && s.State == GeoSiteState.Functioning).Select((GeoSite s) => s.GetComponent<GeoPhoenixBase>()).ToArray()
				.Sum((GeoPhoenixBase p) => p.Stats?.StorageHealth ?? 0);
			Site.Owner.GetItemStorage(Site).TrimStorageToCapacity(count);
		}

		/// <summary>
		/// Refreshes every facility's component output, then recomputes stats and sheds power in
		/// case output fell.
		/// </summary>
		public void UpdateFacilityComponentOutput()
		{
			foreach (GeoPhoenixFacility facility in Layout.Facilities)
			{
				facility.UpdateFacilityComponentOutput();
			}
			UpdateStats();
			RoutePower();
		}

		public void SetAutoAssign(bool autoAssign, bool invokeEvent = true)
		{
			// Does nothing when the value is unchanged. Enabling runs a pass at once, and
			// AutoAssignChanged fires on every change.
			if (AutoAssignEnabled != autoAssign)
			{
				AutoAssignEnabled = autoAssign;
				if (AutoAssignEnabled)
				{
					AutoAssignSoldiers();
				}
				this.AutoAssignChanged?.Invoke(this);
			}
		}

		/// <summary>
		/// Fills user slots in facilities of higher AutoAssignPriority first. Candidates are
		/// characters in no slot plus those currently in a user slot, so worker assignments are
		/// never moved. Each facility picks from the remaining pool, fills slots from 0, and sets
		/// its leftover slots up to UserSlots to empty. For example, with 3 slots and 2 picks,
		/// slots 0 and 1 are filled and slot 2 is cleared. Facilities reached after the pool
		/// empties keep their current users.
		/// </summary>
		public void AutoAssignSoldiers()
		{
			IOrderedEnumerable<UseSoldiersFacilityComponent> facilitiesByPriority = from f in Layout.QueryFacilitiesWithComponent<UseSoldiersFacilityComponent>()
				orderby f.Def.AutoAssignPriority descending
				select f;
			_unassignedCharacters.Clear();
			_unassignedCharacters.AddRange(from soldier in SoldiersInBase
				where !AssignmentCache.ContainsKey(soldier)
				select soldier);
			// A character in the cache is never in the first list, so no candidate is added twice.
			_unassignedCharacters.AddRange((from s in AssignmentCache
				where s.Value.IsSoldierAssignedToSlot(s.Key, UseSoldiersFacilityComponent.SlotType.User)
				select s).Select((KeyValuePair<GeoCharacter, UseSoldiersFacilityComponent> s) => s.Key));
			if (_unassignedCharacters.Count == 0)
			{
				return;
			}
			foreach (UseSoldiersFacilityComponent soldierFacility in facilitiesByPriority)
			{
				if (_unassignedCharacters.Count == 0)
				{
					break;
				}
				_assignedCharacters.Clear();
				soldierFacility.PickAutoAssignUsers(_unassignedCharacters, _assignedCharacters);
				int userSlot = 0;
				while (userSlot < _assignedCharacters.Count)
				{
					GeoCharacter geoCharacter = _assignedCharacters[userSlot];
					// The AutomaticAssign source stops Facility_SoldierSlotChanged from starting
					// another pass or turning auto-assign off.
					soldierFacility.AssignSoldierSlot(userSlot, geoCharacter, UseSoldiersFacilityComponent.SlotType.User, UseSoldiersFacilityComponent.SlotChangeSource.AutomaticAssign);
					_unassignedCharacters.Remove(geoCharacter);
					userSlot++;
				}
				while (userSlot < soldierFacility.Def.UserSlots)
				{
					soldierFacility.AssignSoldierSlot(userSlot, null, UseSoldiersFacilityComponent.SlotType.User, UseSoldiersFacilityComponent.SlotChangeSource.AutomaticAssign);
					userSlot++;
				}
			}
			_unassignedCharacters.Clear();
		}

		/// <summary>
		/// Runs whether or not AutoAssignEnabled is set. Slot components are visited in query
		/// order, each picking aircraft and then ground vehicles from what is left. A pick already
		/// assigned to any component is left in place but still leaves the pool, so it is offered
		/// to no later component.
		/// </summary>
		public void AutoAssignVehicles()
		{
			IEnumerable<VehicleSlotFacilityComponent> vehicleComponents = Layout.QueryFacilitiesWithComponent<VehicleSlotFacilityComponent>();
			_unassignedVehicles.Clear();
			_unassignedVehicles.AddRange(VehiclesAtBase);
			_unassignedCharacters.Clear();
			_unassignedCharacters.AddRange(SoldiersInBase.Where((GeoCharacter f) => f.ClassDef.IsVehicle).ToList());
			foreach (VehicleSlotFacilityComponent slotComponent in vehicleComponents)
			{
				if (_unassignedVehicles.Count > 0)
				{
					_assignVehicles.Clear();
					slotComponent.PickAutoAssignAircafts(_unassignedVehicles, _assignVehicles);
					foreach (GeoVehicle assign in _assignVehicles)
					{
						if (vehicleComponents.FirstOrDefault((VehicleSlotFacilityComponent v) => v.IsAssigned(assign)) == null)
						{
							slotComponent.AssignAircraft(assign);
						}
						_unassignedVehicles.Remove(assign);
					}
				}
				if (_unassignedCharacters.Count <= 0)
				{
					continue;
				}
				_assignedCharacters.Clear();
				slotComponent.PickAutoAssignVehicles(_unassignedCharacters, _assignedCharacters);
				foreach (GeoCharacter groundVehicleCharacter in _assignedCharacters)
				{
					if (vehicleComponents.FirstOrDefault((VehicleSlotFacilityComponent v) => v.IsAssigned(groundVehicleCharacter)) == null)
					{
						slotComponent.AssignGroundVehicle(groundVehicleCharacter);
					}
					_unassignedCharacters.Remove(groundVehicleCharacter);
				}
			}
			_unassignedVehicles.Clear();
			_unassignedCharacters.Clear();
		}

		/// <summary>
		/// Sheds load while output is short. powerDeficit starts as the deficit, so it is positive only when
		/// consumption exceeds output. Facilities are switched off in ascending
		/// PowerRoutingPriority until the deficit is covered. For example, with RemainingPower -15
		/// and costs of 10 and 10, both are unpowered and powerDeficit ends at -5. Returns true only when
		/// something was switched off.
		/// </summary>
		public bool RoutePower()
		{
			// The deficit is taken once, before the loop, and reduced by each facility's
			// PowerCost, because stats are not refreshed while facilities are switched off.
			int powerDeficit = -Stats.RemainingPower;
			bool switchedOff = false;
			// Suppression turns any UpdateStats reached during the loop, such as through
			// Facility_PowerStateChanged, into a no-op until the single update below.
			_suppressStatsUpdate = true;
			foreach (GeoPhoenixFacility powerableFacility in from f in Layout?.Facilities
				where f.CanBePowered
				orderby f.Def.PowerRoutingPriority
				select f)
			{
				// Once the deficit is covered, the remaining facilities are left as they are. This
				// method never switches anything on.
				if (powerDeficit > 0)
				{
					switchedOff = true;
					powerableFacility.SetPowered(powered: false);
					powerDeficit -= powerableFacility.Def.PowerCost;
				}
			}
			_suppressStatsUpdate = false;
			if (switchedOff)
			{
				UpdateStats();
			}
			return switchedOff;
		}

		/// <summary>
		/// Returns the per-hour amount the hourly update would apply: 0 at full health, otherwise
		/// the heal stat for humans, vehicles or mutogs, checked in that order. Any other class
		/// gets 0.
		/// </summary>
		public int GetCharacterHealingPerHour(GeoCharacter character)
		{
			if ((float)character.Health == (float)character.Health.Max)
			{
				return 0;
			}
			int healing = 0;
			if (character.ClassDef.IsHuman)
			{
				healing += Stats.HealSoldiersHP;
			}
			else if (character.ClassDef.IsVehicle)
			{
				healing += Stats.RepairVehiclesHP;
			}
			else if (character.ClassDef.IsMutog)
			{
				healing += Stats.HealMutogHP;
			}
			return healing;
		}

		/// <summary>
		/// Must be paired with UninitFacility, or handlers end up subscribed twice. Corridors get
		/// no state or power handlers, but every facility reports output changes.
		/// </summary>
		private void InitFacility(GeoPhoenixFacility facility)
		{
			facility.Initialize(this);
			if (!facility.IsCorridor)
			{
				facility.OnFacilityStateUpdated += Facility_StateUpdated;
				facility.OnPowerStateChanged += Facility_PowerStateChanged;
			}
			facility.OnFacilityOutputUpdated += Facility_OnFacilityOutputUpdated;
			UseSoldiersFacilityComponent soldierComponent = facility.GetComponent<UseSoldiersFacilityComponent>();
			if (soldierComponent != null)
			{
				soldierComponent.OnSoldierSlotChanged += Facility_SoldierSlotChanged;
			}
			VehicleSlotFacilityComponent vehicleSlotComponent = facility.GetComponent<VehicleSlotFacilityComponent>();
			if (vehicleSlotComponent != null)
			{
				vehicleSlotComponent.OnSlotFinishedRepairing += Facility_VehicleFinishedRepairing;
			}
		}

		private void Facility_OnFacilityOutputUpdated(GeoPhoenixFacility facility, GeoFacilityComponent component)
		{
			// Only facilities with a power component change supply, so only they trigger
			// re-routing.
			if (facility.GetComponent<PowerFacilityComponent>() != null)
			{
				RoutePower();
			}
		}

		private void UninitFacility(GeoPhoenixFacility facility)
		{
			facility.Uninitialize();
			if (!facility.IsCorridor)
			{
				facility.OnFacilityStateUpdated -= Facility_StateUpdated;
				facility.OnPowerStateChanged -= Facility_PowerStateChanged;
			}
			facility.OnFacilityOutputUpdated -= Facility_OnFacilityOutputUpdated;
			UseSoldiersFacilityComponent soldierComponent = facility.GetComponent<UseSoldiersFacilityComponent>();
			if (soldierComponent != null)
			{
				soldierComponent.OnSoldierSlotChanged -= Facility_SoldierSlotChanged;
			}
			VehicleSlotFacilityComponent vehicleSlotComponent = facility.GetComponent<VehicleSlotFacilityComponent>();
			if (vehicleSlotComponent != null)
			{
				vehicleSlotComponent.OnSlotFinishedRepairing -= Facility_VehicleFinishedRepairing;
			}
		}

		/// <summary>
		/// On destruction every demolishable facility is removed without refund. The facilities are
		/// copied to an array first because RemoveFacility changes the layout. Each removal's stats
		/// update is suppressed, and one update runs at the end.
		/// </summary>
		private void Site_StateChanged(GeoSite site)
		{
			if (site.State == GeoSiteState.Destroyed)
			{
				_suppressStatsUpdate = true;
				GeoPhoenixFacility[] facilitiesToRemove = Layout?.Facilities.ToArray();
				foreach (GeoPhoenixFacility geoPhoenixFacility in facilitiesToRemove)
				{
					if (!geoPhoenixFacility.CannotDemolish)
					{
						RemoveFacility(geoPhoenixFacility);
					}
				}
				_suppressStatsUpdate = false;
				UpdateStats();
			}
		}

		private void Facility_SoldierSlotChanged(UseSoldiersFacilityComponent component, UseSoldiersFacilityComponent.SoldierSlotChangedContext context)
		{
			// The old occupant's cache entry is dropped before the new one is written, so a
			// character appears once in the cache.
			if (context.OldValue != null && AssignmentCache.ContainsKey(context.OldValue))
			{
				AssignmentCache.Remove(context.OldValue);
			}
			if (context.NewValue != null)
			{
				AssignmentCache[context.NewValue] = component;
			}
			// A manual change turns auto-assign off, which also fails the next check. As a result,
			// only sources other than User and AutomaticAssign, such as External, trigger a fresh
			// pass.
			if (context.Source == UseSoldiersFacilityComponent.SlotChangeSource.User && AutoAssignEnabled)
			{
				SetAutoAssign(autoAssign: false);
			}
			if (context.Source != UseSoldiersFacilityComponent.SlotChangeSource.AutomaticAssign && AutoAssignEnabled)
			{
				AutoAssignSoldiers();
			}
			this.OnFacilitySoldierSlotChanged?.Invoke(component.Facility);
		}

		private void Facility_VehicleFinishedRepairing(int slotIndex, bool ground)
		{
			AutoAssignVehicles();
		}

		private void Facility_StateUpdated(GeoPhoenixFacility facility, GeoPhoenixFacility.FacilityState prevState)
		{
			// When construction finishes, a powered facility is switched off if power is already
			// short, and an unpowered one is switched on if spare power covers it. These checks
			// read the stats as last updated, since UpdateStats runs further down.
			if (prevState == GeoPhoenixFacility.FacilityState.UnderContstruction && facility.State == GeoPhoenixFacility.FacilityState.Functioning && facility.Def.PowerCost > 0)
			{
				if (facility.IsPowered && Stats.RemainingPower < 0)
				{
					facility.SetPowered(powered: false);
				}
				else if (!facility.IsPowered && Stats.RemainingPower >= facility.Def.PowerCost)
				{
					facility.SetPowered(powered: true);
				}
			}
			UseSoldiersFacilityComponent soldierComponent = facility.GetComponent<UseSoldiersFacilityComponent>();
			if (facility.State == GeoPhoenixFacility.FacilityState.Damaged || facility.State == GeoPhoenixFacility.FacilityState.Destroyed)
			{
				// Damaged or destroyed facilities release all soldiers, with the External source,
				// and vehicles are reassigned around them.
				if (soldierComponent != null)
				{
					soldierComponent.UnassignAllSoldiers(UseSoldiersFacilityComponent.SlotChangeSource.External);
				}
				if (facility.GetComponent<VehicleSlotFacilityComponent>() != null)
				{
					AutoAssignVehicles();
				}
			}
			else if (facility.State == GeoPhoenixFacility.FacilityState.Functioning)
			{
				// A facility that became functional while powered into a deficit is switched off
				// instead of receiving assignments.
				if (facility.IsPowered && Stats.RemainingPower < 0)
				{
					facility.SetPowered(powered: false);
				}
				else
				{
					if (soldierComponent != null && AutoAssignEnabled)
					{
						AutoAssignSoldiers();
					}
					if (facility.GetComponent<VehicleSlotFacilityComponent>() != null)
					{
						AutoAssignVehicles();
					}
				}
			}
			UpdateStats();
			// Power is re-routed after a change to a power facility, except while it is repairing.
			if (facility.State != GeoPhoenixFacility.FacilityState.Repairing && facility.GetComponent<PowerFacilityComponent>() != null)
			{
				RoutePower();
			}
			this.OnFacilityStateChanged?.Invoke(facility, prevState);
			AmplitudeWebClient instance = AmplitudeWebClient.Instance;
			if (instance.Enabled)
			{
				// The web client is told of completed construction or destruction by the facility
				// def name.
				if (prevState == GeoPhoenixFacility.FacilityState.UnderContstruction && facility.State == GeoPhoenixFacility.FacilityState.Functioning)
				{
					instance.OnFacilityComplete(facility.Def.name);
				}
				else if (facility.State == GeoPhoenixFacility.FacilityState.Destroyed)
				{
					instance.OnFacilityDemolish(facility.Def.name);
				}
			}
		}

		private void Facility_PowerStateChanged(GeoPhoenixFacility facility)
		{
			UpdateStats();
		}

		/// <summary>
		/// The removed character's slot is released, then assignments are re-run. The vehicle pass
		/// is re-run only for vehicle characters.
		/// </summary>
		private void Site_OnCharacterRemoved(IGeoCharacterContainer container, GeoCharacter character)
		{
			if (AssignmentCache.ContainsKey(character))
			{
				AssignmentCache[character].UnassignSoldier(character, UseSoldiersFacilityComponent.SlotChangeSource.External);
			}
			if (AutoAssignEnabled)
			{
				AutoAssignSoldiers();
			}
			if (character.ClassDef.IsVehicle)
			{
				AutoAssignVehicles();
			}
			Site.RefreshVisuals();
		}

		private void Site_OnCharacterAdded(IGeoCharacterContainer container, GeoCharacter character)
		{
			if (AutoAssignEnabled)
			{
				AutoAssignSoldiers();
			}
			if (character.ClassDef.IsVehicle)
			{
				AutoAssignVehicles();
			}
			Site.RefreshVisuals();
		}

		/// <summary>
		/// Ignored unless the site is functioning. The departing aircraft, the soldiers aboard it
		/// and its ground vehicles are all released from slots before the passes refill them from
		/// what is still at the base.
		/// </summary>
		private void Site_OnVehicleLeft(GeoSite site, GeoVehicle vehicle)
		{
			if (site.State != GeoSiteState.Functioning)
			{
				return;
			}
			IEnumerable<VehicleSlotFacilityComponent> vehicleSlotComponents = Layout.QueryFacilitiesWithComponent<VehicleSlotFacilityComponent>();
			VehicleSlotFacilityComponent vehicleSlotFacilityComponent = vehicleSlotComponents.FirstOrDefault((VehicleSlotFacilityComponent v) => v.IsAssigned(vehicle));
			if (vehicleSlotFacilityComponent != null)
			{
				vehicleSlotFacilityComponent.UnassignAircraft(vehicle);
			}
			foreach (GeoCharacter soldier in vehicle.Soldiers)
			{
				if (AssignmentCache.ContainsKey(soldier))
				{
					AssignmentCache[soldier].UnassignSoldier(soldier, UseSoldiersFacilityComponent.SlotChangeSource.External);
				}
			}
			foreach (GeoCharacter groundVehicle in vehicle.GroundVehicles)
			{
				vehicleSlotFacilityComponent = vehicleSlotComponents.FirstOrDefault((VehicleSlotFacilityComponent v) => v.IsAssigned(groundVehicle));
				if (vehicleSlotFacilityComponent != null)
				{
					vehicleSlotFacilityComponent.UnassignGroundVehicle(groundVehicle);
				}
			}
			if (AutoAssignEnabled)
			{
				AutoAssignSoldiers();
			}
			AutoAssignVehicles();
			Site.RefreshVisuals();
		}

		/// <summary>
		/// Refills slots with the new arrivals, only while the site is functioning.
		/// </summary>
		private void Site_OnVehicleArrived(GeoSite site, GeoVehicle vehicle)
		{
			if (site.State == GeoSiteState.Functioning)
			{
				if (AutoAssignEnabled)
				{
					AutoAssignSoldiers();
				}
				AutoAssignVehicles();
				Site.RefreshVisuals();
			}
		}

		/// <summary>
		/// Relies on OnActorInitialized having set Site and MistRepeller. Site events are
		/// subscribed here and released in OnActorExitedPlay. A restored layout gets stats if it
		/// has none and has its facilities hooked with one stats update at the end. Power is not
		/// re-routed here.
		/// </summary>
		public void OnActorEnteredPlay(ActorComponent actor)
		{
			MistRepeller.Init(Site);
			MistRepeller.MaxRange = PhoenixBaseDef.MaxMistRepellerRange;
			Site.StateChanged += Site_StateChanged;
			Site.OnCharacterRemoved += Site_OnCharacterRemoved;
			Site.OnCharacterAdded += Site_OnCharacterAdded;
			Site.OnVehicleArrived += Site_OnVehicleArrived;
			Site.OnVehicleLeft += Site_OnVehicleLeft;
			if (_instanceData != null)
			{
				MistRepeller.Range.Range = _instanceData.MistRepellerRange;
			}
			if (Layout != null)
			{
				_suppressStatsUpdate = true;
				if (Stats == null)
				{
					Stats = new PhoenixBaseStats(Layout, PhoenixBaseDef);
				}
				foreach (GeoPhoenixFacility facility in Layout.Facilities)
				{
					InitFacility(facility);
				}
				_suppressStatsUpdate = false;
				UpdateStats();
			}
		}

		/// <summary>
		/// Unsubscribes the same site events and unhooks every facility, mirroring
		/// OnActorEnteredPlay, before the layout and repeller are uninitialised.
		/// </summary>
		public void OnActorExitedPlay(ActorComponent actor)
		{
			Site.StateChanged -= Site_StateChanged;
			Site.OnCharacterRemoved -= Site_OnCharacterRemoved;
			Site.OnCharacterAdded -= Site_OnCharacterAdded;
			Site.OnVehicleArrived -= Site_OnVehicleArrived;
			Site.OnVehicleLeft -= Site_OnVehicleLeft;
			if (Layout != null)
			{
				foreach (GeoPhoenixFacility facility in Layout.Facilities)
				{
					UninitFacility(facility);
				}
				Layout.Uninitialize();
			}
			MistRepeller.Uninit();
		}

		/// <summary>
		/// Runs before entering play. It sets the site and the repeller that every other method
		/// uses.
		/// </summary>
		public void OnActorInitialized(ActorComponent actor)
		{
			Site = GetComponent<GeoSite>();
			MistRepeller = new MistRepeller();
		}

		/// <summary>
		/// Prints the stats of the base under the cursor. It prints nothing when there is no site,
		/// and throws when the site has no base.
		/// </summary>
		[ConsoleCommand(Command = "px_base_stats", Description = "Get all phoenix base stats")]
		public static void GetPhoenixBaseStats(IConsole console, params string[] args)
		{
			GeoFaction viewerFaction = GeoLevelController._ConsoleGetLevelController().ViewerFaction;
			GeoSite geoSite = (GeoSite)GameUtl.CurrentLevel().GetComponent<GeoLevelController>().View.SelectSiteAtCursor().Actor;
			if (geoSite != null)
			{
				GeoPhoenixBase phoenixBase = geoSite.GetComponent<GeoPhoenixBase>();
				if (phoenixBase == null)
				{
					throw new ConsoleCommandException("No phoenix base under cursor");
				}
				console.WriteLine($"Aircraft Capacity: {phoenixBase.Stats.AircraftCapacity}");
				console.WriteLine($"Base Attack Warning Time: {phoenixBase.Stats.BaseAttackWarningTime}");
				console.WriteLine($"Contaiment Capacity: {phoenixBase.Stats.ContaimentCapacity}");
				console.WriteLine($"Contaiment Health: {phoenixBase.Stats.ContaimentHealth}");
				console.WriteLine($"Groud Vehicle Capacity: {phoenixBase.Stats.GroundVehicleCapacity}");
				console.WriteLine($"Item Capacity: {phoenixBase.Stats.ItemCapacity}");
				console.WriteLine($"Mist Repeller Range Increase: {phoenixBase.Stats.MistRepellerRangeIncrease}");
				console.WriteLine($"Power Consumption: {phoenixBase.Stats.PowerConsumption}");
				console.WriteLine($"Power Output: {phoenixBase.Stats.PowerOutput}");
				console.WriteLine($"Remaining Power: {phoenixBase.Stats.RemainingPower}");
				foreach (ResourceUnit resourceUnit in phoenixBase.Stats.ResourceOutput)
				{
					console.WriteLine($"{resourceUnit.Type}: {resourceUnit.Value}");
				}
				console.WriteLine($"Scanners Capacity: {phoenixBase.Stats.ScannersCapacity}");
				console.WriteLine($"Soldier Capacity: {phoenixBase.Stats.SoldierCapacity}");
				console.WriteLine($"Storage Health: {phoenixBase.Stats.StorageHealth}");
				console.WriteLine($"Soldier XP: {phoenixBase.Stats.TrainSoldiersXP}");
				console.WriteLine($"Soldier Heal HP: {phoenixBase.Stats.HealSoldiersHP}");
				console.WriteLine($"Mutog Heal HP: {phoenixBase.Stats.HealMutogHP}");
				console.WriteLine($"Stamina Heal: {phoenixBase.Stats.HealSoldiersStamina}");
				console.WriteLine($"SP Gain: {phoenixBase.Stats.GainSP}");
				console.WriteLine($"Repair Aircraft HP: {phoenixBase.Stats.RepairAircraftHP}");
				console.WriteLine($"Repair Vehicle HP: {phoenixBase.Stats.RepairVehiclesHP}");
			}
		}

		public InstanceData RecordInstanceData()
		{
			return new InstanceData
			{
				Layout = Layout,
				MistRepellerRange = MistRepeller.Range.Range,
				AutoAssignEnabled = AutoAssignEnabled,
				LocationDescription = LocationDescription
			};
		}

		/// <summary>
		/// A missing location description is replaced with an empty one, which is also written back
		/// into the data. Stats and facility hooks are left to OnActorEnteredPlay.
		/// </summary>
		public void ProcessInstanceData(InstanceData data)
		{
			if (data.LocationDescription == null)
			{
				data.LocationDescription = new LocalizedTextBind();
			}
			_instanceData = data;
			Layout = data.Layout;
			AutoAssignEnabled = data.AutoAssignEnabled;
			LocationDescription = data.LocationDescription;
		}
	}
}
