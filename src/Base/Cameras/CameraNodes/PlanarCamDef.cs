/*
 * Planar camera node that builds chase parameters from the director's origin or target. It decides
 * whether the camera follows a live transform, a fixed position, or nothing. GetChaseParams also
 * receives the node currently running, so a switch from a non-planar camera can make the chase
 * instant.
 */
using UnityEngine;

namespace Base.Cameras.CameraNodes
{
	[CreateAssetMenu(fileName = "PlanarCamDef", menuName = "Defs/Cameras/PlanarCam")]
	public class PlanarCamDef : CamDef
	{
		public DirectorParamsTransform Chase;
		public bool DisableInputDuringChase = true;
		public bool ChaseWithCurve = true;
		public AnimationCurve ChaseCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		public bool AlignToFloorHeight;
		public float LockTime;

		[Tooltip("Chasing a transform has to be manually deactivated or the camera will be locked.")]
		public bool UsePositionOverTransform;
		public bool ChaseOnlyOutsideFrame;

		public virtual CameraChaseParams GetChaseParams(CameraDirectorParams directorParams,
			ExecutionNodes.CamDefExecutionDef currentNode)
		{
			// Without director parameters there is nothing to chase, so the method returns null.
			if (directorParams == null)
			{
				return null;
			}

			Transform chaseTransform = null;

			switch (Chase)
			{
				case DirectorParamsTransform.Origin:
					chaseTransform = directorParams.Origin;
					break;
				case DirectorParamsTransform.Target:
					chaseTransform = directorParams.Target;
					break;
			}

			// The curve is dropped when curved chasing is off, and input locking follows
			// DisableInputDuringChase.
			CameraChaseParams chaseParams = new CameraChaseParams
			{
				LockCameraMovement = DisableInputDuringChase,
				ChaseCurve = ChaseWithCurve ? ChaseCurve : null,
				SnapToFloorHeight = AlignToFloorHeight
			};


			// A position snapshot takes precedence over the live transform when this flag is set;
			// per the tooltip, a transform chase must otherwise be ended by hand.
			if (UsePositionOverTransform)
			{
				switch (Chase)
				{
					case DirectorParamsTransform.Origin:
						chaseParams.ChaseVector = directorParams.OriginPosition;
						break;
					case DirectorParamsTransform.Target:
						chaseParams.ChaseVector = directorParams.TargetPosition;
						break;
				}
			}
			else if (chaseTransform != null)
			{
				chaseParams.ChaseTransform = chaseTransform;
			}
			else
			{
				// Null means no chase, e.g. Chase is Target but the director has no Target
				// transform.
				chaseParams = null;
			}

			//Should not be chasing when switching to a Planar Node
			if (chaseParams != null && currentNode != null && !(currentNode.Camera is PlanarCamDef))
			{
				chaseParams.Instant = true;
			}

			// Applied last, so it covers both transform and position chases.
			if (chaseParams != null)
			{
				chaseParams.ChaseOnlyOutsideFrame = ChaseOnlyOutsideFrame;
			}

			return chaseParams;
		}

	}
}
