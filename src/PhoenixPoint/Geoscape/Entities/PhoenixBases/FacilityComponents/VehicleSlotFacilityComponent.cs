/*
 * Holds a facility's repair slots in fixed arrays sized by the def, with ground vehicles as
 * GeoCharacter entries and aircraft as GeoVehicle entries. RepairAssignedVehicles repairs whatever
 * occupies those slots. Repair amounts come from the def plus a per-worker bonus read from the
 * facility's UseSoldiersFacilityComponent, recomputed whenever that component reports a
 * worker-slot change. Ground vehicles are watched for removal, which unassigns them and asks the
 * base to auto-assign vehicles again; aircraft slots carry no such subscription. Slot changes and
 * finished repairs are reported through events carrying the slot index and a ground flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Serialization.General;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
	[SerializeType]
	public class VehicleSlotFacilityComponent : GeoFacilityComponent
	{
		public delegate void SlotChanged(int slotIndex, bool ground);

		public VehicleSlotFacilityComponentDef Def => GetDef<VehicleSlotFacilityComponentDef>();

		[SerializeMember]
		private GeoCharacter[] _groundSlots;

		[SerializeMember]
		private GeoVehicle[] _aircraftSlots;

		/// <summary>
		/// Null when the facility has no soldier component, in which case UpdateOutput adds no
		/// worker bonus.
		/// </summary>
		private UseSoldiersFacilityComponent _useSoldiersComponent;

		public float AircraftHealOuput { get; private set; }

		public float VehicletHealOuput { get; private set; }

		/// <summary>
		/// Counts null entries; for example [V, null, null] gives 2.
		/// </summary>
		public int FreeGroundVehicleSlots
		{
			get
			{
				return _groundSlots.Sum((GeoCharacter s) => (s == null) ? 1 : 0);
			}
		}

		public int FreeAircraftSlots
		{
			get
			{
				return _aircraftSlots.Sum((GeoVehicle s) => (s == null) ? 1 : 0);
			}
		}

		public event SlotChanged OnSlotChanged;

		public event SlotChanged OnSlotFinishedRepairing;

		/// <summary>
		/// Finds the sibling component before calling UpdateOutput, so the first computed output
		/// already includes the current workers.
		/// </summary>
		protected override void OnInitialized()
		{
			_useSoldiersComponent = base.Context.Facility.GetComponent<UseSoldiersFacilityComponent>();
			if (_useSoldiersComponent != null)
			{
				_useSoldiersComponent.OnSoldierSlotChanged += SoldierSlotChanged;
			}
			GeoCharacter[] groundSlots = _groundSlots;
			foreach (GeoCharacter geoCharacter in groundSlots)
			{
				if (geoCharacter != null)
				{
					geoCharacter.OnCharacterRemoved += OnGroundVehiclesRemoved;
				}
			}
			UpdateOutput();
		}

		public override void Uninitialize()
		{
			GeoCharacter[] groundSlots = _groundSlots;
			foreach (GeoCharacter geoCharacter in groundSlots)
			{
				if (geoCharacter != null)
				{
					geoCharacter.OnCharacterRemoved -= OnGroundVehiclesRemoved;
				}
			}
		}

		/// <summary>
		/// Appends up to one aircraft per aircraft slot to outAircrafts, highest MaintenancePoints
		/// first, with no filtering and no check of current occupants.
		/// </summary>
		public void PickAutoAssignAircafts(IEnumerable<GeoVehicle> aircrafts, List<GeoVehicle> outAircrafts)
		{
			int slotsLeft = _aircraftSlots.Length;
			foreach (GeoVehicle aircraft in from f in aircrafts
										orderby f.Stats.MaintenancePoints descending
										select f)
			{
				if (slotsLeft == 0)
				{
					break;
				}
				outAircrafts.Add(aircraft);
				slotsLeft--;
			}
		}

		/// <summary>
		/// Works like aircraft picking but orders by lowest health first, capped at the ground slot
		/// count.
		/// </summary>
		public void PickAutoAssignVehicles(IEnumerable<GeoCharacter> vehicles, List<GeoCharacter> outVehicles)
		{
			int slotsLeft = _groundSlots.Length;
			foreach (GeoCharacter vehicle in from f in vehicles
										  orderby f.Health.IntValue
										  select f)
			{
				if (slotsLeft == 0)
				{
					break;
				}
				outVehicles.Add(vehicle);
				slotsLeft--;
			}
		}

		public VehicleSlotFacilityComponent(VehicleSlotFacilityComponentDef def) : base(def)
		{
			_groundSlots = new GeoCharacter[def.GroundVehicleSlots];
			_aircraftSlots = new GeoVehicle[def.AircraftSlots];
		}

		private VehicleSlotFacilityComponent()
		{
		}

		/// <summary>
		/// Throws for a character whose class is not a vehicle. Otherwise it fills the lowest empty
		/// slot, subscribes to the vehicle's removal and raises OnSlotChanged, or returns false
		/// when every slot is full.
		/// </summary>
		public bool AssignGroundVehicle(GeoCharacter groundVehicle)
		{
			if (!groundVehicle.ClassDef.IsVehicle)
			{
				throw new InvalidOperationException("Cannot assign vehicle! Character " + groundVehicle.DisplayName + " is not a ground vehicle!");
			}
			int freeSlot = -1;
			for (int i = 0; i < _groundSlots.Length; i++)
			{
				if (_groundSlots[i] == null)
				{
					freeSlot = i;
					break;
				}
			}
			if (freeSlot != -1)
			{
				_groundSlots[freeSlot] = groundVehicle;
				if (groundVehicle != null)
				{
					groundVehicle.OnCharacterRemoved += OnGroundVehiclesRemoved;
				}
				this.OnSlotChanged?.Invoke(freeSlot, ground: true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clears the slot before asking the base to auto-assign, so the freed slot can be
		/// refilled.
		/// </summary>
		private void OnGroundVehiclesRemoved(GeoCharacter groundVehicle)
		{
			UnassignGroundVehicle(groundVehicle);
			base.Context.Facility.PxBase.AutoAssignVehicles();
		}

		public bool AssignAircraft(GeoVehicle aircraft)
		{
			int freeSlot = -1;
			for (int i = 0; i < _aircraftSlots.Length; i++)
			{
				if (_aircraftSlots[i] == null)
				{
					freeSlot = i;
					break;
				}
			}
			if (freeSlot != -1)
			{
				_aircraftSlots[freeSlot] = aircraft;
				this.OnSlotChanged?.Invoke(freeSlot, ground: false);
				return true;
			}
			return false;
		}

		public bool IsAssigned(GeoCharacter groundVehicle)
		{
			return Array.IndexOf(_groundSlots, groundVehicle) != -1;
		}

		public bool IsAssigned(GeoVehicle aircraft)
		{
			return Array.IndexOf(_aircraftSlots, aircraft) != -1;
		}

		public int GetSlotIndex(GeoCharacter groundVehicle)
		{
			return Array.IndexOf(_groundSlots, groundVehicle);
		}

		public int GetSlotIndex(GeoVehicle aircraft)
		{
			return Array.IndexOf(_aircraftSlots, aircraft);
		}

		public int GetSlotCount(bool ground)
		{
			if (!ground)
			{
				return _aircraftSlots.Length;
			}
			return _groundSlots.Length;
		}

		/// <summary>
		/// Throws if the vehicle holds no slot, so it only ever returns true.
		/// </summary>
		public bool UnassignGroundVehicle(GeoCharacter groundVehicle)
		{
			int slotIndex = GetSlotIndex(groundVehicle);
			if (slotIndex == -1)
			{
				throw new InvalidOperationException(groundVehicle.DisplayName + " is not assigned to the facility!");
			}
			_groundSlots[slotIndex] = null;
			if (groundVehicle != null)
			{
				groundVehicle.OnCharacterRemoved -= OnGroundVehiclesRemoved;
			}
			this.OnSlotChanged?.Invoke(slotIndex, ground: true);
			return true;
		}

		public GeoCharacter GetGroundVehicleAt(int slotId)
		{
			// Only the upper bound is checked here; a negative index still throws from the array
			// access.
			if (slotId >= _groundSlots.Length)
			{
				throw new IndexOutOfRangeException($"Invalid slot position {slotId} for ground vehicles in {GetType()}");
			}
			return _groundSlots[slotId];
		}

		public bool UnassignAircraft(GeoVehicle aircraft)
		{
			int slotIndex = GetSlotIndex(aircraft);
			if (slotIndex == -1)
			{
				throw new InvalidOperationException(aircraft.Name + " is not assigned to the facility!");
			}
			_aircraftSlots[slotIndex] = null;
			this.OnSlotChanged?.Invoke(slotIndex, ground: false);
			return true;
		}

		/// <summary>
		/// slotIndex also advances for empty slots, so event indices match array positions. A
		/// ground vehicle is healed only while below max health and signals when its health equals
		/// max. An aircraft loses AircraftHealOuput maintenance points only while above 0 and
		/// signals when they reach exactly 0.
		/// </summary>
		public void RepairAssignedVehicles()
		{
			int slotIndex = 0;
			GeoCharacter[] groundSlots = _groundSlots;
			foreach (GeoCharacter vehicle in groundSlots)
			{
				if (vehicle != null && (float)vehicle.Health < (float)vehicle.Health.Max)
				{
					vehicle.Heal(VehicletHealOuput);
					if ((float)vehicle.Health == (float)vehicle.Health.Max)
					{
						this.OnSlotFinishedRepairing?.Invoke(slotIndex, ground: true);
					}
				}
				slotIndex++;
			}
			slotIndex = 0;
			GeoVehicle[] aircraftSlots = _aircraftSlots;
			foreach (GeoVehicle aircraft in aircraftSlots)
			{
				if (aircraft != null && aircraft.Stats.MaintenancePoints > 0f)
				{
					aircraft.AddMaintenancePoints(-1f * AircraftHealOuput);
					if (aircraft.Stats.MaintenancePoints == 0f)
					{
						this.OnSlotFinishedRepairing?.Invoke(slotIndex, ground: false);
					}
				}
				slotIndex++;
			}
		}

		/// <summary>
		/// Only worker changes alter the repair bonus; user-slot changes are ignored.
		/// </summary>
		private void SoldierSlotChanged(UseSoldiersFacilityComponent component, UseSoldiersFacilityComponent.SoldierSlotChangedContext context)
		{
			if (context.Type == UseSoldiersFacilityComponent.SlotType.Worker)
			{
				UpdateOutput();
			}
		}

		/// <summary>
		/// Each occupied worker slot adds WorkerHealtModAdditive, so two workers at 5 give a
		/// modifier of 10. That modifier is applied through GetValueAfterAppliedModifiers to both
		/// base heal amounts.
		/// </summary>
		public override void UpdateOutput()
		{
			AircraftHealOuput = Def.AircraftHealAmount;
			VehicletHealOuput = Def.VehicleHealAmount;
			int workerModifier = 0;
			if (_useSoldiersComponent != null)
			{
				foreach (GeoCharacter activeSoldier in _useSoldiersComponent.GetActiveSoldiers(UseSoldiersFacilityComponent.SlotType.Worker))
				{
					workerModifier += Def.WorkerHealtModAdditive;
				}
			}
			AircraftHealOuput = GetValueAfterAppliedModifiers(AircraftHealOuput, workerModifier, 1f);
			VehicletHealOuput = GetValueAfterAppliedModifiers(VehicletHealOuput, workerModifier, 1f);
			base.UpdateOutput();
		}
	}
}
