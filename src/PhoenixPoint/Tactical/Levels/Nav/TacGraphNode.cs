/*
 * Fits a flat plane to the floor under one navigation node and answers surface normal and height
 * queries from it. GetPlane casts down at five points around the node centre, fits height as a
 * linear function of x and z by least squares, and stores the result in _plane. It recomputes only
 * while the stored normal is zero, so the casts run on the first query. GetSurfaceNormal and
 * GetSurfaceY both read the plane through GetPlane.
 */
using Base.Levels;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Common.Utils;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Nav
{
	[SerializeType]
	public class TacGraphNode : Base.Levels.Nav.Tiled.GraphNode
	{
		protected Plane _plane;

		protected TacticalMap TacticalMap => (TacticalMap)base.Graph.NavMeshMap;

		protected TacGraphNode()
		{
		}

		public TacGraphNode(Vector3 center, Base.Levels.Nav.Tiled.NodeAreas areas)
			: base(center, areas)
		{
		}

		public Plane GetPlane()
		{
			// A zero normal marks the plane as not yet computed. A computed normal has a y of -1
			// divided by a positive length, so it never reads as zero again.
			if (Utl.IsZero(_plane.normal, 1E-05f))
			{
				// Samples sit at the centre and at 0.375 of the node size toward each corner. For
				// a node 1 wide and 1 deep, that is ±0.375 in x and z.
				Vector3 cornerOffset = NodeSize * 0.375f;
				Vector3[] sampleOffsets = new Vector3[5]
				{
					Vector3.zero,
					new Vector3(0f - cornerOffset.x, 0f, 0f - cornerOffset.z),
					new Vector3(0f - cornerOffset.x, 0f, cornerOffset.z),
					new Vector3(cornerOffset.x, 0f, 0f - cornerOffset.z),
					new Vector3(cornerOffset.x, 0f, cornerOffset.z)
				};
				Matrix heights = new Matrix(sampleOffsets.Length, 1);
				Matrix regressors = new Matrix(sampleOffsets.Length, 3);
				Matrix coefficients = new Matrix(3, 1);
				Base.Levels.Nav.NavAreas navAreas = new Base.Levels.Nav.NavAreas(_originalAreas.AreaMask);
				float slope = TacticalMap.MaxSlopeForNavAreas(navAreas);
				LayerMask mask = TacticalMap.LayersForNavAreas(navAreas) & (int)UnityLayers.FloorAllMask;
				// Casts start this far above each sample and reject hits this far below the
				// centre. For NodeSize.y 2 and a max slope of 45°, this gives 2/2·tan45° = 1.
				float castHeight = NodeSize.y / 2f * Mathf.Tan(Mathf.Deg2Rad * slope);
				Vector3 castOffset = new Vector3(0f, castHeight, 0f);
				for (int i = 0; i < sampleOffsets.Length; i++)
				{
					Vector3 start = Center + sampleOffsets[i] + castOffset;
					CastResult castResult = TacticalMap.CastFirstFloorAt(start, mask);
					// A miss or a hit too far down falls back to the centre's height, so every row
					// of the regression is filled.
					Vector3 sample = ((!castResult.IsValid || castResult.Point.y < Center.y - castHeight) ? new Vector3(start.x, Center.y, start.z) : castResult.Point);
					heights[i, 0] = sample.y;
					regressors[i, 0] = 1f;
					regressors[i, 1] = sample.x;
					regressors[i, 2] = sample.z;
				}
				// Fits y = c0 + c1·x + c2·z, with the coefficients stored in that order.
				Matrix.RegressLinear(regressors, heights, coefficients);
				float x = coefficients[1, 0];
				// Rewriting the fit as c1·x − y + c2·z + c0 = 0 gives normal (c1, −1, c2) and
				// distance c0. Dividing both by the normal's length normalizes them, and the
				// normal points downward.
				float y = -1f;
				float z = coefficients[2, 0];
				float d = coefficients[0, 0];
				Vector3 planeNormal = new Vector3(x, y, z);
				float magnitude = planeNormal.magnitude;
				planeNormal /= magnitude;
				d /= magnitude;
				_plane.normal = planeNormal;
				_plane.distance = d;
			}
			return _plane;
		}

		public override Vector3 GetSurfaceNormal(float x, float z)
		{
			return GetPlane().normal;
		}

		public override float GetSurfaceY(float x, float z)
		{
			Plane plane = GetPlane();
			// Solves n·p + d = 0 for y. For flat floor at height 2, n = (0,−1,0) and d = 2, so y =
			// −2/−1 = 2.
			return (0f - (plane.normal.x * x + plane.normal.z * z + plane.distance)) / plane.normal.y;
		}
	}
}
