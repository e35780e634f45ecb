/*
 * Builds a parabola mesh between two points raised by their ground offsets, and places the object
 * at the raised start.
 */
using UnityEngine;

namespace Base.Utils
{
	public class ParableTesselator : MonoBehaviour
	{
		public float Thickness = 0.025f;
		public float Curve = 0.1f;
		public int MeshDetail = 20;
		public float DashSize = 20;
		public float GroundOffsetAtStartPosition;
		public float GroundOffsetAtEndPosition = 1;

		public void Tesselate(Vector3 startPos, Vector3 endPos)
		{
			var f = startPos + new Vector3(0, GroundOffsetAtStartPosition, 0);
			gameObject.transform.position = f;
			var t = endPos + new Vector3(0, GroundOffsetAtEndPosition, 0);
			var flatDiff = t - f;
			var textureScale = new Vector2(Thickness, Thickness);
			// The curve amount passed scales with the raised span: a span of 10 units with Curve
			// 0.1 passes 1.
			Tesselator.ExtrudeBoxAlongParableInMesh(
				gameObject.GetComponent<MeshFilter>().mesh,
				flatDiff.magnitude * Curve,
				f, t,
				textureScale,
				MeshDetail,
				DashSize,
				out var _);
		}
	}
}
