/*
 * Adapts an item to the camera field of view using ControllingDef. UpdateForFov may deactivate the
 * object past InvisibleOverFov. Past BillboardStartFov, it computes a 0–1 blend and raises
 * _updateBillboard, and Update then slerps each frame from the parent-relative original rotation
 * toward a camera-facing one by that blend. Falling back below the start FoV, or having no start
 * FoV, restores the stored rotation and clears the flag.
 */
using UnityEngine;

namespace PhoenixPoint.Geoscape.View
{
    public class FovControllableBehavior : MonoBehaviour
    {
        public FoVControllableItemDef ControllingDef;

        private bool _updateBillboard;

        private Quaternion _originalRot;

        private float _billboardProgression;

        public void OnEnable()
        {
            // Rotation at enable time, unless billboarding is under way, is the pose blended away
            // from and restored when billboarding ends.
            if (!_updateBillboard)
            {
                _originalRot = base.transform.localRotation;
            }
        }

        public void UpdateForFov(float newFov)
        {
            if (ControllingDef == null || base.GetComponentInChildren<MeshRenderer>() == null)
            {
                return;
            }
            if (ControllingDef.InvisibleOverFov > 0f)
            {
                // The object stays active only while the FoV is strictly below the threshold.
                // While it is inactive, Unity stops calling its Update.
                base.gameObject.SetActive(ControllingDef.InvisibleOverFov > newFov);
            }
            if (ControllingDef.BillboardStartFov > 0f)
            {
                if (ControllingDef.BillboardStartFov < newFov)
                {
                    CalculateBillboardFraction(newFov);
                    return;
                }
                _updateBillboard = false;
                base.transform.rotation = base.transform.parent.rotation * _originalRot;
                _billboardProgression = 0f;
            }
            else if (_updateBillboard)
            {
                base.transform.localRotation = _originalRot;
                _updateBillboard = false;
                _billboardProgression = 0f;
            }
        }

        public void Update()
        {
            if (!(base.GetComponentInChildren<MeshRenderer>() == null) && _updateBillboard)
            {
                Quaternion originalRotation = base.transform.parent.rotation * _originalRot;
                // These fixed offsets turn the camera rotation into the facing the mesh needs.
                // Applying the 90-degree yaw quaternion2 twice adds a half turn.
                Quaternion quaternion = Quaternion.LookRotation(Vector3.up, Vector3.back);
                Quaternion quaternion2 = Quaternion.LookRotation(Vector3.right, Vector3.up);
                base.transform.rotation = Quaternion.Slerp(originalRotation, Camera.main.transform.rotation * quaternion * quaternion2 * quaternion2, _billboardProgression);
            }
        }

        private void CalculateBillboardFraction(float newFov)
        {
            if (ControllingDef.BillboardFullFov <= newFov)
            {
                _billboardProgression = 1f;
            }
            else
            {
                float fovRange = ControllingDef.BillboardFullFov - ControllingDef.BillboardStartFov;
                float fovPastStart = newFov - ControllingDef.BillboardStartFov;
                if (fovRange > 0f)
                {
                    // The blend is linear: start 30, full 60 and FoV 45 give 15 / 30 = 0.5. When
                    // the range is not positive, the previous value is kept.
                    _billboardProgression = fovPastStart / fovRange;
                }
            }
            if (!_updateBillboard)
            {
                _updateBillboard = true;
            }
        }
    }
}
