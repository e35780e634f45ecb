/*
 * Runs the player's faction on the geoscape: its bases, soldier and vehicle capacity, alien
 * containment and harvesting, food upkeep, diplomacy-driven tags and the UI unlocks those tags
 * control. OnLevelStart attaches handlers, registers the bases, starts an hourly timer and
 * computes stats; OnLevelEnd detaches the same handlers and stops the timer. Base stat events,
 * facility buff changes and base site state changes all lead into UpdateStats, which sums per-base
 * capacities and re-evaluates the LowOnFood and Full flags, raising their events only when a flag
 * flips. A daily update feeds characters from supplies, and the hourly tick advances bases,
 * harvesting, research and manufacturing. RecordExtendedInstanceData and LevelStartLoadedGame
 * carry the same state through save and load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Research.Requirement;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels.Objectives;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels.Factions
{
	/// <summary>
	/// Extends GeoFaction with base management, containment and diplomacy handling. Most derived
	/// numbers (capacities, usage, flags) are recomputed from the bases list rather than stored
	/// incrementally.
	/// </summary>
	public class GeoPhoenixFaction : GeoFaction
	{
		public GeoPhoenixFactionDef FactionDef
		{
			get
			{
				return this.Def as GeoPhoenixFactionDef;
			}
		}

		/// <summary>
		/// Characters whose class is human. GroundVehicles is the exact complement, so each
		/// character is counted in one of the two sequences. Both are re-filtered on every read.
		/// </summary>
		public IEnumerable<GeoCharacter> Soldiers
		{
			get
			{
				return Enumerable.Where<GeoCharacter>(this.Characters, (GeoCharacter s) => s.ClassDef.IsHuman);
			}
		}

		public IEnumerable<GeoCharacter> GroundVehicles
		{
			get
			{
				return Enumerable.Where<GeoCharacter>(this.Characters, (GeoCharacter s) => !s.ClassDef.IsHuman);
			}
		}

		public IEnumerable<GeoPhoenixBase> Bases
		{
			get
			{
				return this._bases;
			}
		}

		public int AircraftVehicleCapacity { get; private set; }

		public int GroundVehicleCapacity { get; private set; }

		public int SoldierCapacity { get; private set; }

		/// <summary>
		/// Recomputed on every read as the sum of the captured units' class Volume. For example,
		/// units of volume 2 and 3 give 5, and an empty containment gives 0.
		/// </summary>
		public int ContaimentUsage
		{
			get
			{
				return Enumerable.Sum<GeoTacUnit>(this.CapturedUnits, (GeoTacUnit u) => u.ClassDef.Volume);
			}
		}

		/// <summary>
		/// Set only by UpdateStats, as the sum of every base's containment capacity.
		/// </summary>
		public int ContaimentCapacity { get; private set; }

		public IReadOnlyCollection<GeoTacUnit> CapturedUnits
		{
			get
			{
				return this._capturedUnits;
			}
		}

		/// <summary>
		/// The captured unit currently being harvested, or null. It is set by HarvestCapturedUnit
		/// and cleared by CancelHarvestingUnit, which runs when that unit is killed.
		/// </summary>
		public GeoTacUnit HarvestingUnit { get; private set; }

		/// <summary>
		/// Game time at which the hourly tick finishes the current harvest. It is reset to
		/// TimeUnit.Zero when a harvest ends or is cancelled.
		/// </summary>
		public TimeUnit FinishHarvetingAt { get; private set; }

		public event GeoPhoenixFaction.FactionFacilityHandler OnFactionFacilityStateChanged;

		public event GeoPhoenixFaction.FactionCaptureUnit OnCaptureUnit;

		public event GeoPhoenixFaction.FactionCaptureUnit OnCaptureUnitLost;

		public event GeoPhoenixFaction.PhoenixBaseHanlder OnFactionBaseUnderpoweredChanged;

		public event GeoPhoenixFaction.RecruitJoinedHandler OnRecruitJoinedFaction;

		/// <summary>
		/// Site of the first Phoenix base. On a new game it is the first owned base site; on load
		/// it is restored from saved data, with fallbacks.
		/// </summary>
		public GeoSite StartingBase { get; private set; }

		public event Action<bool> LowOnFoodChanged;

		public event Action<bool> StorageFullChanged;

		public event Action<bool> LivingQuarterFullChanged;

		public event Action<bool> ContaimentFullChanged;

		/// <summary>
		/// The four flags below are written only by the Evaluate methods. Each of those methods
		/// raises the matching Changed event only when the value actually flips.
		/// </summary>
		public bool LowOnFood { get; private set; }

		public bool StorageFull { get; private set; }

		public bool LivingQuarterFull { get; private set; }

		public bool ContaimentFull { get; private set; }

		/// <summary>
		/// Reads and writes whichever replenisher is current. LevelStartLoadedGame swaps in the
		/// saved replenisher, so a value set before loading does not carry over.
		/// </summary>
		public bool FreeRestoreItems
		{
			get
			{
				return this._replenisher.FreeRestore;
			}
			set
			{
				this._replenisher.FreeRestore = value;
			}
		}

		/// <summary>
		/// Handlers for character, tag and storage changes are attached first, then the base start
		/// runs. After that, the hourly timer is started and the bases are registered.
		/// </summary>
		public override void OnLevelStart()
		{
			this.CharacterAdded += new GeoFaction.FactionControllerCharacterContainerHandler(this.OnCharacterAdded);
			this.CharacterRemoved += new GeoFaction.FactionControllerCharacterContainerHandler(this.OnCharacterRemoved);
			this.GameTags.Changed += new Action(this.OnGameTagsChanged);
			this.ItemStorage.StorageChanged += new Action(this.OnStorageChanged);
			base.OnLevelStart();
			// Adds each starting facility that is not already in the list, so a list restored from
			// a save keeps no duplicates.
			global::Base.Global.AddNotContained<PhoenixFacilityDef>(this.AvailableFacilities, this.FactionDef.StartingFacilities);
			// The timer starts from _tickNextUpdate, which comes from SetupFacilityManager or
			// saved data. The scheduler's own NextUpdate is then read back into the field.
			this._buildingUpdateable = this._level.Timing.Start(new TimingScheduler.UpdateCallback(this.UpdateFactionHourly), this._tickNextUpdate, null);
			this._tickNextUpdate = this._buildingUpdateable.NextUpdate;
			// An empty list means no bases were restored, so the functioning Phoenix base sites
			// owned by this faction are collected. Otherwise the restored bases are only hooked
			// up. In both cases each base gets InitPhoenixBase once.
			if (this._bases == null || this._bases.Count == 0)
			{
				this._bases = new List<GeoPhoenixBase>();
				foreach (GeoSite geoSite in Enumerable.Where<GeoSite>(this.Sites, (GeoSite s) => s.Type == GeoSiteType.PhoenixBase && s.State == GeoSiteState.Functioning))
				{
					this._bases.Add(((Component)geoSite).GetComponent<GeoPhoenixBase>());
					this.InitPhoenixBase(geoSite);
				}
			}
			else
			{
				foreach (GeoPhoenixBase geoPhoenixBase in this._bases)
				{
					this.InitPhoenixBase(geoPhoenixBase.Site);
				}
			}
			if (this.Manufacture != null)
			{
				this.Manufacture.OnNewManufacturableItemsAdded += new ItemManufacturing.ManufactureEventHandler(this.OnNewManufacturableItemsAdded);
			}
			if (this.Research != null)
			{
				this.Research.OnResearchAvailable += new ResearchElement.ResearchEventHandler(this.OnResearchAvailable);
			}
			// Order matters here: UpdateStats sums over _bases, so it must run after the bases are
			// registered. UpdateFeeding then sets the supplies upkeep for the current roster.
			this.InitFacilityBuffs();
			this.UpdateStats();
			this.UpdateFeeding();
		}

		/// <summary>
		/// Sets up a fresh campaign. First throws if this faction owns no Phoenix base site,
		/// because the starting squad and storage need one. Each configured faction's diplomacy
		/// toward Phoenix is then set to its starting state.
		/// </summary>
		protected override void LevelStartNewGame()
		{
			base.LevelStartNewGame();
			this.StartingBase = Enumerable.First<GeoSite>(this._level.Map.AllSites, (GeoSite site) => site.Owner == this && site.Type == GeoSiteType.PhoenixBase);
			this.CreateInitialSquad(this.StartingBase);
			this.Skillpoints = this.FactionDef.StartingSkillPoints;
			this.SetupFacilityManager(this._level.Timing);
			PhoenixDiplomacySettings[] factionsDiplomacySettings = this.FactionDef.FactionsDiplomacySettings;
			for (int i = 0; i < factionsDiplomacySettings.Length; i++)
			{
				PhoenixDiplomacySettings diplomacySetting = factionsDiplomacySettings[i];
				GeoFaction faction = this._level.GetFaction(diplomacySetting.FactionDef);
				// A starting state that has no entry in StateSettings is a configuration error and
				// aborts the new game.
				if (Enumerable.FirstOrDefault<PhoenixDiplomacySettings.DiplomacyStateSettings>(diplomacySetting.StateSettings, (PhoenixDiplomacySettings.DiplomacyStateSettings s) => s.State == diplomacySetting.StartingState) == null)
				{
					throw new Exception(string.Format("Starting diplomacy state '{0}' not found for faction '{1}'", diplomacySetting.StartingState, faction.Def));
				}
				faction.Diplomacy.SetMaxDiplomacyState(this, diplomacySetting.StartingState, true);
			}
		}

		/// <summary>
		/// Grants the current difficulty level's starting resources as a gift.
		/// </summary>
		protected override void SetStartingResources()
		{
			this.Wallet.Give(this._level.CurrentDifficultyLevel.StartingResources, OperationReason.Gift);
		}

		/// <summary>
		/// Restores the faction from saved data. The captured units, harvest state and replenisher
		/// are taken from the extended data as stored.
		/// </summary>
		protected override void LevelStartLoadedGame(GeoFactionInstanceData instanceData)
		{
			base.LevelStartLoadedGame(instanceData);
			GeoPhoenixFaction.ExtendedInstanceData extendedInstanceData = base.InstanceData.ExtendedInstanceData as GeoPhoenixFaction.ExtendedInstanceData;
			this.Skillpoints = extendedInstanceData.Skillpoints;
			this._tickNextUpdate = extendedInstanceData.NextBaseUpdate;
			this._capturedUnits.AddRange(extendedInstanceData.CapturedUnits);
			this.HarvestingUnit = extendedInstanceData.DismambleUnit;
			this.FinishHarvetingAt = extendedInstanceData.DismambleAt;
			// The list is cleared before filling, so a repeated start cannot duplicate bases.
			this._bases.Clear();
			// Saves that lack a Bases list fall back to every map Phoenix base site that this
			// faction owns and that is Functioning.
			if (extendedInstanceData.Bases != null)
			{
				this._bases.AddRange(from t in extendedInstanceData.Bases
				select ((Component)t).GetComponent<GeoPhoenixBase>());
			}
			else
			{
				this._bases.AddRange(from s in this._level.Map.SitesByType[GeoSiteType.PhoenixBase]
				where s.Owner == this && s.State == GeoSiteState.Functioning
				select ((Component)s).GetComponent<GeoPhoenixBase>());
			}
			this.StartingBase = extendedInstanceData.StartingBase;
			// Fallback chain for StartingBase: first the saved site, then the first registered
			// base's site, then any Phoenix base site on the map that is not Abandoned, whoever
			// owns it.
			if (this.StartingBase == null)
			{
				this.StartingBase = Enumerable.FirstOrDefault<GeoPhoenixBase>(this._bases)?.Site;
				if (this.StartingBase == null)
				{
					this.StartingBase = Enumerable.FirstOrDefault<GeoSite>(this._level.Map.SitesByType[GeoSiteType.PhoenixBase], (GeoSite s) => s.State != GeoSiteState.Abandoned);
				}
			}
			this._currentHarvestingResource = extendedInstanceData.DismambleForResource;
			this._replenisher = extendedInstanceData.Replenisher;
		}

		/// <summary>
		/// Diplomacy and UI unlock setup run after OnLevelStart. CheckForUiUnlocks is called once
		/// here because OnGameTagsChanged only reacts to later tag changes.
		/// </summary>
		public override void OnAfterFactionsLevelStart()
		{
			base.OnAfterFactionsLevelStart();
			this.InitDiplomacy();
			this.CheckForUiUnlocks();
		}

		/// <summary>
		/// Mirrors OnLevelStart: every handler attached there is detached here. The timer is
		/// stopped only if it was started, and every base is unhooked before the list is cleared.
		/// </summary>
		public override void OnLevelEnd()
		{
			this.CharacterAdded -= new GeoFaction.FactionControllerCharacterContainerHandler(this.OnCharacterAdded);
			this.CharacterRemoved -= new GeoFaction.FactionControllerCharacterContainerHandler(this.OnCharacterRemoved);
			this.ItemStorage.StorageChanged -= new Action(this.OnStorageChanged);
			this.GameTags.Changed -= new Action(this.OnGameTagsChanged);
			this.UninitFacilityBuffs();
			IUpdateable buildingUpdateable = this._buildingUpdateable;
			if (buildingUpdateable != null)
			{
				buildingUpdateable.Stop(null);
			}
			this._buildingUpdateable = null;
			foreach (GeoPhoenixBase geoPhoenixBase in this._bases)
			{
				this.UninitPhoenixBase(geoPhoenixBase.Site);
			}
			this._bases.Clear();
			if (this.Manufacture != null)
			{
				this.Manufacture.OnNewManufacturableItemsAdded -= new ItemManufacturing.ManufactureEventHandler(this.OnNewManufacturableItemsAdded);
			}
			if (this.Research != null)
			{
				this.Research.OnResearchAvailable -= new ResearchElement.ResearchEventHandler(this.OnResearchAvailable);
			}
			base.OnLevelEnd();
		}

		/// <summary>
		/// Splits the units into those accepted by any research requirement tracked by an
		/// objective, and all others. The objective units come first, and each group is ordered by
		/// descending Volume. For example, objective volumes [1,3] and other volumes [4,2] give the
		/// order 3,1,4,2. The input is enumerated once.
		/// </summary>
		public IEnumerable<GeoTacUnit> GetPriorityOrderCapturedUnits(IEnumerable<GeoTacUnit> units)
		{
			List<GeoTacUnit> objectiveUnits = new List<GeoTacUnit>();
			List<GeoTacUnit> otherUnits = new List<GeoTacUnit>();
			List<IActorResearchRequirement> trackedRequirements = Enumerable.ToList<IActorResearchRequirement>(Enumerable.OfType<IActorResearchRequirement>(Enumerable.Select<ResearchRequirementGeoFactionObjective, ResearchRequirement>(Enumerable.OfType<ResearchRequirementGeoFactionObjective>(this.Objectives), (ResearchRequirementGeoFactionObjective s) => s.TrackingRequirement)));
			using (IEnumerator<GeoTacUnit> enumerator = units.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GeoTacUnit unit = enumerator.Current;
					if (Enumerable.Any<IActorResearchRequirement>(trackedRequirements, (IActorResearchRequirement a) => a.IsValidUnit(unit)))
					{
						objectiveUnits.Add(unit);
					}
					else
					{
						otherUnits.Add(unit);
					}
				}
			}
			return Enumerable.Concat<GeoTacUnit>(Enumerable.OrderByDescending<GeoTacUnit, int>(objectiveUnits, (GeoTacUnit p) => p.ClassDef.Volume), Enumerable.OrderByDescending<GeoTacUnit, int>(otherUnits, (GeoTacUnit p) => p.ClassDef.Volume));
		}

		/// <summary>
		/// Knowledge of new items and research is cleared after the base rebuild, so the new
		/// markers start empty.
		/// </summary>
		protected override void RebuildBonusesFromResearchState()
		{
			base.RebuildBonusesFromResearchState();
			this.NewEntityKnowledge.Clear();
		}

		/// <summary>
		/// Buff additions and removals share one handler, because both require the affected
		/// facilities' output to be recomputed.
		/// </summary>
		private void InitFacilityBuffs()
		{
			this.FacilityBuffs.FacilityBuffAdded += new GeoFactionFacilityBuffCollection.GeoFacilityEventHandler(this.OnFacilityBuffChanged);
			this.FacilityBuffs.FacilityBuffRemoved += new GeoFactionFacilityBuffCollection.GeoFacilityEventHandler(this.OnFacilityBuffChanged);
			this.FacilityBuffs.GlobalModifierChanged += new Action(this.OnFacilityGlobalModifierChanged);
		}

		private void UninitFacilityBuffs()
		{
			this.FacilityBuffs.FacilityBuffAdded -= new GeoFactionFacilityBuffCollection.GeoFacilityEventHandler(this.OnFacilityBuffChanged);
			this.FacilityBuffs.FacilityBuffRemoved -= new GeoFactionFacilityBuffCollection.GeoFacilityEventHandler(this.OnFacilityBuffChanged);
			this.FacilityBuffs.GlobalModifierChanged -= new Action(this.OnFacilityGlobalModifierChanged);
		}

		/// <summary>
		/// Returns the factions whose relation toward this faction has a maximum value that maps
		/// exactly to the given state. Factions without a Diplomacy object or without a relation
		/// are mapped to null and then filtered out.
		/// </summary>
		public override IEnumerable<GeoFaction> GetFactionsWithDiplomacyState(PartyDiplomacyState state)
		{
			return Enumerable.Where<GeoFaction>(Enumerable.Select<GeoFaction, GeoFaction>(this._level.Factions, delegate(GeoFaction f)
			{
				PartyDiplomacy.Relation relation = f.Diplomacy?.GetRelation(this);
				if (relation == null)
				{
					return null;
				}
				if (f.Diplomacy.GetDiplomacyState(relation.MaxValue) == state)
				{
					return f;
				}
				return null;
			}), (GeoFaction t) => t != null);
		}

		/// <summary>
		/// Same as the method above, but keeps factions whose state is at least the given one. This
		/// depends on the ordering of PartyDiplomacyState values.
		/// </summary>
		public override IEnumerable<GeoFaction> GetFactionsWithMinDiplomacyState(PartyDiplomacyState state)
		{
			return Enumerable.Where<GeoFaction>(Enumerable.Select<GeoFaction, GeoFaction>(this._level.Factions, delegate(GeoFaction f)
			{
				PartyDiplomacy.Relation relation = f.Diplomacy?.GetRelation(this);
				if (relation == null)
				{
					return null;
				}
				if (f.Diplomacy.GetDiplomacyState(relation.MaxValue) >= state)
				{
					return f;
				}
				return null;
			}), (GeoFaction t) => t != null);
		}

		/// <summary>
		/// For each configured faction, subscribes to changes of its relation value and of its
		/// maximum state. Both handlers are then invoked once with the current values (previous
		/// state None), so the tags and havens for the starting state are applied immediately.
		/// </summary>
		private void InitDiplomacy()
		{
			foreach (PhoenixDiplomacySettings diplomacySettings in this.FactionDef.FactionsDiplomacySettings)
			{
				GeoFaction faction = this._level.GetFaction(diplomacySettings.FactionDef);
				PartyDiplomacy.Relation relationPhoenix = faction.Diplomacy.GetRelation(this);
				relationPhoenix.OnDiplomacyChanged += delegate(PartyDiplomacy.Relation r, int ov, int nv)
				{
					this.OnFactionDiplomacyChanged(faction, nv);
				};
				faction.Diplomacy.OnFactionDiplomacyStateChanged += this.OnMaxDiplomacyStateChanged;
				this.OnMaxDiplomacyStateChanged(faction, this, faction.Diplomacy.GetDiplomacyState(this), PartyDiplomacyState.None);
				this.OnFactionDiplomacyChanged(faction, relationPhoenix.Diplomacy);
			}
		}

		/// <summary>
		/// A human needs a free soldier slot and a vehicle needs a free ground vehicle slot, and
		/// the wallet must cover the cost. For example, with capacity 8 and 8 soldiers, a human
		/// cannot be recruited. A class that is neither human nor vehicle passes both capacity
		/// checks.
		/// </summary>
		public bool CanRecruitCharacter(GeoCharacter character, ResourcePack cost)
		{
			return (!character.ClassDef.IsHuman || this.SoldierCapacity > Enumerable.Count<GeoCharacter>(this.Soldiers)) && (!character.ClassDef.IsVehicle || this.GroundVehicleCapacity > Enumerable.Count<GeoCharacter>(this.GroundVehicles)) && this.Wallet.HasResources(cost);
		}

		/// <summary>
		/// Free space is MaxCharacterSpace minus the summed OccupingSpace of the characters already
		/// inside. For example, max 6 with 5 occupied leaves 1, which is too little for a recruit
		/// needing 2.
		/// </summary>
		private static bool CanAddCharacter(IGeoCharacterContainer container, GeoCharacter unit)
		{
			return container.MaxCharacterSpace - Enumerable.Sum<GeoCharacter>(container.GetAllCharacters(), (GeoCharacter s) => s.OccupingSpace) >= unit.OccupingSpace;
		}

		/// <summary>
		/// toContainer must be a GeoActor, because the cast is unchecked. The requested container
		/// is tried first, then the owned site nearest to it by map distance. The recruit goes into
		/// the first one with room. If neither fits, the recruit is not added, no event is raised,
		/// and null is returned.
		/// </summary>
		public IGeoCharacterContainer AddRecruit(GeoCharacter recruit, IGeoCharacterContainer toContainer)
		{
			GeoActor geoActor = (GeoActor)toContainer;
			GeoSite nearestSite = Enumerable.FirstOrDefault<GeoSite>(Enumerable.OrderBy<GeoSite, global::PhoenixPoint.Common.Core.EarthUnits>(this.Sites, (GeoSite p) => GeoMap.Distance(geoActor, p)));
			List<IGeoCharacterContainer> candidateContainers = new List<IGeoCharacterContainer>();
			candidateContainers.Add(toContainer);
			if (nearestSite != null)
			{
				candidateContainers.Add(nearestSite);
			}
			IGeoCharacterContainer chosenContainer = Enumerable.FirstOrDefault<IGeoCharacterContainer>(candidateContainers, (IGeoCharacterContainer c) => GeoPhoenixFaction.CanAddCharacter(c, recruit));
			if (chosenContainer != null)
			{
				chosenContainer.AddCharacter(recruit);
				GeoPhoenixFaction.RecruitJoinedHandler onRecruitJoinedFaction = this.OnRecruitJoinedFaction;
				if (onRecruitJoinedFaction != null)
				{
					onRecruitJoinedFaction(this, recruit, chosenContainer, toContainer);
				}
				return chosenContainer;
			}
			return null;
		}

		/// <summary>
		/// For example, capacity 10 with usage 7 accepts a unit of volume 3 but not one of volume
		/// 4.
		/// </summary>
		public bool HasSpaceToCaptureUnit(GeoTacUnit unit)
		{
			return this.ContaimentCapacity - this.ContaimentUsage >= unit.ClassDef.Volume;
		}

		/// <summary>
		/// Space is not checked here. The list stores the value returned by PrepareCaptureUnit,
		/// while OnCaptureUnit receives the unit that was passed in.
		/// </summary>
		public void CaptureUnit(GeoTacUnit unit)
		{
			this._capturedUnits.Add(this._level.PrepareCaptureUnit(unit));
			this.EvaluateContaimentState();
			GeoPhoenixFaction.FactionCaptureUnit onCaptureUnit = this.OnCaptureUnit;
			if (onCaptureUnit == null)
			{
				return;
			}
			onCaptureUnit(unit);
		}

		/// <summary>
		/// Destroys the unit and ends its harvest if it was the one being harvested. The
		/// containment flag is then re-evaluated before listeners hear about the loss.
		/// </summary>
		public void KillCapturedUnit(GeoTacUnit unit)
		{
			this._capturedUnits.Remove(unit);
			this._level.DestroyTacUnit(unit);
			if (this.HarvestingUnit == unit)
			{
				this.CancelHarvestingUnit();
			}
			this.EvaluateContaimentState();
			GeoPhoenixFaction.FactionCaptureUnit onCaptureUnitLost = this.OnCaptureUnitLost;
			if (onCaptureUnitLost == null)
			{
				return;
			}
			onCaptureUnitLost(unit);
		}

		/// <summary>
		/// Looks only at bases with IsBaseBuilding set. Among their facilities that are updating,
		/// it picks the one with the least time left; on a tie the first one found is kept. Returns
		/// null when nothing is building.
		/// </summary>
		public GeoPhoenixFacility GetSoonestToCompleteFacility()
		{
			GeoPhoenixFacility result = null;
			foreach (GeoPhoenixBase geoPhoenixBase in this._bases)
			{
				if (geoPhoenixBase.IsBaseBuilding)
				{
					using (IEnumerator<GeoPhoenixFacility> facilityEnumerator = geoPhoenixBase.Layout.Facilities.GetEnumerator())
					{
						while (facilityEnumerator.MoveNext())
						{
							GeoPhoenixFacility geoPhoenixFacility = facilityEnumerator.Current;
							if (geoPhoenixFacility.IsUpdating && (result == null || geoPhoenixFacility.GetTimeLeftToUpdate() < result.GetTimeLeftToUpdate()))
							{
								result = geoPhoenixFacility;
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns 0 at full health, when the character is in no base, or when the base heals
		/// nothing. Otherwise it returns the missing health divided by the hourly rate, rounded up.
		/// For example, max 20, health 13 and rate 3 give 7/3 = 2.33, so 3 hours.
		/// </summary>
		public int GetCharacterHealingHours(GeoCharacter character)
		{
			if ((float)character.Health == (float)character.Health.Max)
			{
				return 0;
			}
			int healingPerHour = 0;
			GeoPhoenixBase geoPhoenixBase = Enumerable.FirstOrDefault<GeoPhoenixBase>(this._bases, (GeoPhoenixBase b) => Enumerable.Contains<GeoCharacter>(b.SoldiersInBase, character));
			if (geoPhoenixBase != null)
			{
				healingPerHour = geoPhoenixBase.GetCharacterHealingPerHour(character);
			}
			if (healingPerHour == 0)
			{
				return 0;
			}
			return Mathf.CeilToInt(((float)character.Health.Max - (float)character.Health) / healingPerHour);
		}

		/// <summary>
		/// With a positive harvest time, only the due time is recorded and UpdateFactionHourly
		/// completes the harvest at the first tick at or after it. For example, 24 hours from now.
		/// With zero or negative time the harvest completes immediately.
		/// </summary>
		public void HarvestCapturedUnit(GeoTacUnit unit, ResourceType returnResource)
		{
			this.HarvestingUnit = unit;
			this._currentHarvestingResource = returnResource;
			if (this.FactionDef.AlienHarvestTimeHours > 0f)
			{
				this.FinishHarvetingAt = this._level.Timing.Now + (TimeUnit)this.FactionDef.AlienHarvestTimeHours;
				return;
			}
			this.FinishHarvestingUnit(this._currentHarvestingResource);
		}

		/// <summary>
		/// The reward is the unit's DeploymentCost times the faction's factor for the chosen
		/// resource. For example, cost 40 times 0.5 gives 20 Mutagen. Other resource types give
		/// nothing, but the unit is still killed. KillCapturedUnit clears HarvestingUnit because
		/// this is the harvesting unit.
		/// </summary>
		private void FinishHarvestingUnit(ResourceType returnResource)
		{
			GeoTacUnit harvestingUnit = this.HarvestingUnit;
			this.FinishHarvetingAt = TimeUnit.Zero;
			if (returnResource == ResourceType.Mutagen)
			{
				this.Wallet.Give(new ResourceUnit(ResourceType.Mutagen, harvestingUnit.DeploymentCost * this.FactionDef.DeploymentCostToMutagens), OperationReason.Scrap);
			}
			else if (returnResource == ResourceType.Supplies)
			{
				this.Wallet.Give(new ResourceUnit(ResourceType.Supplies, harvestingUnit.DeploymentCost * this.FactionDef.DeploymentCostToSupplies), OperationReason.Scrap);
			}
			this.KillCapturedUnit(harvestingUnit);
		}

		private void CancelHarvestingUnit()
		{
			this.HarvestingUnit = null;
			this.FinishHarvetingAt = TimeUnit.Zero;
		}

		/// <summary>
		/// Receives state changes from every configured faction's diplomacy, including changes
		/// toward other factions. Only changes toward this faction add the tag configured for the
		/// new state, and only once. The achievement tracker is told about every change.
		/// </summary>
		private void OnMaxDiplomacyStateChanged(GeoFaction faction, GeoFaction towards, PartyDiplomacyState state, PartyDiplomacyState previousState)
		{
			PhoenixDiplomacySettings phoenixDiplomacySettings = Enumerable.FirstOrDefault<PhoenixDiplomacySettings>(this.FactionDef.FactionsDiplomacySettings, (PhoenixDiplomacySettings s) => s.FactionDef == faction.Def);
			if (phoenixDiplomacySettings != null && towards == this)
			{
				PhoenixDiplomacySettings.DiplomacyStateSettings diplomacyStateSettings = Enumerable.FirstOrDefault<PhoenixDiplomacySettings.DiplomacyStateSettings>(phoenixDiplomacySettings.StateSettings, (PhoenixDiplomacySettings.DiplomacyStateSettings s) => s.State == state);
				GameTagDef tag;
				if (diplomacyStateSettings == null)
				{
					tag = null;
				}
				else
				{
					tag = diplomacyStateSettings.Tag;
				}
				if (tag != null && !this.GameTags.Contains(tag))
				{
					this.GameTags.Add(tag);
				}
			}
			this._level.AchievmentTracker.CheckDiplomacyProgress(state, faction);
		}

		/// <summary>
		/// Converts the raw relation value into a state. First throws for a faction without
		/// settings; this handler is attached only for configured factions.
		/// </summary>
		private void OnFactionDiplomacyChanged(GeoFaction faction, int newValue)
		{
			faction.Diplomacy.GetFactionDiplomacyState(this);
			PartyDiplomacyState diplomacyState = faction.Diplomacy.GetDiplomacyState(newValue);
			PhoenixDiplomacySettings settings = Enumerable.First<PhoenixDiplomacySettings>(this.FactionDef.FactionsDiplomacySettings, (PhoenixDiplomacySettings f) => f.FactionDef == faction.Def);
			// Reaching Neutral or higher reveals all of that faction's sites once; the tag stops
			// later changes from revealing them again.
			if (diplomacyState >= PartyDiplomacyState.Neutral && !this.GameTags.Contains(settings.HavensRevealedTag))
			{
				this.GameTags.Add(settings.HavensRevealedTag);
				foreach (GeoSite geoSite in faction.Sites)
				{
					geoSite.RevealSite(this);
				}
			}
			// When the new state equals the faction's LockedAtState and that state has a
			// StateSettings entry, it is set as the maximum state toward this faction.
			if (diplomacyState == settings.LockedAtState && Enumerable.FirstOrDefault<PhoenixDiplomacySettings.DiplomacyStateSettings>(settings.StateSettings, (PhoenixDiplomacySettings.DiplomacyStateSettings s) => s.State == settings.LockedAtState) != null)
			{
				faction.Diplomacy.SetMaxDiplomacyState(this, settings.LockedAtState, true);
				Debug.Log(string.Format("Faction {0} is locked at diplomatic state {1} with {2}", faction.Def, settings.LockedAtState, this.Def));
			}
		}

		/// <summary>
		/// Creates the "item" list on first use. AddNotContained keeps each item Guid once. The
		/// lists are emptied by RebuildBonusesFromResearchState.
		/// </summary>
		private void OnNewManufacturableItemsAdded(IManufacturable item)
		{
			List<string> newItemIds;
			this.NewEntityKnowledge.TryGetValue("item", out newItemIds);
			if (newItemIds == null)
			{
				this.NewEntityKnowledge.Add("item", new List<string>());
			}
			global::Base.Global.AddNotContained<string>(this.NewEntityKnowledge["item"], item.RelatedItemDef.Guid);
		}

		/// <summary>
		/// Same lazy list as for items, keyed "research" and holding research definition ids.
		/// </summary>
		private void OnResearchAvailable(ResearchElement research)
		{
			List<string> newResearchIds;
			this.NewEntityKnowledge.TryGetValue("research", out newResearchIds);
			if (newResearchIds == null)
			{
				this.NewEntityKnowledge.Add("research", new List<string>());
			}
			global::Base.Global.AddNotContained<string>(this.NewEntityKnowledge["research"], research.ResearchDef.Id);
		}

		/// <summary>
		/// Removes a completed research id from the new list. Does nothing if no research has ever
		/// been marked new.
		/// </summary>
		protected override void OnResearchCompleted(ResearchElement research)
		{
			base.OnResearchCompleted(research);
			List<string> newResearchIds;
			this.NewEntityKnowledge.TryGetValue("research", out newResearchIds);
			if (newResearchIds == null)
			{
				return;
			}
			this.NewEntityKnowledge["research"].Remove(research.ResearchDef.Id);
		}

		/// <summary>
		/// Acts only when this faction is the inspector and the site is now inspected by it.
		/// Inspecting a haven marks its owner's faction as discovered once. Vehicles of other
		/// factions at the site then refresh their visibility.
		/// </summary>
		protected override void OnSiteInspectedChanged(GeoSite inspectedSite, GeoFaction inspector)
		{
			base.OnSiteInspectedChanged(inspectedSite, inspector);
			if (!inspectedSite.GetInspected(this) || inspector != this)
			{
				return;
			}
			if (inspectedSite.Type == GeoSiteType.Haven)
			{
				PhoenixDiplomacySettings phoenixDiplomacySettings = Enumerable.FirstOrDefault<PhoenixDiplomacySettings>(this.FactionDef.FactionsDiplomacySettings, (PhoenixDiplomacySettings f) => f.FactionDef == inspectedSite.Owner.Def);
				if (phoenixDiplomacySettings != null && phoenixDiplomacySettings.DiscoveredTag != null && !this.GameTags.Contains(phoenixDiplomacySettings.DiscoveredTag))
				{
					this.GameTags.Add(phoenixDiplomacySettings.DiscoveredTag);
				}
			}
			foreach (GeoVehicle geoVehicle in inspectedSite.Vehicles)
			{
				if (geoVehicle.Owner != inspector)
				{
					geoVehicle.RefreshVisibility();
				}
			}
		}

		/// <summary>
		/// Phoenix always counts as discovered. Any other faction counts only when its configured
		/// DiscoveredTag exists and is held; a missing setting or tag gives false.
		/// </summary>
		public bool IsFactionDiscovered(GeoFactionDef def)
		{
			if (def == this.FactionDef)
			{
				return true;
			}
			PhoenixDiplomacySettings phoenixDiplomacySettings = Enumerable.FirstOrDefault<PhoenixDiplomacySettings>(this.FactionDef.FactionsDiplomacySettings, (PhoenixDiplomacySettings f) => f.FactionDef == def);
			DiplomacyStateTagDef discoveredTag = (phoenixDiplomacySettings != null) ? phoenixDiplomacySettings.DiscoveredTag : null;
			return !(discoveredTag == null) && this.GameTags.Contains(discoveredTag);
		}

		/// <summary>
		/// Unlike IsFactionDiscovered, this compares def.PPFactionDef to this faction's definition
		/// for the own-faction case. The researched tag lookup works the same way as the discovered
		/// tag.
		/// </summary>
		public bool IsFactionResearched(GeoFactionDef def)
		{
			if (def.PPFactionDef == this.FactionDef)
			{
				return true;
			}
			PhoenixDiplomacySettings phoenixDiplomacySettings = Enumerable.FirstOrDefault<PhoenixDiplomacySettings>(this.FactionDef.FactionsDiplomacySettings, (PhoenixDiplomacySettings f) => f.FactionDef == def);
			DiplomacyStateTagDef researchedTag = (phoenixDiplomacySettings != null) ? phoenixDiplomacySettings.ResearchedTag : null;
			return !(researchedTag == null) && this.GameTags.Contains(researchedTag);
		}

		/// <summary>
		/// Schedules the first hourly tick at the next full hour of game time.
		/// </summary>
		public void SetupFacilityManager(Timing timing)
		{
			this._tickNextUpdate = NextUpdate.After(this.GetNextHourUpdate(timing));
		}

		/// <summary>
		/// The three methods below forward loadout bookkeeping to the replenisher. It records each
		/// character's preferred loadout and restores items after a mission.
		/// </summary>
		public void PostmissionReplenish(IEnumerable<GeoCharacter> squad, ref ItemStorage missionRewards)
		{
			this._replenisher.PostMissionReplenish(squad, ref missionRewards, this);
		}

		public void UpdatePreferredLoadout(GeoCharacter character)
		{
			this._replenisher.RecordPreferredLoadout(character);
		}

		public List<PostmissionReplenishManager.MissingItems> GetMissingItems()
		{
			return this._replenisher.GetMissingItems();
		}

		/// <summary>
		/// Daily update. The food available is the supplies stock plus the projected supplies
		/// income from ResourceIncome, where UpdateFeeding registers the upkeep drain. It is
		/// rounded before the characters are fed.
		/// </summary>
		protected override void UpdateFaction()
		{
			using (List<GeoPhoenixBase>.Enumerator enumerator = this._bases.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.BaseDailyUpdate();
				}
			}
			int totalFood = (this.Wallet[ResourceType.Supplies] + this.ResourceIncome.GetTotalResouce(ResourceType.Supplies)).RoundedValue;
			this.FeedSoldiers(totalFood);
			base.UpdateFaction();
		}

		/// <summary>
		/// Hourly tick. It returns a delay to the next full hour rather than a fixed hour, so ticks
		/// stay aligned to hour boundaries even if a tick runs late.
		/// </summary>
		private NextUpdate UpdateFactionHourly(Timing timing)
		{
			foreach (GeoPhoenixBase geoPhoenixBase in this._bases)
			{
				geoPhoenixBase.BaseHourlyUpdate();
			}
			// Completes a timed harvest once its due time has been reached.
			if (this.HarvestingUnit != null && this.FinishHarvetingAt <= this._level.Timing.Now)
			{
				this.FinishHarvestingUnit(this._currentHarvestingResource);
			}
			PhoenixPoint.Geoscape.Entities.Research.Research research = this.Research;
			if (research != null)
			{
				research.Update();
			}
			ItemManufacturing manufacture = this.Manufacture;
			if (manufacture != null)
			{
				manufacture.Update();
			}
			return NextUpdate.After(this.GetNextHourUpdate(timing));
		}

		/// <summary>
		/// Truncates one hour ahead down to the full hour. For example, 14:20:30 plus one hour is
		/// 15:20:30, truncated to 15:00, which is a 39.5-minute delay. At exactly 14:00 the delay
		/// is 60 minutes.
		/// </summary>
		private TimeUnit GetNextHourUpdate(Timing timing)
		{
			DateTime currentTime = timing.Now.DateTime;
			DateTime nextFullHour = currentTime.AddHours(1.0);
			nextFullHour = new DateTime(nextFullHour.Year, nextFullHour.Month, nextFullHour.Day, nextFullHour.Hour, 0, 0, 0);
			return TimeUnit.FromMinutes((float)((nextFullHour - currentTime).TotalMinutes));
		}

		/// <summary>
		/// Each character with Fatigue takes one food unit in enumeration order and loses one
		/// hunger point. Once the food runs out, the remaining characters gain one hunger point.
		/// For example, 2 food and 3 characters give -1, -1, +1. Characters with Fatigue that are
		/// no longer alive are then killed with the Starvation reason.
		/// </summary>
		private void FeedSoldiers(int totalFood)
		{
			foreach (GeoCharacter geoCharacter in Enumerable.Where<GeoCharacter>(this.Characters, (GeoCharacter c) => c.Fatigue != null))
			{
				if (totalFood > 0)
				{
					geoCharacter.Fatigue.AddHunger(-1);
					totalFood--;
				}
				else
				{
					geoCharacter.Fatigue.AddHunger(1);
				}
			}
			AmplitudeWebClient instance = AmplitudeWebClient.Instance;
			// The list is copied with ToArray because KillCharacter changes Characters during the
			// loop.
			foreach (GeoCharacter geoCharacter2 in Enumerable.ToArray<GeoCharacter>(Enumerable.Where<GeoCharacter>(this.Characters, (GeoCharacter c) => c.Fatigue != null && !c.IsAlive)))
			{
				this.KillCharacter(geoCharacter2, CharacterDeathReason.Starvation);
				if (instance.Enabled)
				{
					string hash = GeoscapeTelemetry.ExtractClassHash(geoCharacter2);
					// Characters without level progression are reported as level 0.
					int level = geoCharacter2.LevelProgression?.Level ?? 0;
					instance.OnSoldierStarvedToDeath(hash, level);
				}
			}
		}

		/// <summary>
		/// Upkeep is one supply per character with Fatigue, set as a negative Maintenance output.
		/// For example, 9 such characters give -9 supplies. This runs on every roster change.
		/// </summary>
		private void UpdateFeeding()
		{
			int revenue = Enumerable.Count<GeoCharacter>(this.Characters, (GeoCharacter f) => f.Fatigue != null);
			this.ResourceIncome.SetOutput(OperationReason.Maintenance, new ResourceUnit(ResourceType.Supplies, (float)(-(float)revenue)));
			this.EvaluateSoldiersState();
			this.OnIncomeChanged();
		}

		private void OnStorageChanged()
		{
			this.EvaluateStorageState();
		}

		/// <summary>
		/// Every capacity is a sum over the registered bases, and scanners also add the faction's
		/// starting capacity. Captured units are then trimmed to the summed ContaimentHealth. After
		/// that, the flags are re-evaluated and OnStatsChanged is raised.
		/// </summary>
		private void UpdateStats()
		{
			this.ScannerCapacity = this.FactionDef.StartingScannerCapacity + Enumerable.Sum<GeoPhoenixBase>(this._bases, (GeoPhoenixBase b) => b.Stats.ScannersCapacity);
			this.SoldierCapacity = Enumerable.Sum<GeoPhoenixBase>(this._bases, (GeoPhoenixBase s) => s.Stats.SoldierCapacity);
			this.GroundVehicleCapacity = Enumerable.Sum<GeoPhoenixBase>(this._bases, (GeoPhoenixBase s) => s.Stats.GroundVehicleCapacity);
			this.AircraftVehicleCapacity = Enumerable.Sum<GeoPhoenixBase>(this._bases, (GeoPhoenixBase s) => s.Stats.AircraftCapacity);
			this.ContaimentCapacity = Enumerable.Sum<GeoPhoenixBase>(this._bases, (GeoPhoenixBase s) => s.Stats.ContaimentCapacity);
			int contaimentHealth = Enumerable.Sum<GeoPhoenixBase>(this._bases, (GeoPhoenixBase s) => s.Stats.ContaimentHealth);
			this.TrimCapturedUnitsToCapacity(contaimentHealth);
			this.EvaluateSoldiersState();
			this.EvaluateStorageState();
			this.EvaluateContaimentState();
			Action onStatsChanged = this.OnStatsChanged;
			if (onStatsChanged == null)
			{
				return;
			}
			onStatsChanged();
		}

		/// <summary>
		/// LowOnFood holds when the rounded supplies stock is below the number of human soldiers.
		/// For example, 5 supplies with 6 soldiers sets it. LivingQuarterFull holds once the
		/// soldier count reaches SoldierCapacity.
		/// </summary>
		private void EvaluateSoldiersState()
		{
			int soldierCount = Enumerable.Count<GeoCharacter>(this.Soldiers);
			bool isLowOnFood = this.Wallet[ResourceType.Supplies].RoundedValue < soldierCount;
			if (isLowOnFood != this.LowOnFood)
			{
				this.LowOnFood = isLowOnFood;
				Action<bool> lowOnFoodChanged = this.LowOnFoodChanged;
				if (lowOnFoodChanged != null)
				{
					lowOnFoodChanged(this.LowOnFood);
				}
			}
			bool isLivingQuarterFull = this.SoldierCapacity <= soldierCount;
			if (isLivingQuarterFull != this.LivingQuarterFull)
			{
				this.LivingQuarterFull = isLivingQuarterFull;
				Action<bool> livingQuarterFullChanged = this.LivingQuarterFullChanged;
				if (livingQuarterFullChanged == null)
				{
					return;
				}
				livingQuarterFullChanged(this.LivingQuarterFull);
			}
		}

		/// <summary>
		/// Full once usage reaches capacity. With capacity 0 and no captured units this is already
		/// true.
		/// </summary>
		private void EvaluateContaimentState()
		{
			bool isContainmentFull = this.ContaimentCapacity <= this.ContaimentUsage;
			if (isContainmentFull != this.ContaimentFull)
			{
				this.ContaimentFull = isContainmentFull;
				Action<bool> containmentFullChanged = this.ContaimentFullChanged;
				if (containmentFullChanged == null)
				{
					return;
				}
				containmentFullChanged(this.ContaimentFull);
			}
		}

		/// <summary>
		/// Full once the storage used reaches the faction's total storage.
		/// </summary>
		private void EvaluateStorageState()
		{
			bool isStorageFull = this.ItemStorage.GetStorageUsed() >= this.GetTotalStorage();
			if (isStorageFull != this.StorageFull)
			{
				this.StorageFull = isStorageFull;
				Action<bool> storageFullChanged = this.StorageFullChanged;
				if (storageFullChanged == null)
				{
					return;
				}
				storageFullChanged(this.StorageFull);
			}
		}

		/// <summary>
		/// Removes random captured units until usage fits the given value, then destroys them. For
		/// example, usage 9 and capacity 5: removing a unit of volume 3 leaves 6, removing one of
		/// volume 2 leaves 4, and the loop stops.
		/// </summary>
		private IEnumerable<GeoTacUnit> TrimCapturedUnitsToCapacity(int capacity)
		{
			List<GeoTacUnit> removedUnits = new List<GeoTacUnit>();
			int usedCapacity = this.ContaimentUsage;
			while (usedCapacity > capacity)
			{
				GeoTacUnit randomElement = UnityUtil.GetRandomElement<GeoTacUnit>(this._capturedUnits);
				this._capturedUnits.Remove(randomElement);
				removedUnits.Add(randomElement);
				usedCapacity -= randomElement.ClassDef.Volume;
			}
			if (removedUnits.Count > 0)
			{
				removedUnits.ForEach(delegate(GeoTacUnit unit)
				{
					this._level.DestroyTacUnit(unit);
				});
			}
			return removedUnits;
		}

		/// <summary>
		/// Recomputes upkeep and drops the character's preferred loadout from the replenisher.
		/// </summary>
		private void OnCharacterRemoved(GeoFaction controller, GeoCharacter character, IGeoCharacterContainer container)
		{
			this.UpdateFeeding();
			Debug.Log(string.Format("Removing preferred loadout of '{0}'by faction {1}", character, this));
			this._replenisher.RemoveLoadout(character);
		}

		/// <summary>
		/// Recomputes upkeep and records the new character's current loadout as preferred.
		/// </summary>
		private void OnCharacterAdded(GeoFaction controller, GeoCharacter character, IGeoCharacterContainer container)
		{
			this.UpdateFeeding();
			this._replenisher.RecordPreferredLoadout(character);
		}

		private void OnRefreshUiFromResearchFunctionality()
		{
			this._level.RefreshActiveSites();
			this._level.SetMistVisibility(this.MistVisibilityUnlocked);
		}

		/// <summary>
		/// Each of the eight unlock flags mirrors whether its tag is present, so removing a tag
		/// locks the feature again. The active sites and mist are refreshed only when at least one
		/// flag changed.
		/// </summary>
		private void CheckForUiUnlocks()
		{
			bool tagPresent = false;
			bool anyUnlockChanged = false;
			tagPresent = this.GameTags.Contains(this.FactionDef.TradingFunctionalityTag);
			if (this.TradingFunctionalityUnlocked != tagPresent)
			{
				this.TradingFunctionalityUnlocked = tagPresent;
				anyUnlockChanged = true;
			}
			tagPresent = this.GameTags.Contains(this.FactionDef.RecruitFunctionalityTag);
			if (this.RecruitmentFunctionalityUnlocked != tagPresent)
			{
				this.RecruitmentFunctionalityUnlocked = tagPresent;
				anyUnlockChanged = true;
			}
			tagPresent = this.GameTags.Contains(this.FactionDef.HavenAnalysisFunctionalityTag);
			if (this.HavenAnalysisFunctionalityUnlocked != tagPresent)
			{
				this.HavenAnalysisFunctionalityUnlocked = tagPresent;
				anyUnlockChanged = true;
			}
			tagPresent = this.GameTags.Contains(this.FactionDef.MistVisibleFunctionalityTag);
			if (this.MistVisibilityUnlocked != tagPresent)
			{
				this.MistVisibilityUnlocked = tagPresent;
				anyUnlockChanged = true;
			}
			tagPresent = this.GameTags.Contains(this.FactionDef.SDIVisibleFunctionalityTag);
			if (this.SDIVisibilityUnlocked != tagPresent)
			{
				this.SDIVisibilityUnlocked = tagPresent;
				anyUnlockChanged = true;
			}
			tagPresent = this.GameTags.Contains(this.FactionDef.AlienContainmentFunctionalityTag);
			if (this.AlienContainmentUnlocked != tagPresent)
			{
				this.AlienContainmentUnlocked = tagPresent;
				anyUnlockChanged = true;
			}
			tagPresent = this.GameTags.Contains(this.FactionDef.HarvestAliensForMutagens);
			if (this.HarvestAliensForMutagensUnlocked != tagPresent)
			{
				this.HarvestAliensForMutagensUnlocked = tagPresent;
				anyUnlockChanged = true;
			}
			tagPresent = this.GameTags.Contains(this.FactionDef.HarvestAliensForSupplies);
			if (this.HarvestAliensForSuppliesUnlocked != tagPresent)
			{
				this.HarvestAliensForSuppliesUnlocked = tagPresent;
				anyUnlockChanged = true;
			}
			if (anyUnlockChanged)
			{
				this.OnRefreshUiFromResearchFunctionality();
			}
		}

		private void OnGameTagsChanged()
		{
			this.CheckForUiUnlocks();
		}

		/// <summary>
		/// An abandoned Phoenix base reached for the first time is taken over and rewarded. This
		/// happens before the base handling of the first visit.
		/// </summary>
		protected override void OnFirstTimeVisitingSite(GeoSite site, GeoFaction inspector)
		{
			if (site.Type == GeoSiteType.PhoenixBase && site.State == GeoSiteState.Abandoned)
			{
				this.ActivatePhoenixBase(site);
				this.RewardForBase(site);
			}
			base.OnFirstTimeVisitingSite(site, inspector);
		}

		protected override void OnTravelStarted(GeoVehicle vehicle)
		{
			base.OnTravelStarted(vehicle);
		}

		/// <summary>
		/// Ownership is set and the handlers attached before ActivateSite runs. This method does
		/// not add to _bases; a base joins that list in OnSiteStateChanged when it becomes
		/// Functioning.
		/// </summary>
		public void ActivatePhoenixBase(GeoSite site)
		{
			site.Owner = this;
			this.InitPhoenixBase(site);
			GeoPhoenixBase phoenixBase = ((Component)site).GetComponent<GeoPhoenixBase>();
			site.ActivateSite();
			this.UpdateBaseFacilityOutput(phoenixBase);
			this.UpdateStats();
			this.UpdateProduction();
			this._level.AchievmentTracker.ControlPhoenixBaseProgress();
			this._level.AchievmentTracker.BuildAllFacilitiesProgress();
			this._level.AchievmentTracker.FullyBuildBase(phoenixBase);
		}

		private void UpdateBaseFacilityOutput(GeoPhoenixBase phoenixBase)
		{
			phoenixBase.UpdateFacilityComponentOutput();
		}

		/// <summary>
		/// Only Phoenix bases matter here. Becoming Functioning registers and hooks up the base.
		/// Any other state unhooks it, hands the site to the environment faction and unregisters
		/// it. Stats are recomputed either way.
		/// </summary>
		private void OnSiteStateChanged(GeoSite site)
		{
			if (site.Type != GeoSiteType.PhoenixBase)
			{
				return;
			}
			if (site.State == GeoSiteState.Functioning)
			{
				this.InitPhoenixBase(site);
				this._bases.Add(((Component)site).GetComponent<GeoPhoenixBase>());
			}
			else
			{
				this.UninitPhoenixBase(site);
				site.Owner = site.GeoLevel.EnvironmentFaction;
				this._bases.Remove(((Component)site).GetComponent<GeoPhoenixBase>());
			}
			this.UpdateStats();
		}

		/// <summary>
		/// Relays a facility state change from any registered base, with this faction added to the
		/// arguments.
		/// </summary>
		private void OnFacilityStateChanged(GeoPhoenixFacility facility, GeoPhoenixFacility.FacilityState prevState)
		{
			GeoPhoenixFaction.FactionFacilityHandler onFactionFacilityStateChanged = this.OnFactionFacilityStateChanged;
			if (onFactionFacilityStateChanged == null)
			{
				return;
			}
			onFactionFacilityStateChanged(this, facility, prevState);
		}

		/// <summary>
		/// For each base, recomputes the output of working facilities whose definition matches the
		/// buff. The base's stats are updated only when at least one matched; the Where is lazy, so
		/// Count re-runs the filter. The faction totals are recomputed afterwards.
		/// </summary>
		private void OnFacilityBuffChanged(GeoFactionFacilityBuff buff)
		{
			foreach (GeoPhoenixBase geoPhoenixBase in this._bases)
			{
				IEnumerable<GeoPhoenixFacility> buffedFacilities = Enumerable.Where<GeoPhoenixFacility>(geoPhoenixBase.Layout.Facilities, (GeoPhoenixFacility t) => t.Def == buff.FacilityDef && t.IsWorking);
				using (IEnumerator<GeoPhoenixFacility> facilityEnumerator = buffedFacilities.GetEnumerator())
				{
					while (facilityEnumerator.MoveNext())
					{
						GeoPhoenixFacility geoPhoenixFacility = facilityEnumerator.Current;
						geoPhoenixFacility.UpdateFacilityComponentOutput(false);
					}
				}
				if (Enumerable.Count<GeoPhoenixFacility>(buffedFacilities) > 0)
				{
					geoPhoenixBase.UpdateStats();
				}
			}
			this.UpdateStats();
		}

		/// <summary>
		/// A global modifier change affects every facility, so every base's output is recomputed.
		/// </summary>
		private void OnFacilityGlobalModifierChanged()
		{
			foreach (GeoPhoenixBase phoenixBase in this._bases)
			{
				this.UpdateBaseFacilityOutput(phoenixBase);
			}
			this.UpdateStats();
		}

		private void OnBaseUnderpoweredChanged(GeoPhoenixBase @base)
		{
			GeoPhoenixFaction.PhoenixBaseHanlder onFactionBaseUnderpoweredChanged = this.OnFactionBaseUnderpoweredChanged;
			if (onFactionBaseUnderpoweredChanged == null)
			{
				return;
			}
			onFactionBaseUnderpoweredChanged(this, @base);
		}

		/// <summary>
		/// Base stat updates drive UpdateStats directly. UninitPhoenixBase must remove exactly the
		/// handlers added here.
		/// </summary>
		private void InitPhoenixBase(GeoSite site)
		{
			GeoPhoenixBase phoenixBase = ((Component)site).GetComponent<GeoPhoenixBase>();
			phoenixBase.Stats.OnStatsUpdated += new Action(this.UpdateStats);
			phoenixBase.OnFacilityStateChanged += new GeoPhoenixFacility.FacilityStateEventHandler(this.OnFacilityStateChanged);
			phoenixBase.OnUnderpoweredChanged += new Action<GeoPhoenixBase>(this.OnBaseUnderpoweredChanged);
			site.StateChanged += new GeoSite.SiteChangedEventHandler(this.OnSiteStateChanged);
		}

		private void UninitPhoenixBase(GeoSite site)
		{
			GeoPhoenixBase phoenixBase = ((Component)site).GetComponent<GeoPhoenixBase>();
			phoenixBase.Stats.OnStatsUpdated -= new Action(this.UpdateStats);
			phoenixBase.OnFacilityStateChanged -= new GeoPhoenixFacility.FacilityStateEventHandler(this.OnFacilityStateChanged);
			phoenixBase.OnUnderpoweredChanged -= new Action<GeoPhoenixBase>(this.OnBaseUnderpoweredChanged);
			site.StateChanged -= new GeoSite.SiteChangedEventHandler(this.OnSiteStateChanged);
		}

		/// <summary>
		/// All starting characters go into the faction's first vehicle, and First throws if there
		/// is none. Humans get a random identity that may use custom soldiers; other classes get
		/// none. Each starting loadout is recorded, and starting items go to global or base storage
		/// depending on UseGlobalStorage.
		/// </summary>
		public void CreateInitialSquad(GeoSite site)
		{
			GeoVehicle geoVehicle = Enumerable.First<GeoVehicle>(this.Vehicles);
			foreach (CharacterClassDef characterClassDef in Enumerable.OfType<CharacterClassDef>(this._level.CurrentDifficultyLevel.StartingSquadTemplate))
			{
				CharacterIdentity identity = characterClassDef.IsHuman ? this._level.CharacterGenerator.GenerateRandomSoldierIdentity(this, new RandomIdentityOptions
				{
					UseCustomSoldiers = true
				}) : null;
				GeoCharacter actor = this._level.CreateCharacter(characterClassDef, this, identity, true, this._level.CurrentDifficultyLevel.StartingSquadGenerationParams);
				geoVehicle.AddCharacter(actor);
				this._replenisher.RecordPreferredLoadout(actor);
			}
			using (IEnumerator<ItemUnit> enumerator = this._level.CurrentDifficultyLevel.StartingStorage.AsEnumerable().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ItemUnit itemUnit = enumerator.Current;
					if (this.FactionDef.UseGlobalStorage)
					{
						this.ItemStorage.AddItem(new GeoItem(itemUnit));
					}
					else
					{
						site.ItemStorage.AddItem(new GeoItem(itemUnit));
					}
				}
			}
		}

		/// <summary>
		/// When rewards are configured, one entry is picked at random and applied. The modal opens
		/// and a pause is requested even when rewards is null. When called from
		/// OnFirstTimeVisitingSite, site.Owner is already this faction.
		/// </summary>
		private void RewardForBase(GeoSite site)
		{
			GeoFactionReward rewards = null;
			if (this.FactionDef.NewBaseReward.Length != 0)
			{
				rewards = UnityUtil.GetRandomElement<GeoRewardItem>(this.FactionDef.NewBaseReward).GenerateReward(this);
				rewards.Reason = "Base";
				rewards.SourceFaction = site.Owner;
				rewards.Apply(this, site, null);
			}
			this._level.View.OpenModal(ModalType.GeoPhoenixBaseOutcome, null, rewards);
			this._level.View.RequestGamePause();
		}

		/// <summary>
		/// Mirrors LevelStartLoadedGame. Without a running timer the next update is saved as Never.
		/// Bases are saved as their sites and turned back into GeoPhoenixBase components on load.
		/// </summary>
		protected override object RecordExtendedInstanceData()
		{
			return new GeoPhoenixFaction.ExtendedInstanceData
			{
				Skillpoints = this.Skillpoints,
				NextBaseUpdate = ((this._buildingUpdateable != null) ? this._buildingUpdateable.NextUpdate : NextUpdate.Never),
				CapturedUnits = this._capturedUnits.ToList<GeoTacUnit>(),
				DismambleUnit = this.HarvestingUnit,
				DismambleAt = this.FinishHarvetingAt,
				DismambleForResource = this._currentHarvestingResource,
				Replenisher = this._replenisher,
				Bases = this._bases.Select((GeoPhoenixBase b) => b.Site).ToList<GeoSite>(),
				StartingBase = this.StartingBase
			};
		}

		/// <summary>
		/// Adds the value to Skillpoints; a negative value subtracts.
		/// </summary>
		[ConsoleCommand(Command = "give_sp", Description = "Give faction skill points")]
		public static void SetSpeed(IConsole console, int skillPoints)
		{
			GeoPhoenixFaction phoenixFaction = GeoLevelController._ConsoleGetLevelController().PhoenixFaction;
			phoenixFaction.Skillpoints += skillPoints;
		}

		/// <summary>
		/// A name is matched case-insensitively against each definition's SpawnCommand, without a
		/// space check. An empty name picks a random definition whose volume fits the remaining
		/// containment. The unit is created for the alien faction at the first alien base,
		/// captured, and then temporary units are destroyed.
		/// </summary>
		[ConsoleCommand(Command = "geo_capture_alien", Description = "Capture an alien and put it in contaiment")]
		public static void CaptureAlien(IConsole console, string unitName)
		{
			GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
			string alienName = unitName.ToLowerInvariant();
			IEnumerable<TacUnitClassDef> allDefs = GameUtl.GameComponent<DefRepository>().GetAllDefs<TacUnitClassDef>();
			GeoPhoenixFaction phoenixFaction = geoLevelController.PhoenixFaction;
			int remainingVolume = phoenixFaction.ContaimentCapacity - phoenixFaction.ContaimentUsage;
			TacUnitClassDef tacUnitClassDef = null;
			if (!string.IsNullOrEmpty(alienName))
			{
				tacUnitClassDef = Enumerable.FirstOrDefault<TacUnitClassDef>(allDefs, (TacUnitClassDef p) => p.SpawnCommand.ToLower().Equals(alienName));
				if (tacUnitClassDef == null)
				{
					throw new Exception("Unit '" + alienName + "' not found!");
				}
			}
			else
			{
				tacUnitClassDef = UnityUtil.GetRandomElement<TacUnitClassDef>(Enumerable.ToList<TacUnitClassDef>(Enumerable.Where<TacUnitClassDef>(allDefs, (TacUnitClassDef p) => p.Volume <= remainingVolume)));
				if (tacUnitClassDef == null)
				{
					throw new Exception("Not enough space to capture any unit!");
				}
			}
			GeoTacUnit geoTacUnit = geoLevelController.CreateTacUnit(tacUnitClassDef, geoLevelController.AlienFaction);
			Enumerable.First<GeoAlienBase>(geoLevelController.AlienFaction.Bases).Site.AddUnit(geoTacUnit);
			if (geoTacUnit is GeoAlienMutationClass)
			{
				geoTacUnit.TemporaryUnit = true;
			}
			phoenixFaction.CaptureUnit(geoTacUnit);
			geoLevelController.DestroyTemporaryTacUnits();
			console.WriteLine(string.Format("Captured a live '{0}'", geoTacUnit), Array.Empty<object>());
		}

		/// <summary>
		/// Adds the first specialization whose asset name contains the text, ignoring case. Does
		/// nothing when none matches.
		/// </summary>
		[ConsoleCommand(Command = "add_spec", Description = "Give specialization")]
		public static void AddSpec(IConsole console, string spec)
		{
			GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
			DefRepository defRepository = GameUtl.GameComponent<DefRepository>();
			StringComparison comparisonType = StringComparison.CurrentCultureIgnoreCase;
			SpecializationDef specializationDef = Enumerable.FirstOrDefault<SpecializationDef>(defRepository.GetAllDefs<SpecializationDef>(), (SpecializationDef i) => ((UnityEngine.Object)i).name.IndexOf(spec, comparisonType) >= 0);
			if (specializationDef != null)
			{
				geoLevelController.PhoenixFaction.AddSpecialization(specializationDef);
			}
		}

		/// <summary>
		/// The faction is matched by short name. The state name is parsed ignoring case and must be
		/// one of the states configured for that faction, otherwise the listed valid states are
		/// reported.
		/// </summary>
		[ConsoleCommand(Command = "diplomacy_set_state", Description = "Set diplomacy state for phoenix with other  faction")]
		public static void SetDplomacyState(IConsole console, string factionName, string diplomacyState)
		{
			GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
			GeoFaction geoFaction = Enumerable.FirstOrDefault<GeoFaction>(geoLevelController.Factions, (GeoFaction f) => f.Def.PPFactionDef.MatchesShortName(factionName));
			if (geoFaction == null)
			{
				throw new ConsoleCommandException("No faction found with name '" + factionName + "'!");
			}
			PartyDiplomacyState partyDiplomacyState = (PartyDiplomacyState)Enum.Parse(typeof(PartyDiplomacyState), diplomacyState, true);
			PartyDiplomacyState[] validStates = Enumerable.ToArray<PartyDiplomacyState>(Enumerable.Select<PhoenixDiplomacySettings.DiplomacyStateSettings, PartyDiplomacyState>(Enumerable.First<PhoenixDiplomacySettings>(geoLevelController.PhoenixFaction.FactionDef.FactionsDiplomacySettings, (PhoenixDiplomacySettings f) => f.FactionDef == geoFaction.Def).StateSettings, (PhoenixDiplomacySettings.DiplomacyStateSettings s) => s.State));
			if (!Enumerable.Contains<PartyDiplomacyState>(validStates, partyDiplomacyState))
			{
				throw new ConsoleCommandException(string.Format("Invalid diplomacy state '{0}'! Valid states are: {1}", partyDiplomacyState, string.Join(", ", Enumerable.Select<PartyDiplomacyState, string>(validStates, (PartyDiplomacyState s) => s.ToString()))));
			}
			PhoenixDiplomacySettings settings = Enumerable.First<PhoenixDiplomacySettings>(geoLevelController.PhoenixFaction.FactionDef.FactionsDiplomacySettings, (PhoenixDiplomacySettings f) => f.FactionDef == geoFaction.Def);
			Enumerable.First<PhoenixDiplomacySettings.DiplomacyStateSettings>(settings.StateSettings, (PhoenixDiplomacySettings.DiplomacyStateSettings s) => s.State == partyDiplomacyState);
			geoFaction.Diplomacy.Def.GetStateEntry(partyDiplomacyState);
			geoFaction.Diplomacy.SetMaxDiplomacyState(geoLevelController.PhoenixFaction, partyDiplomacyState, true);
		}

		/// <summary>
		/// Teleports the first vehicle to every active Phoenix base site not owned by Phoenix, then
		/// back to the site it started from.
		/// </summary>
		[ConsoleCommand(Command = "visit_all_px_bases", Description = "Visit all phoenix bases")]
		public static void VisitAllPhoenixBasesCheat(IConsole console)
		{
			GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
			GeoPhoenixFaction phoenixFaction = geoLevelController.PhoenixFaction;
			GeoVehicle geoVehicle = Enumerable.First<GeoVehicle>(phoenixFaction.Vehicles);
			GeoSite currentSite = geoVehicle.CurrentSite;
			foreach (GeoSite newsite in Enumerable.Where<GeoSite>(geoLevelController.Map.ActiveSites, (GeoSite s) => s.Type == GeoSiteType.PhoenixBase && s.Owner != phoenixFaction))
			{
				geoVehicle.TeleportToSite(newsite);
			}
			geoVehicle.TeleportToSite(currentSite);
		}

		private readonly TimeUnit _updateInterval = TimeUnit.FromHours(1f);

		/// <summary>
		/// Registered bases in registration order; the StartingBase fallback on load uses the first
		/// one.
		/// </summary>
		private List<GeoPhoenixBase> _bases = new List<GeoPhoenixBase>();

		/// <summary>
		/// Per-category ids of newly available entities. This class uses the keys "item" and
		/// "research".
		/// </summary>
		public Dictionary<string, List<string>> NewEntityKnowledge { get; private set; } = new Dictionary<string, List<string>>();

		public List<PhoenixFacilityDef> AvailableFacilities { get; set; } = new List<PhoenixFacilityDef>();

		public GeoFactionFacilityBuffCollection FacilityBuffs { get; set; } = new GeoFactionFacilityBuffCollection();

		/// <summary>
		/// Saved and restored through ExtendedInstanceData.
		/// </summary>
		public int Skillpoints;

		/// <summary>
		/// Handle of the running hourly timer, or null when it is not running.
		/// </summary>
		private IUpdateable _buildingUpdateable;

		/// <summary>
		/// When the next hourly tick is due; it is passed to the scheduler and kept in saves.
		/// </summary>
		private NextUpdate _tickNextUpdate;

		private List<GeoTacUnit> _capturedUnits = new List<GeoTacUnit>();

		/// <summary>
		/// Resource that the current harvest pays out; it is saved alongside the harvesting unit.
		/// </summary>
		private ResourceType _currentHarvestingResource;

		private PostmissionReplenishManager _replenisher = new PostmissionReplenishManager();

		/// <summary>
		/// Raised at the end of every UpdateStats call.
		/// </summary>
		public Action OnStatsChanged;

		/// <summary>
		/// The unlock flags below are kept in step with their tags by CheckForUiUnlocks.
		/// </summary>
		public bool TradingFunctionalityUnlocked;

		public bool RecruitmentFunctionalityUnlocked;

		public bool HavenAnalysisFunctionalityUnlocked;

		public bool MistVisibilityUnlocked;

		public bool SDIVisibilityUnlocked;

		public bool HarvestAliensForSuppliesUnlocked;

		public bool HarvestAliensForMutagensUnlocked;

		public bool AlienContainmentUnlocked;

		/// <summary>
		/// Save payload for the faction's own state. The Dismamble fields hold the harvesting unit,
		/// its due time and its reward resource.
		/// </summary>
		[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn, Version = 2)]
		public class ExtendedInstanceData
		{
			public int Skillpoints;

			public NextUpdate NextBaseUpdate;

			public List<GeoTacUnit> CapturedUnits;

			public GeoTacUnit DismambleUnit;

			public TimeUnit DismambleAt;

			public ResourceType DismambleForResource;

			public PostmissionReplenishManager Replenisher;

			/// <summary>
			/// May be null in saves; LevelStartLoadedGame then rebuilds the bases from the map.
			/// </summary>
			public List<GeoSite> Bases;

			public GeoSite StartingBase;
		}

		public delegate void FactionCaptureUnit(GeoTacUnit unit);

		public delegate void FactionFacilityHandler(GeoPhoenixFaction faction, GeoPhoenixFacility facility, GeoPhoenixFacility.FacilityState prevState);

		public delegate void PhoenixBaseHanlder(GeoPhoenixFaction faction, GeoPhoenixBase @base);

		/// <summary>
		/// container is where the recruit was placed; originalContainer is the one requested in
		/// AddRecruit.
		/// </summary>
		public delegate void RecruitJoinedHandler(GeoPhoenixFaction faction, GeoCharacter character, IGeoCharacterContainer container, IGeoCharacterContainer originalContainer);
	}
}
