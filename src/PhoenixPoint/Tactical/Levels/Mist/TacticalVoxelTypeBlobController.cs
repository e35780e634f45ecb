/*
 * A MonoBehaviour that drives the visuals of one voxel blob. Spawn and Despawn run coroutines that
 * animate transform.localScale: x and z move linearly, while y follows a per-phase curve. When
 * spawning finishes, the controller picks the quality preset that matches the current particle
 * quality option. Other methods switch the ground-contact and border visuals and set the y scale
 * directly. Spawn and Despawn stop all running coroutines before starting new ones, so a new call
 * replaces any animation already in progress.
 */
using System.Collections;

using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Wwise;

using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Mist
{
    /// <summary>
    /// Unity runs this component's callbacks outside play mode as well.
    /// </summary>
    [ExecuteInEditMode]
    public class TacticalVoxelTypeBlobController : MonoBehaviour
    {
        [Header("Properties")]
        public TacticalVoxelSound Sound;
        public GameObject TouchingGroundVisuals;
        public GameObject NotTouchingGroundVisuals;
        public GameObject BorderVisuals;

        [Header("Voxel Quality")]
        public GameObject LowQualitySetup;
        public GameObject MidQualitySetup;
        public GameObject HighQualitySetup;

        [Header("Spawn")]
        public float SpawnSeconds;

        public Vector3 StartScaleSpawn = Vector3.zero;
        public Vector3 EndScaleSpawn = Vector3.one;

        public AnimationCurve YScaleCurveSpawn;

        [Header("Despawn")]
        public float DespawnSeconds;

        public Vector3 StartScaleDespawn = Vector3.one;
        public Vector3 EndScaleDespawn = Vector3.zero;

        public AnimationCurve YScaleCurveDespawn;

        /// <summary>
        /// The cache is built on the first GetQualityPresets call. It keeps the three setup
        /// references as they were then, so reassigning a setup field afterwards does not change
        /// the cached array.
        /// </summary>
        private GameObject[] _presets;

        public GameObject[] Presets => GetQualityPresets();

        /// <summary>
        /// The object is activated first because a coroutine cannot start on an inactive
        /// GameObject. Stopping all coroutines cancels any despawn still running, which would
        /// otherwise deactivate the object when it finished.
        /// </summary>
        public void Spawn(bool useAnimation = true)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            if (SpawnSeconds > Mathf.Epsilon && useAnimation)
            {
                StopAllCoroutines();
                StartCoroutine(SpawnAnimationCrt(SpawnSeconds, StartScaleSpawn, EndScaleSpawn));
                // StartCoroutine runs AnimationCrt up to its first yield, which already applies a
                // small scale step. This line resets the scale, so the first frame shows
                // StartScaleSpawn exactly.
                transform.localScale = StartScaleSpawn;
            }
            else
            {
                StopAllCoroutines();
                // On this path the scale is not touched; it stays at whatever value it already
                // had.
                SetQualityLevel(GameUtl.GameComponent<OptionsManager>().CurrentGraphicsPreset.ParticleQuality);
            }
        }

        /// <summary>
        /// Whether to animate depends on SpawnSeconds, but the animation's length comes from
        /// DespawnSeconds. If DespawnSeconds is 0, the loop in AnimationCrt never runs and the
        /// object goes straight to deactivation.
        /// </summary>
        public void Despawn(bool useAnimation = true)
        {
            if (SpawnSeconds > Mathf.Epsilon && useAnimation)
            {
                // The object is reactivated so the despawn coroutine can start on it.
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }

                transform.localScale = StartScaleDespawn;
                StopAllCoroutines();
                StartCoroutine(DespawnAnimationCrt(DespawnSeconds, StartScaleDespawn, EndScaleDespawn));
            }
            else
            {
                // Without animation, the scale jumps to EndScaleDespawn before the object is
                // hidden.
                transform.localScale = EndScaleDespawn;
                gameObject.SetActive(false);
            }
        }

        private IEnumerator SpawnAnimationCrt(float seconds, Vector3 startStartSize, Vector3 endSize)
        {
            yield return StartCoroutine(AnimationCrt(seconds, startStartSize, endSize, YScaleCurveSpawn));
            SetQualityLevel(GameUtl.GameComponent<OptionsManager>().CurrentGraphicsPreset.ParticleQuality);
        }

        private IEnumerator DespawnAnimationCrt(float seconds, Vector3 startStartSize, Vector3 endSize)
        {
            yield return StartCoroutine(AnimationCrt(seconds, startStartSize, endSize, YScaleCurveDespawn));
            gameObject.SetActive(false);
            // The scale is set to zero whatever value EndScaleDespawn holds.
            transform.localScale = Vector3.zero;
        }

        /// <summary>
        /// Adds up deltaTime until it reaches the duration, so the last ratio can exceed 1. For
        /// example, with 0.5 seconds and 0.2-second frames, t goes 0.4, 0.8, 1.2; ChangeScale
        /// clamps 1.2 to 1, so the animation ends exactly on the end size. A duration of 0 runs no
        /// frames.
        /// </summary>
        private IEnumerator AnimationCrt(float seconds, Vector3 startStartSize, Vector3 endSize, AnimationCurve scaleCurve)
        {
            float totalTime = 0;
            while (totalTime < seconds)
            {
                totalTime += Time.deltaTime;
                float t = totalTime / seconds;

                ChangeScale(startStartSize, endSize, t, scaleCurve);

                yield return null;
            }
        }

        /// <summary>
        /// Only the clamped time ratio feeds the curve and the x and z lerps. The curve's result is
        /// used unclamped, so it can overshoot. For example, a y range of 0 to 1 with a curve value
        /// of 1.2 gives a y scale of 1.2.
        /// </summary>
        private void ChangeScale(Vector3 startSize, Vector3 endSize, float timeRatio, AnimationCurve scaleCurve)
        {
            timeRatio = Mathf.Clamp01(timeRatio);

            float timeRatioFromCurve = scaleCurve.Evaluate(timeRatio);

            float x = Mathf.LerpUnclamped(startSize.x, endSize.x, timeRatio);
            float y = Mathf.LerpUnclamped(startSize.y, endSize.y, timeRatioFromCurve);
            float z = Mathf.LerpUnclamped(startSize.z, endSize.z, timeRatio);

            transform.localScale = new Vector3(x, y, z);
        }

        /// <summary>
        /// Clamps the intensity and keeps x and z as they are. For example, a spawn y range of 0 to
        /// 1 with intensity 1.5 gives 1. A running animation rewrites the whole scale on its next
        /// frame, which overrides this value.
        /// </summary>
        public void SetIntensity(float intensity)
        {
            intensity = Mathf.Clamp01(intensity);
            float newYScale = Mathf.Lerp(StartScaleSpawn.y, EndScaleSpawn.y, intensity);
            transform.localScale = new Vector3(transform.localScale.x, newYScale, transform.localScale.z);
        }

        /// <summary>
        /// TouchingGroundVisuals is optional; if it is missing, NotTouchingGroundVisuals is always
        /// shown. NotTouchingGroundVisuals has no null check, so it must be assigned.
        /// </summary>
        public void SetTouchingGround(bool touching)
        {
            bool hasTouchingVisuals = TouchingGroundVisuals != null;
            if (hasTouchingVisuals)
            {
                TouchingGroundVisuals.SetActive(touching);
            }
            NotTouchingGroundVisuals.SetActive(!hasTouchingVisuals || !touching);
        }

        /// <summary>
        /// BorderVisuals is optional; if it is missing, this call does nothing.
        /// </summary>
        public void SetIsBorder(bool border)
        {
            if (BorderVisuals != null)
            {
                BorderVisuals.SetActive(border);
            }
        }

        /// <summary>
        /// Hides every assigned preset except the chosen one, then shows the chosen one. If the
        /// level maps to no setup, every preset ends up hidden.
        /// </summary>
        public void SetQualityLevel(OptionsManager.GraphicLevel graphicLevel)
        {
            GameObject visual = GetObjectPerQualityLevel(graphicLevel);

            foreach (var preset in Presets)
            {
                if (preset != null)
                {
                    bool shouldHide = visual == null || visual != preset;
                    if (shouldHide)
                    {
                        preset.SetActive(false);
                    }
                }
            }

            if (visual != null)
            {
                visual.SetActive(true);
            }
        }

        public GameObject[] GetQualityPresets()
        {
            if (_presets == null)
            {
                _presets = new[]
                {
                    LowQualitySetup,
                    MidQualitySetup,
                    HighQualitySetup
                };
            }

            return _presets;
        }

        /// <summary>
        /// Maps the six graphic levels in pairs onto the three setups. Any other value returns
        /// null, which SetQualityLevel treats as hiding all presets.
        /// </summary>
        public GameObject GetObjectPerQualityLevel(OptionsManager.GraphicLevel graphicLevel)
        {
            GameObject qualitySetup = null;
            switch (graphicLevel)
            {
                case OptionsManager.GraphicLevel.VeryLow:
                case OptionsManager.GraphicLevel.Low:
                    qualitySetup = LowQualitySetup;
                    break;
                case OptionsManager.GraphicLevel.Medium:
                case OptionsManager.GraphicLevel.High:
                    qualitySetup = MidQualitySetup;
                    break;
                case OptionsManager.GraphicLevel.VeryHigh:
                case OptionsManager.GraphicLevel.Ultra:
                    qualitySetup = HighQualitySetup;
                    break;

                default:
                    break;
            }
            return qualitySetup;
        }
    }
}
