/*
 * Describes what a camera chase should follow, either a transform or a fixed vector, together with
 * flags for how the chase behaves. GetExpectedFinalPosition predicts where the chase ends by
 * clamping the chase position into bounds and, if enabled, snapping its height to a whole number
 * of floors.
 */
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Cameras
{
    public class CameraChaseParams
    {
        public delegate void ChaseOverCallback();

        public Transform ChaseTransform;
        public AnimationCurve ChaseCurve;

        public Vector3 ChaseVector;

        //Variables determining chase behaviour & physics.
        public bool LockCameraMovement;
        public bool SnapToFloorHeight = true;

        public bool Instant;
        public bool EndChaseIfInstant = true;
        public bool ChaseOnlyOutsideFrame;
        /// <summary>
        /// A live transform takes precedence over ChaseVector; Unity's bool conversion also treats
        /// a destroyed transform as absent.
        /// </summary>
        public Vector3 ChasePos => ChaseTransform ? ChaseTransform.position : ChaseVector;

        public Vector3 GetExpectedFinalPosition(Bounds bounds, float floorHeight)
        {
            Vector3 finalPos = Utl.ClampToBounds(ChasePos, bounds);

            if (SnapToFloorHeight)
                finalPos.y = Mathf.Round(finalPos.y / floorHeight) * floorHeight;

            return finalPos;
        }

        public override string ToString()
        {
            return $"ChaseTransform: {(ChaseTransform != null ? ChaseTransform.name : "null")}, " +
                   $"ChaseCurve: {(ChaseCurve != null)}, " +
                   $"ChaseVector: {ChaseVector}, " +
                   $"LockCameraMovement: {LockCameraMovement}, " +
                   $"SnapToFloorHeight: {SnapToFloorHeight}, " +
                   $"ChasePos: {ChasePos}, " +
                   $"Instant: {Instant}, " +
                   $"EndChaseIfInstant: {EndChaseIfInstant}, " +
                   $"ChaseOnlyOutsideFrame: {ChaseOnlyOutsideFrame}";
        }
    }
}
