/*
 * Settable bounds plus a way to get the default bounds.
 */
using UnityEngine;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
	public interface IBoundsUpdatable
	{
		Bounds UpdatableBounds { get; set; }

		Bounds GetDefaultBounds();
	}
}
