// Stand-in of the engine maker's Cinemachine pipeline components (CinemachineComponentBase, CinemachineTransposer, CinemachineComposer, CinemachineBasicMultiChannelPerlin, NoiseSettings): they keep their settings; no body, aim or noise algorithm moves the camera.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineComponentBase
    {
        public CinemachineVirtualCamera VirtualCamera { get; internal set; }
    }

    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);

        public Vector3 EffectiveOffset => m_FollowOffset;
    }

    public class CinemachineComposer : CinemachineComponentBase
    {
        /// <summary>The hard limits of the frame in normalized screen units, with 0.5 at the screen's centre: 80% of the screen around its centre.</summary>
        public Rect HardFovGuideRect => new Rect(0.1f, 0.1f, 0.8f, 0.8f);

        public float VerticalFOV => VirtualCamera != null ? VirtualCamera.m_Lens.FieldOfView : LensSettings.Default.FieldOfView;

        public float HorizontalFOV
        {
            get
            {
                float aspect = VirtualCamera != null ? VirtualCamera.m_Lens.Aspect : LensSettings.Default.Aspect;
                return 2f * Mathf.Atan(Mathf.Tan(VerticalFOV * Mathf.Deg2Rad / 2f) * aspect) * Mathf.Rad2Deg;
            }
        }
    }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public NoiseSettings m_NoiseProfile;
        public float m_AmplitudeGain = 1f;
        public float m_FrequencyGain = 1f;
    }

    public class NoiseSettings : ScriptableObject
    {
    }
}
