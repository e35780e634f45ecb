/*
 * Describes a vehicle stat buff that targets one vehicle definition, or every vehicle when no
 * definition is set, and rebuilds a vehicle's stats from its definition's base stats. Modifiers
 * combine by adding their buff data field by field, so several buffs can be summed before
 * UpdateBaseVehicleStats applies the total.
 */
using System;

namespace PhoenixPoint.Geoscape.Entities
{
	public class GeoVehicleStatModifier
	{
		public GeoVehicleDef VehicleDef;

		public GeoVehicleStatModifier.VehicleBuffData ModData;

		public bool IsGlobal
		{
			get
			{
				return this.VehicleDef == null;
			}
		}

		/// <summary>
		/// Adds b's data into a and returns a itself, so the left operand is changed in place and
		/// b's VehicleDef is ignored.
		/// </summary>
		public static GeoVehicleStatModifier operator +(GeoVehicleStatModifier a, GeoVehicleStatModifier b)
		{
			a.ModData += b.ModData;
			return a;
		}

		public void UpdateBaseVehicleStats(GeoVehicle vehicle)
		{
			// Each multiplier is a fraction added to 1, so a RangeMultiplier of 0.25 on a base
			// range of 1000 gives 1250. Every call starts again from base stats, so repeated calls
			// do not compound.
			vehicle.Stats.MaximumRange = vehicle.VehicleDef.BaseStats.MaximumRange * (1f + this.ModData.RangeMultiplier);
			vehicle.Stats.SpaceForUnits = vehicle.VehicleDef.BaseStats.SpaceForUnits + this.ModData.SpaceForUnits;
			vehicle.Stats.Speed = vehicle.VehicleDef.BaseStats.Speed * (1f + this.ModData.SpeedMultiplier);
			// The scaled value is cast to int, which truncates, so a base of 15 with a multiplier
			// of 0.1 gives 16.5 and becomes 16.
			vehicle.Stats.MaxMaintenancePoints = (int)(vehicle.VehicleDef.BaseStats.MaxMaintenancePoints * (1f + this.ModData.MaxMaintenancePointsMultiplier));
			// Copies the new maximum range into the vehicle's Range object so both values stay in
			// step.
			vehicle.Range.Range = vehicle.Stats.MaximumRange;
		}

		[Serializable]
		public struct VehicleBuffData
		{
			/// <summary>
			/// a is a struct copy, so the sum changes neither operand.
			/// </summary>
			public static GeoVehicleStatModifier.VehicleBuffData operator +(GeoVehicleStatModifier.VehicleBuffData a, GeoVehicleStatModifier.VehicleBuffData b)
			{
				a.RangeMultiplier += b.RangeMultiplier;
				a.SpeedMultiplier += b.SpeedMultiplier;
				a.SpaceForUnits += b.SpaceForUnits;
				a.MaxMaintenancePointsMultiplier += b.MaxMaintenancePointsMultiplier;
				return a;
			}

			public float RangeMultiplier;

			public float SpeedMultiplier;

			public int SpaceForUnits;

			public float MaxMaintenancePointsMultiplier;
		}
	}
}
