/*
 * Receives all parcel transforms, its own parcel and the plot after loading.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
	public interface IPlotLoadable
	{
		void OnAllPlotParcelsLoaded(List<Transform> parcels, Transform myParcel, MapPlot plot);
	}
}
