/*
 * Types for describing and driving camera poses. CameraOrbitParams names what to orbit and what to
 * chase, each as a transform or a fixed point, plus a callback that scores positions. CameraParams
 * holds a position, rotation and FOV that can be read from, written to, and interpolated between
 * Cinemachine virtual cameras. CameraTransition uses CameraParams to move a virtual camera from
 * its current pose to a target pose along a curve over a timer. The damped structs ease a value
 * toward a target, and CameraShake adds Perlin noise to its parent virtual camera while its
 * PlayableDirector plays.
 */
using System;
using Base.Core;
using Base.Utils.Maths;
using Cinemachine;
using UnityEngine;

namespace Base.Cameras
{	public class CameraOrbitParams : IEquatable<CameraOrbitParams>
	{
		public Transform OrbitTransform;
		public Vector3   OrbitPoint;
		public Transform ChaseTransform;
		public Vector3   ChasePoint;
		public bool      InstantTargetOffset;
		public OffsetProps[] OrbitOverrides;
		
		public delegate float PositionScoringCallback(Vector3 position);

		/// <summary>
		/// By default every position scores 0.
		/// </summary>
		public PositionScoringCallback PositionScore = position => 0.0f;
		
		public Vector3 OrbitPosition
		{
			// An assigned transform takes priority over the fixed point.
			get { return OrbitTransform != null ? OrbitTransform.position : OrbitPoint; }
		}

		public Vector3 ChasePosition
		{
			get { return ChaseTransform != null ? ChaseTransform.position : ChasePoint; }
		}

		public bool Equals(CameraOrbitParams other)
		{
			if (other == null) return false;
			// The chase target is compared by transform when one is set; otherwise the points are
			// compared within 1e-05. The orbit target is compared by transform only, and no other
			// field is compared.
			var chaseEquals = ChaseTransform != null ? ChaseTransform == other.ChaseTransform : Utl.Equals(ChasePoint, other.ChasePoint, 1e-05f);
			return other.OrbitTransform == OrbitTransform && chaseEquals;
		}
	}

	public struct CameraParams
	{
		public Vector3    Position;
		public Quaternion Rotation;
		public float      FOV;

		/// <summary>
		/// Values of t outside 0..1 extrapolate. The rotation is a linear quaternion blend, and
		/// Unity normalizes the result.
		/// </summary>
		public static CameraParams Lerp(CameraParams p0, CameraParams p1, float t)
		{
			return new CameraParams
			{
				Position = Vector3.LerpUnclamped(p0.Position, p1.Position, t),
				Rotation = Quaternion.LerpUnclamped(p0.Rotation, p1.Rotation, t),
				FOV      = Mathf.LerpUnclamped(p0.FOV, p1.FOV, t)
			};
		}

		public void GetFromVirtualCamera(CinemachineVirtualCamera camera)
		{
			Position = camera.transform.position;
			Rotation = camera.transform.rotation;
			FOV      = camera.m_Lens.FieldOfView;
		}

		public void SetToVirtualCamera(CinemachineVirtualCamera camera)
		{
			camera.transform.position   = Position;
			camera.transform.rotation   = Rotation;
			camera.m_Lens.FieldOfView = FOV;
		}
	}

	public class CameraTransition
	{
		public CameraParams   From;
		public CameraParams   To;
		public Timer             Timer;
		public AnimationCurve TransitionCurve;

		public bool Complete => Timer.IsElapsed;

		public void Initialize(CinemachineVirtualCamera camera, CameraParams to, Timing timing, float duration, AnimationCurve transitionCurve)
		{
			// From is captured at initialization, so the transition starts from wherever the
			// camera is at that moment.
			From.GetFromVirtualCamera(camera);
			To            = to;
			Timer         = new Timer(timing, (TimeUnit)duration);
			TransitionCurve = transitionCurve;
		}

		public void SetToVirtualCamera(CinemachineVirtualCamera camera)
		{
			// The curve reshapes the timer ratio. For example, at ratio 0.5, a curve value of 0.2
			// places the camera 20% of the way from From to To.
			var t = TransitionCurve.Evaluate(Timer.Ratio);
			var p = CameraParams.Lerp(From, To, t);
			p.SetToVirtualCamera(camera);
		}
	}

	public struct DampedFloat
	{
		public float Current;
		public float Target;
		public float DampFactor;

		public void Set(float value)
		{
			Current = Target = value;
		}

		public void Update(float dt)
		{
			// Lerp clamps dt·DampFactor to 1. DampFactor 10 at dt 0.016 covers 16% of the
			// remaining gap per call, and any dt of 0.1 or more snaps straight to Target.
			Current = Mathf.Lerp(Current, Target, dt * DampFactor);
		}

		public static implicit operator float(DampedFloat damped)
		{
			return damped.Current;
		}
	}

	public struct DampedVector3
	{
		public Vector3 Current;
		public Vector3 Target;
		public float   DampFactor;

		public void Set(Vector3 value)
		{
			Current = Target = value;
		}

		public void Update(float dt)
		{
			Current = Vector3.Lerp(Current, Target, dt * DampFactor);
		}

		public static implicit operator Vector3(DampedVector3 damped)
		{
			return damped.Current;
		}
	}

	public class CameraShake : MonoBehaviour
    {
        public NoiseSettings NoiseSettings;
        public float         AmplitudeGain;
        public float         FrequencyGain;

        private CinemachineVirtualCamera _cameraToApplyStakeEffect { get; set; }
        private UnityEngine.Playables.PlayableDirector _playableDirector { get;set; }
        
        public void Awake()
        {
            _playableDirector = GetComponent<UnityEngine.Playables.PlayableDirector>();
        }
        
        public void Start()
        {
            // Any existing Perlin noise component on the parent virtual camera is replaced with a
            // fresh one before the shake starts.
            _cameraToApplyStakeEffect = transform.parent.GetComponent<CinemachineVirtualCamera>();
            if (_cameraToApplyStakeEffect.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>() != null)
            {
                _cameraToApplyStakeEffect.DestroyCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            }

            _cameraToApplyStakeEffect.AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            StartCoroutine(ShakeCrt());
        }

        private void RemoveCameraShake()
        {
            _cameraToApplyStakeEffect.DestroyCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            Destroy(gameObject);
        }

        private System.Collections.IEnumerator ShakeCrt()
        {
            var camNoiseSettings = _cameraToApplyStakeEffect.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
			// The noise settings are reapplied each frame while the director plays and the camera
			// is enabled. After that, the noise is removed and this object is destroyed.
			while (_playableDirector.state == UnityEngine.Playables.PlayState.Playing && _cameraToApplyStakeEffect.enabled)
            {
                camNoiseSettings.m_NoiseProfile = NoiseSettings;
                camNoiseSettings.m_AmplitudeGain = AmplitudeGain;
                camNoiseSettings.m_FrequencyGain  = FrequencyGain;
                yield return null;
            }
            RemoveCameraShake();
        }
        
        private void OnDisable()
        {
            // Disabling also removes the noise and destroys this object.
            RemoveCameraShake();
        }
    }    
}
