/*
 * Represents one facility placed on a base grid: its def, position, rotation, health, power flag
 * and lifecycle state, plus the components built from its def. The constructor creates the
 * components, and Initialize binds them to the base and relays their output changes through
 * OnFacilityOutputUpdated. Construction and repair store a start and end time; UpdateFacility is
 * polled and switches the facility to Functioning at full health once the end time passes. Damage
 * lowers health and can move the state to Damaged or Destroyed, and every real state change raises
 * OnFacilityStateUpdated with the previous state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases
{
	/// <summary>
	/// Structure that is placed at specific layout coordinates.
	/// </summary>
	[SerializeType]
	public class GeoPhoenixFacility
	{
		/// <summary>
		/// Get all components that are added to facility.
		/// </summary>
		public GeoFacilityComponent[] Components
		{
			get
			{
				return this._components;
			}
		}

		public Vector2Int GridPosition
		{
			get
			{
				return this._position;
			}
		}

		public PhoenixFacilityDef Def
		{
			get
			{
				return this._def;
			}
		}

		public ViewElementDef ViewElementDef
		{
			get
			{
				return this.Def.ViewElementDef;
			}
		}

		public bool IsLowerLevel
		{
			get
			{
				return this.Def.IsLowerLevel;
			}
		}

		public bool IsUpperLevel
		{
			get
			{
				// Both-level facilities count as upper and lower at once.
				return !this.IsLowerLevel || this.Def.IsBothLevel;
			}
		}

		public bool IsBothLevels
		{
			get
			{
				return this.Def.IsBothLevel;
			}
		}

		public TimeUnit ConstructionTime
		{
			get
			{
				return TimeUnit.FromDays(this._def.ConstructionTimeDays);
			}
		}

		public PhoenixBaseLayoutRotation Rotation
		{
			get
			{
				return this._rotation;
			}
		}

		public bool CannotDemolish
		{
			get
			{
				return this._def.CannotDemolish;
			}
		}

		/// <summary>
		/// Returns true if facility has been damaged.
		/// </summary>
		public bool IsDamaged
		{
			get
			{
				return this._health < 100;
			}
		}

		/// <summary>
		/// Returns true if facility is functioning and is powered or doesn't need power.
		/// </summary>
		public bool IsWorking
		{
			get
			{
				// A facility with PowerCost 0 works without power, but only while Functioning.
				return (this.IsPowered || this.Def.PowerCost == 0) && this.State == GeoPhoenixFacility.FacilityState.Functioning;
			}
		}

		/// <summary>
		/// Can this facility be powered?
		/// </summary>
		public bool CanBePowered
		{
			get
			{
				return this.Def.PowerCost > 0;
			}
		}

		/// <summary>
		/// Returns true if facility is powered.
		/// </summary>
		public bool IsPowered
		{
			get
			{
				return this._isPowered;
			}
		}

		/// <summary>
		/// Returns true if facility has been damaged and not repairing.
		/// </summary>
		public bool IsAvailableForRepair
		{
			get
			{
				return this.IsDamaged && !this.IsRepairing;
			}
		}

		/// <summary>
		/// Return all tiles facility occupies.
		/// </summary>
		public ICollection<Vector2Int> FacilityTiles
		{
			get
			{
				// Grid tiles are computed once from the def's local tiles, position and rotation,
				// then cached. The cache is not serialized, so it is rebuilt on first use after
				// loading. Position and rotation are readonly, so the cache cannot go stale.
				if (this._facilityTiles == null)
				{
					this._facilityTiles = (from t in this._def.FacilityTiles
					select PhoenixBaseUtils.GetActualGridPosition(this._position, t, this._rotation)).ToArray<Vector2Int>();
				}
				return this._facilityTiles;
			}
		}

		/// <summary>
		/// Get entrance tiles facility has.
		/// </summary>
		public ICollection<Vector2Int> EntranceTiles
		{
			get
			{
				if (this._entranceTiles == null)
				{
					this._entranceTiles = (from t in this._def.Entrances
					select PhoenixBaseUtils.GetActualGridPosition(this._position, t, this._rotation)).ToArray<Vector2Int>();
				}
				return this._entranceTiles;
			}
		}

		/// <summary>
		/// Get buildable tiles on top facility.
		/// </summary>
		public ICollection<Vector2Int> BuildableTiles
		{
			get
			{
				if (this._buildableTiles == null)
				{
					this._buildableTiles = (from t in this._def.BuildableTiles
					select PhoenixBaseUtils.GetActualGridPosition(this._position, t, this._rotation)).ToArray<Vector2Int>();
				}
				return this._buildableTiles;
			}
		}

		public TimeUnit NextUpdateTime
		{
			get
			{
				return this._nextUpdateTime;
			}
		}

		public bool IsUpdating
		{
			get
			{
				// A zero next update time marks that no timed construction or repair is pending.
				return this._nextUpdateTime != TimeUnit.Zero && this.State != GeoPhoenixFacility.FacilityState.Destroyed;
			}
		}

		public float HealthPercentage
		{
			get
			{
				return this._health / 100f;
			}
		}

		public float ConstructionPercentage
		{
			get
			{
				// Example: started at hour 0, ending at hour 48, now hour 12 gives 1 - 36/48 =
				// 0.25; Clamp01 keeps the result within 0 to 1 once the end time has passed.
				return Mathf.Clamp01(1f - (float)((this._nextUpdateTime - this.PxBase.Site.Timing.Now).TimeSpan.TotalHours / (this._nextUpdateTime - this._prevUpdateTime).TimeSpan.TotalHours));
			}
		}

		public GeoPhoenixBase PxBase { get; private set; }
		public event GeoPhoenixFacility.FacilityEventHandler OnPowerStateChanged;
		
		public event GeoPhoenixFacility.FacilityStateEventHandler OnFacilityStateUpdated;
		
		public event GeoPhoenixFacility.FacilityComponentEventHandler OnFacilityOutputUpdated;

		public bool IsRepairing
		{
			get
			{
				return this.State == GeoPhoenixFacility.FacilityState.Repairing;
			}
		}

		public bool IsBuilding
		{
			get
			{
				return this.State == GeoPhoenixFacility.FacilityState.UnderContstruction;
			}
		}

		public GeoPhoenixFacility.FacilityState State
		{
			get
			{
				return this._state;
			}
			private set
			{
				// Setting the same state raises no event, so handlers see only real transitions.
				if (this._state == value)
				{
					return;
				}
				GeoPhoenixFacility.FacilityState state = this._state;
				this._state = value;
				GeoPhoenixFacility.FacilityStateEventHandler onFacilityStateUpdated = this.OnFacilityStateUpdated;
				if (onFacilityStateUpdated == null)
				{
					return;
				}
				onFacilityStateUpdated(this, state);
			}
		}

		public GeoPhoenixFacility(PhoenixFacilityDef def, Vector2Int position, PhoenixBaseLayoutRotation rotation)
		{
			this._def = def;
			this._position = position;
			this._rotation = rotation;
			// One component per def entry, in the def's order, so GetComponent returns the first
			// match in that order.
			this._components = new GeoFacilityComponent[def.GeoFacilityComponentDefs.Length];
			for (int i = 0; i < this._components.Length; i++)
			{
				this._components[i] = def.GeoFacilityComponentDefs[i].InstanciateComponent();
			}
			this._isPowered = false;
		}

		public void Initialize(GeoPhoenixBase pxBase)
		{
			this.PxBase = pxBase;
			// A single context is shared by all components of this facility.
			GeoFacilityComponentContext context = new GeoFacilityComponentContext(this);
			foreach (GeoFacilityComponent geoFacilityComponent in this._components)
			{
				geoFacilityComponent.Initialize(context);
				// The relay is attached only after the component's own initialization, so output
				// updates raised inside OnInitialized are not passed on to facility listeners.
				geoFacilityComponent.OnOutputChanged += new GeoFacilityComponent.FacilityComponentEventHandler(this.OnComponentOutputUpdated);
			}
		}

		public void ApplyStructuralTargetResult(StructuralTargetResult instanceData)
		{
			StatResult health = instanceData.Health;
			// Example: health 100 and a ratio of 0.7 give damage 30; a ratio above the current
			// health gives a negative value, which is ignored, so this never heals.
			int damage = this._health - Mathf.RoundToInt(health.Ratio * 100f);
			if (damage > 0)
			{
				this.DamageFacility(damage);
			}
		}

		public void FacilityUnderConstruction(float percentage = 1f)
		{
			// Zero or negative build time, or the insta_build console variable, skips construction
			// entirely.
			if (this._def.ConstructionTimeDays <= 0f || GeoPhoenixFacility.InstantBuild)
			{
				this.SetFacilityFunctioning();
				return;
			}
			// percentage scales the full build time; example: 4 days at 0.5 finishes in 2 days.
			this.UpdateAfter(this.ConstructionTime * percentage);
			this.State = GeoPhoenixFacility.FacilityState.UnderContstruction;
		}

		public void DamageFacility(int damagePercent)
		{
			if (damagePercent <= 0)
			{
				return;
			}
			// Damage is capped at remaining health; example: health 30 and damage 50 remove 30 and
			// destroy the facility.
			damagePercent = Mathf.Clamp(damagePercent, 0, this._health);
			this._health -= damagePercent;
			if (this._health > 0)
			{
				// Facilities whose def allows functioning while damaged keep their current state
				// when health stays above zero.
				if (this.IsDamaged && !this.Def.FunctionWhenDamaged)
				{
					this.State = GeoPhoenixFacility.FacilityState.Damaged;
					return;
				}
			}
			else
			{
				this.State = GeoPhoenixFacility.FacilityState.Destroyed;
			}
		}

		public ResourcePack GetRepairCost()
		{
			// Cost scales with missing health; example: at health 75 the repair costs a quarter of
			// the def's resource cost.
			return this.Def.ResourceCost * (1f - this.HealthPercentage);
		}

		public void Uninitialize()
		{
			foreach (GeoFacilityComponent geoFacilityComponent in this._components)
			{
				geoFacilityComponent.Uninitialize();
			}
		}

		public void SetPowered(bool powered)
		{
			if (this._isPowered == powered)
			{
				return;
			}
			this._isPowered = powered;
			GeoPhoenixFacility.FacilityEventHandler onPowerStateChanged = this.OnPowerStateChanged;
			if (onPowerStateChanged == null)
			{
				return;
			}
			onPowerStateChanged(this);
		}

		public bool StartRepair(float percentage = 1f)
		{
			if (!this.IsDamaged)
			{
				return false;
			}
			// Facilities without build time are repaired at once; the insta_build flag is not
			// consulted here.
			if (this.Def.ConstructionTimeDays <= 0f)
			{
				this._health = 100;
				this.SetFacilityFunctioning();
			}
			else
			{
				// Repair time scales with missing health; example: 4 days of build time at health
				// 75 and percentage 1 gives 1 day.
				this.UpdateAfter(this.ConstructionTime * (1f - this.HealthPercentage) * percentage);
				this.State = GeoPhoenixFacility.FacilityState.Repairing;
			}
			return true;
		}

		public void CompleteFacility()
		{
			this._health = 100;
			this.SetFacilityFunctioning();
		}

		public void DestroyFacility()
		{
			this._health = 0;
			this.State = GeoPhoenixFacility.FacilityState.Destroyed;
		}

		private void SetFacilityFunctioning()
		{
			this._nextUpdateTime = TimeUnit.Zero;
			this.State = GeoPhoenixFacility.FacilityState.Functioning;
		}

		public void UpdateFacility()
		{
			GeoPhoenixFacility.FacilityState state = this.State;
			// Only timed construction and repair advance here; other states are left untouched.
			if (state != GeoPhoenixFacility.FacilityState.UnderContstruction && state != GeoPhoenixFacility.FacilityState.Repairing)
			{
				return;
			}
			// Completion is checked only when this method is called; nothing here schedules it.
			if (this.NextUpdateTime <= this.PxBase.Site.Timing.Now)
			{
				// Completing construction also restores health to 100.
				this._health = 100;
				this.SetFacilityFunctioning();
			}
		}

		private void UpdateAfter(TimeUnit time)
		{
			// Both ends are stored so ConstructionPercentage and GetUpdatePercentage can measure
			// progress.
			this._prevUpdateTime = this.PxBase.Site.Timing.Now;
			this._nextUpdateTime = this.PxBase.Site.Timing.Now + time;
		}

		public float GetUpdatePercentage()
		{
			if (this.IsUpdating)
			{
				// The end time is rounded up to the next full hour by adding an hour and dropping
				// minutes and seconds; example: 14:20 becomes 15:00, and an exact 14:00 also
				// becomes 15:00.
				DateTime nextFullHour = this.NextUpdateTime.DateTime.AddHours(1.0);
				nextFullHour = new DateTime(nextFullHour.Year, nextFullHour.Month, nextFullHour.Day, nextFullHour.Hour, 0, 0);
				TimeUnit roundedUpdateTime = this.NextUpdateTime + TimeUnit.FromMinutes((float)(nextFullHour - this.NextUpdateTime.DateTime).TotalMinutes);
				// Fraction of time elapsed between the start and the rounded end time.
				return (float)((TimeUnit)1f - (roundedUpdateTime - this.PxBase.Site.Timing.Now) / (float)(roundedUpdateTime - this._prevUpdateTime));
			}
			return 0f;
		}

		public TimeUnit GetTimeLeftToUpdate()
		{
			// Remaining time as days; zero when nothing is pending or the facility is destroyed.
			if (this.IsUpdating)
			{
				TimeSpan timeSpan = this.NextUpdateTime.DateTime - this.PxBase.Site.Timing.Now.DateTime;
				return TimeUnit.FromDays((float)timeSpan.TotalDays);
			}
			return TimeUnit.Zero;
		}

		public void UpdateFacilityComponentOutput(bool suppressEvents = false)
		{
			GeoPhoenixFacility.FacilityComponentEventHandler facilityComponentEventHandler = null;
			// Suppression detaches every subscriber for the loop, so components still recalculate
			// and raise their own events but the facility relay reaches no one; subscribers are
			// restored afterwards.
			if (suppressEvents)
			{
				facilityComponentEventHandler = this.OnFacilityOutputUpdated;
				this.OnFacilityOutputUpdated = null;
			}
			foreach (GeoFacilityComponent geoFacilityComponent in this.Components)
			{
				geoFacilityComponent.UpdateOutput();
			}
			if (suppressEvents)
			{
				this.OnFacilityOutputUpdated = facilityComponentEventHandler;
			}
		}

		private void OnComponentOutputUpdated(GeoFacilityComponent component)
		{
			GeoPhoenixFacility.FacilityComponentEventHandler onFacilityOutputUpdated = this.OnFacilityOutputUpdated;
			if (onFacilityOutputUpdated == null)
			{
				return;
			}
			onFacilityOutputUpdated(this, component);
		}

		private GeoPhoenixFacility()
		{
		}

		public TComponent GetComponent<TComponent>() where TComponent : GeoFacilityComponent
		{
			for (int i = 0; i < this._components.Length; i++)
			{
				TComponent typedComponent = this._components[i] as TComponent;
				if (typedComponent != null)
				{
					return typedComponent;
				}
			}
			// Null when no component has that type.
			return default(TComponent);
		}

		public override string ToString()
		{
			return string.Format("{0} at {1}, HP: {2}, State: {3}", new object[]
			{
				this.Def.name,
				this._position,
				this._health,
				this.State
			});
		}

		/// <summary>
		/// Called when <see cref="T:PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents.GeoFacilityComponent" /> change their state that affects player-visible state.
		/// </summary>
		/// <param name="facility">Facility which triggered event.</param>
		/// <param name="component">Component that changed state.</param>
		public delegate void FacilityComponentEventHandler(GeoPhoenixFacility facility, GeoFacilityComponent component);

		/// <summary>
		/// Called when the power state of the facility changes.
		/// </summary>
		/// <param name="facility">Facility which triggered event.</param>
		public delegate void FacilityEventHandler(GeoPhoenixFacility facility);

		/// <summary>
		/// Called when state of the facility changes.
		/// </summary>
		/// <param name="facility">Facility whos state has changed</param>
		/// <param name="prevState">Previous state of facility that changed.</param>
		public delegate void FacilityStateEventHandler(GeoPhoenixFacility facility, GeoPhoenixFacility.FacilityState prevState);
		
		public enum FacilityState
		{
			/// <summary>
			/// Set while a timed build runs; UpdateFacility moves it to Functioning when the end
			/// time passes.
			/// </summary>
			UnderContstruction,
			/// <summary>
			/// Set by DamageFacility when health stays above zero but the def forbids working while
			/// damaged.
			/// </summary>
			Damaged,
			Repairing,
			Functioning,
			Destroyed
		}

		[SerializeMember]
		private readonly PhoenixFacilityDef _def;

		[SerializeMember]
		private readonly Vector2Int _position;

		[SerializeMember]
		private readonly PhoenixBaseLayoutRotation _rotation;

		[SerializeMember]
		private readonly GeoFacilityComponent[] _components;

		/// <summary>
		/// Percent of full health, 0 to 100; DamageFacility clamps so it never drops below zero.
		/// </summary>
		[SerializeMember]
		private int _health = 100;

		[SerializeMember]
		private bool _isPowered;

		/// <summary>
		/// A new facility reports Functioning until FacilityUnderConstruction or damage changes it.
		/// </summary>
		[SerializeMember]
		private GeoPhoenixFacility.FacilityState _state = GeoPhoenixFacility.FacilityState.Functioning;

		[SerializeMember]
		public bool IsCorridor;

		[SerializeMember]
		public uint FacilityId;

		private Vector2Int[] _facilityTiles;

		private Vector2Int[] _entranceTiles;

		private Vector2Int[] _buildableTiles;

		[SerializeMember]
		private TimeUnit _nextUpdateTime;

		[SerializeMember]
		private TimeUnit _prevUpdateTime;

		/// <summary>
		/// Checked only by FacilityUnderConstruction; static, so it affects every facility in all
		/// bases.
		/// </summary>
		[ConsoleVariable(Alias = "insta_build", Description = "Force facilities in any phoenix base to build instantly")]
		public static bool InstantBuild = false;
	}
}
