/*
 * Tuning for VehicleFactionController: the random wait range in hours and the site weights.
 * FactionNotInWarWeightMultiplier and OtherVehiclesMultiplier default to 0, so unless they are set
 * in the asset they cut such havens' weight to 0.
 */
using Base.Defs;
using UnityEngine;
using Base.Utils;

namespace PhoenixPoint.Geoscape.Entities {
	[CreateAssetMenu(fileName = "VehicleFactionControllerDef", menuName = "Defs/Phoenix/VehicleFactionControllerDef")]
	public class VehicleFactionControllerDef : ObjectDef
	{
		[Tooltip("How long will vehicle wait until deciding to visint another site")]
		public RangeData SiteWaitHours = new RangeData(48f, 100f);

		[Header("Site decision weighting")]
		public int SpecialZoneWeight = 2000;

		public int AlienBaseWeight = 20000;

		public float FactionInWarWeightMultiplier = 2f;

		public float FactionNotInWarWeightMultiplier;

		public float OtherVehiclesMultiplier;

		public float LastVisitedSiteMultiplier = 0.5f;

	}
}
