/*
 * Serialized settings for VehicleComponent: passenger capacity, whether passengers die with the
 * vehicle, the empty and mounted statuses, the mount socket name, entry points and passenger
 * visibility flags.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Statuses;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.Entities
{
	[CreateAssetMenu(fileName = "VehicleComponentDef", menuName = "Defs/Entities/VehicleComponent")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class VehicleComponentDef : ObjectDef
	{
		/// <summary>
		/// FormerlySerializedAs keeps values saved under the older field name when assets load.
		/// </summary>
		[FormerlySerializedAs("PassangerCapacity")]
		[Range(0, 100)]
		public int PassengerCapacity;

		[FormerlySerializedAs("KillPassangersOnDeath")]
		public bool KillPassengersOnDeath = true;

		public TacStatusDef EmptyStatus;

		public MountedStatusDef AppliedMountedStatus;

		/// <summary>
		/// Name of the child transform that MountSocket looks up and line-of-sight checks aim at.
		/// </summary>
		public string MountSocket = "EXT_MountPoint";

		/// <summary>
		/// Local offsets from the vehicle, rotated with it, where actors may enter or exit.
		/// </summary>
		public List<Vector3> EntryPoints;

		[Tooltip("Can be empty. Used for redirecting navigation while an actor is entering this vehicle.")]
		public string EntranceMidPoint = "";

		public bool HasDoor = true;

		public bool PassengersInteractable;
		public bool PassengersHidden = true;
	}
}
