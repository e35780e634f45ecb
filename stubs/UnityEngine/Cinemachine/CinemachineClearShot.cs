// Stand-in of the engine maker's Cinemachine CinemachineClearShot: a camera of child virtual cameras whose live child is the enabled child of highest priority; no shot quality is evaluated.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineClearShot : CinemachineVirtualCameraBase
    {
        public float m_ActivateAfter;
        public float m_MinDuration;

        public CinemachineVirtualCameraBase[] ChildCameras
        {
            get
            {
                System.Collections.Generic.List<CinemachineVirtualCameraBase> children = new System.Collections.Generic.List<CinemachineVirtualCameraBase>();
                foreach (CinemachineVirtualCameraBase vcam in GetComponentsInChildren<CinemachineVirtualCameraBase>())
                {
                    if (vcam != this && vcam.transform.parent == transform) children.Add(vcam);
                }
                return children.ToArray();
            }
        }

        public ICinemachineCamera LiveChild
        {
            get
            {
                CinemachineVirtualCameraBase best = null;
                foreach (CinemachineVirtualCameraBase child in ChildCameras)
                {
                    if (child.isActiveAndEnabled && (best == null || child.Priority > best.Priority)) best = child;
                }
                return best;
            }
        }

        public override CameraState State
        {
            get
            {
                ICinemachineCamera live = LiveChild;
                return live != null ? live.State : new CameraState { Lens = LensSettings.Default, RawPosition = transform.position, RawOrientation = transform.rotation, OrientationCorrection = Quaternion.identity };
            }
        }
    }
}
