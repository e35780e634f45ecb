// Stand-in of the Standard Assets' edge-detection image effect (UnityStandardAssets.ImageEffects):
// a plain camera component that keeps its settings and renders nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class EdgeDetection : MonoBehaviour
	{
		public enum EdgeDetectMode
		{
			SobelDepthThin
		}

		public EdgeDetectMode mode = EdgeDetectMode.SobelDepthThin;
		public Shader edgeDetectShader;
		public float edgeExp = 1f;
		public float sampleDist = 1f;
		public float edgesOnly;
	}
}
