using System;
using Base.Levels;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
	[Serializable]
	public class HitEffect
	{
		public enum HitAlignment
		{
			HitDirection,
			SurfaceNormal,
		}

		/// <summary>
		/// Distance along the offset direction that lifts the effect off the surface, so it doesn't
		/// clip into it.
		/// </summary>
		public float Offset = 0.02f;

		public GameObject EffectPrefab;

		public bool RotateAroundZ = false;

		public HitAlignment Alignment;

		public GameObject Spawn(CastHit hit, Quaternion hitOrientation)
		{
			if (this.EffectPrefab == null)
			{
				return null;
			}

			Quaternion rot;
			Vector3 offsetUnit;

			switch (this.Alignment)
			{
				case HitAlignment.HitDirection:
					rot = hitOrientation;
					// unity's LineRenderer has the unfortunate issue of not holding a constant
					// width for lines that are oriented towards the camera (Quad view mode)
					// see https://issuetracker.unity3d.com/issues/line-renderer-issue-when-line-is-facing-the-camera
					// so we can't use LineRenderers for shot trails and instead have to emulate
					// volumetric lines using sprite particles, and they can only face in the
					// direction we intend to :/
					offsetUnit = Vector3.back;
					break;

				case HitAlignment.SurfaceNormal:
					// Faces the surface normal; a zero normal gives an identity rotation.
					rot = Quaternion.LookRotation(hit.Normal);
					offsetUnit = Vector3.forward;
					break;

				default:
					throw new NotImplementedException(
						"HitEffect.Spawn: unhandled effect alignment");
			}

			if (this.RotateAroundZ)
			{
				// A random spin about the facing axis varies repeated effects such as decals.
				rot *= Quaternion.AngleAxis(UnityEngine.Random.Range(0.0f, 360.0f), Vector3.forward);
			}

			// Example: with Offset 0.02 and SurfaceNormal alignment, the effect spawns 2 cm out
			// along the normal.
			var pos = hit.Point + rot * offsetUnit * this.Offset;
			return GameObject.Instantiate(this.EffectPrefab, pos, rot);
		}
	}
}
