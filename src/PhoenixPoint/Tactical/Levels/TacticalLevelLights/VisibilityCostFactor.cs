using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.TacticalLevelLights
{
	/// <summary>
	/// Component that holds a single Factor value, 1 by default.
	/// </summary>
	public class VisibilityCostFactor : MonoBehaviour
	{
		public float Factor = 1;
	}
}
