// Stand-in of the engine maker's Cinemachine CinemachineClearShot: a camera of child virtual cameras whose live child is the enabled child of highest priority; no shot quality is evaluated.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineClearShot : CinemachineVirtualCameraBase
    {
        public float m_ActivateAfter;
        public float m_MinDuration;

        public ICinemachineCamera LiveChild
        {
            get
            {
                CinemachineVirtualCameraBase best = null;
                foreach (CinemachineVirtualCameraBase child in GetComponentsInChildren<CinemachineVirtualCameraBase>())
                {
                    if (child != this && child.transform.parent == transform && child.isActiveAndEnabled && (best == null || child.Priority > best.Priority)) best = child;
                }
                return best;
            }
        }

        public override CameraState State
        {
            get
            {
                ICinemachineCamera live = LiveChild;
                return live != null ? live.State : new CameraState { Lens = LensSettings.Default, FinalPosition = transform.position, FinalOrientation = transform.rotation };
            }
        }
    }
}
