/*
 * Holds a scanner's design-time settings and creates its save-data type. By default the range
 * grows from 10 to 100 earth units over 12 hours.
 */
using Base.Entities;
using Base.UI;
using PhoenixPoint.Common.Core;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities;

[CreateAssetMenu(fileName = "GeoScannerDef", menuName = "Defs/Phoenix/GeoScannerDef")]
public class GeoScannerDef : GeoActorDef
{
	public EarthUnits StartingRange = new EarthUnits(10f);

	public EarthUnits MaximumRange = new EarthUnits(100f);

	public float ExpansionTimeHours = 12f;

	public override ActorInstanceData CreateInstanceData()
	{
		return new GeoScanner.GeoScannerInstanceData();
	}
}
