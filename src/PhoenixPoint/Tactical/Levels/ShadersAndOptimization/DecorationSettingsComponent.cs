using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.ShadersAndOptimization
{
	/// <summary>
	/// A level decoration that is drawn only from a graphics detail setting upwards: its renderers
	/// are switched off below MinimumDetail.
	/// </summary>
	public class DecorationSettingsComponent : MonoBehaviour
	{
		[Range(0f, 1f)]
		public float MinimumDetail;

		public void OptimizeAndApplySettigns(float graphicsDetail)
		{
			bool shown = graphicsDetail >= MinimumDetail;
			foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
			{
				renderer.enabled = shown;
			}
		}
	}
}
