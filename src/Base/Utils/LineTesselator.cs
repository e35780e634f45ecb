/*
 * Extrudes a Thickness-square box along the points into the attached mesh, looped only when Looped
 * is set and forceUnloop is not, then moves the object to the first point.
 */
using UnityEngine;

namespace Base.Utils
{
	public class LineTesselator : MonoBehaviour
	{
		public float Thickness = 0.045f;
		public float TextureScaleAlongU = 1.0f;
		public bool Looped;

		public void Tesselate(Vector3[] line, bool forceUnloop = false)
		{
			Tesselator.ExtrudeBoxAlongSplineInMesh(
				gameObject.GetComponent<MeshFilter>().mesh,
				new Vector2(Thickness, Thickness),
				TextureScaleAlongU,
				line,
				!forceUnloop && Looped);
			gameObject.transform.position = line[0];
		}
	}
}
