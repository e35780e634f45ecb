/*
 * Owns the main camera and its CameraBehavior children and chooses which behavior is active.
 * Cursor, center and picking queries are forwarded to the active behavior, with zero as the
 * fallback. A hint first goes to the manager's own switching logic and then to the active
 * behavior. Each frame, Update either blends fog between the outgoing and incoming behaviors while
 * the Cinemachine brain is blending, or copies the current behavior's fog, and then applies the
 * shared CurrentSettings. When a level enters play, the first active camera found in its scenes
 * replaces the main camera until play ends, and render pausing and the audio listener follow that
 * camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Base.Core;
using Base.Levels;
using Base.Utils;
using Cinemachine;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Base.Cameras
{
    /// <summary>
    /// Order -97 places this component ahead of scripts at the default order 0 in Unity's script
    /// call order.
    /// </summary>
    [DefaultExecutionOrder(-97)]
    public class CameraManager : MonoBehaviour, ILevelStateListener, IDebugInfoWriter
    {
        private Camera                _camera;
        private Camera                _overrideCamera;
        /// <summary>
        /// SetCamera sets this flag, and the end of the next Update clears it. In that first frame,
        /// before the brain reports a blend, fog is neither copied nor blended, and the old
        /// CurrentSettings are applied again.
        /// </summary>
        private bool                  _expectingBlend;
        private List<CameraBehavior>  _cameras;
        private CameraBehavior        _previousCamera;
        private CinemachineBrain      _cinemachineBrain;
        private bool                  _objectRenderingPaused = false;

        /// <summary>
        /// While a level supplies an override camera, that camera takes precedence over the child
        /// camera.
        /// </summary>
        public Camera            Camera             => _overrideCamera ?? _camera;

        public UnityEngine.Vector2 CursorScreenPos => CurrentBehavior?.CursorScreenPos ?? Vector2.zero;
        public Vector3 CursorWorldPos              => CurrentBehavior?.CursorWorldPos ?? Vector3.zero;
        public Vector2 CenterScreenPos             => CurrentBehavior?.CenterScreenPos ?? Vector2.zero;
        public Vector3 CenterWorldPos              => CurrentBehavior?.CenterWorldPos ?? Vector3.zero;
        public Vector3 FinalTarget                 => CurrentBehavior?.FinalTarget ?? Vector3.zero;

        public List<CameraBehavior>   CameraBehaviors   => _cameras;
        public CameraBehavior         CurrentBehavior   { get; private set; }
        public CameraBehavior         PreviousBehaviour => _previousCamera;
        public event Action           CinemachineChanged;

        public CinemachineBrain  CinemachineBrain
        {
            get { return _cinemachineBrain; }
            // The setter removes every listener from the old brain's activation and cut events
            // before swapping, then raises CinemachineChanged so subscribers can register on the
            // new brain.
            private set
            {
                _cinemachineBrain?.m_CameraActivatedEvent.RemoveAllListeners();
                _cinemachineBrain?.m_CameraCutEvent.RemoveAllListeners();
                _cinemachineBrain = value;
                CinemachineChanged?.Invoke();
            }
        }

        public bool PauseObjectRendering
        {
            get { return _objectRenderingPaused; }
            set
            {
                // Both cameras are updated before the flag is stored. SetOverrideCamera later
                // reads the flag to pause a newly assigned override camera the same way.
                if (_objectRenderingPaused == value) return;

                PauseRenderingOnCamera(_camera, value);
                if(_overrideCamera != null) PauseRenderingOnCamera(_overrideCamera, value);

                _objectRenderingPaused = value;
            }
        }
        
        private void Awake()
        {
            _camera           = GetComponentInChildren<Camera>(true);
            // Inactive children are included, so behaviors that start disabled are still
            // registered.
            _cameras          = GetComponentsInChildren<CameraBehavior>(true).ToList();
            // In Awake there is no override yet, so the brain comes from the child camera.
            CinemachineBrain  = Camera.GetComponent<CinemachineBrain>();
        }

        private void Update()
        {
            if (CinemachineBrain == null) return;
            
            if (CinemachineBrain.ActiveBlend != null)
            {
                // Fog A comes from the behavior that owns the blend's outgoing virtual camera,
                // falling back to the previously active behavior. Fog B is the current behavior,
                // or A if there is none. A then falls back to B, so whenever either one exists,
                // both are non-null.
                var camA = CinemachineBrain.ActiveBlend.CamA as CinemachineVirtualCameraBase;
                var fogA = CameraBehaviors.FirstOrDefault(x => x.VirtualCameraBase == camA);
                if (fogA == null) fogA = _previousCamera;
                
                var fogB = CurrentBehavior ?? fogA;
                if (fogA == null) fogA = fogB;

                if (fogA != null)
                {
                    var settingsA = fogA.GetFogSettings();
                    var settingsB = fogB.GetFogSettings();
                    // Writes the blend of A and B into CurrentSettings using the brain's current
                    // blend weight.
                    CameraBehavior.FogSettings.Lerp(settingsA, settingsB, CurrentSettings, CinemachineBrain.ActiveBlend.BlendWeight);
                }
            }
            else if(!_expectingBlend)
            {
                if(CurrentBehavior != null) CurrentBehavior.GetFogSettings().CopyTo(CurrentSettings);
            }
            
            _expectingBlend = false;
            // Settings are applied every frame, even when no behavior is active.
            CurrentSettings.Apply();
        }

        public T GetCameraOfType<T>() where T : CameraBehavior
        {
            // Only the exact runtime type T matches, so subclasses of T are skipped. Returns null
            // when nothing matches.
            return (T)CameraBehaviors.Find(new Predicate<CameraBehavior>(c => c.GetType() == typeof(T)));
        }

        internal void AddCamera(CameraBehavior camera)
        {
            CameraBehaviors.Add(camera);
        }

        private void SetCamera(string cameraName)
        {
            // Switching to the current behavior's name does nothing, and this check compares names
            // exactly.
            if(CurrentBehavior != null && cameraName == CurrentBehavior.name) return;

            _expectingBlend = true;
            // The outgoing behavior is remembered even when the new name matches nothing.
            _previousCamera = CurrentBehavior;
            if (CurrentBehavior != null)
            {
                CurrentBehavior.SetActive(false);
            }
            
            // If nothing matches, including a null name, CurrentBehavior becomes null and the old
            // behavior stays deactivated.
            CurrentBehavior = CameraBehaviors.FirstOrDefault(c => c != null && c.name.Equals(cameraName, StringComparison.OrdinalIgnoreCase));
            if (CurrentBehavior != null)
            {
                CurrentBehavior.SetActive(true);
            }
        }

        private bool HandleHint(CameraHint hint, object param)
        {
            switch (hint)
            {
                case CameraHint.SwitchCamera:
                    SetCamera((string)param);
                    return true;
                
                case CameraHint.SwitchPreviousCamera:
                    // Because SetCamera stores the current behavior as previous, switching A to B
                    // and then sending this hint returns to A with B as previous, so repeated
                    // hints alternate. With no previous camera the name is null, and no behavior
                    // is left active.
                    SetCamera(_previousCamera?.name);
                    return true;
                
                default:
                    return false;
            }
        }

        /// <summary>
        /// Switch hints are consumed here, and every other hint goes to the active behavior. A
        /// false result means nothing handled the hint.
        /// </summary>
        public bool Hint(CameraHint hint, object param)
        {
            if (HandleHint(hint, param))
            {
                return true;
            }
            
            if (CurrentBehavior == null) return false;
            return CurrentBehavior.HandleHint(hint, param);
        }

        public void WriteDebugInfo(TextWriter writer, string prefix)
        {
            writer.WriteLine($"{prefix}[CameraManager]");
            writer.WriteLine($"{prefix}  CamPosition: {Camera.transform.position}");
            writer.WriteLine($"{prefix}  CurrentBehavior: {CurrentBehavior}");
            
            if (CurrentBehavior != null)
            {
                writer.WriteLine($"{prefix}  CurrentBehaviour Target: {CurrentBehavior.Target}");
                var behaviourInfo = CurrentBehavior.BehaviorInfo();
                if (!string.IsNullOrEmpty(behaviourInfo))
                {
                    writer.WriteLine($"{prefix}  BehaviourInfo: {behaviourInfo}");
                }
            }
        }

        public int LevelListenerPriority => 0;

        public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
        {
            // Only moves between Loaded and Playing are handled: the override camera is chosen on
            // entering play and cleared on leaving it.
            if (prevState == Level.State.Loaded && newState == Level.State.Playing)
            {
                level.WaitFor(SetOverrideCameraCrt(level, true), -2000);
            }
            else if (prevState == Level.State.Playing && newState == Level.State.Loaded)
            {
                level.WaitFor(SetOverrideCameraCrt(level, false), 2000);
            }
        }

        public Vector3 WorldToScreenPosition(Vector3 worldPos)
        {
            // Uses the active behavior's own camera, not the Camera property, and returns zero
            // when no behavior is active.
            if (CurrentBehavior == null) return Vector3.zero;
            return CurrentBehavior.Camera.WorldToScreenPoint(worldPos);
        }
        
        /// <summary>
        /// All the work happens before the yield break, so the routine finishes in a single step.
        /// </summary>
        private IEnumerator<NextUpdate> SetOverrideCameraCrt(Level level, bool levelEnterPlay)
        {
            if (levelEnterPlay)
            {
                var sceneNames = level.SceneNames;
                var cameras    = new List<Camera>();
                foreach (var name in sceneNames)
                {
                    var scene = SceneManager.GetSceneByName(name);
                    if (scene.IsValid())
                    {
                        foreach (var gameObject in scene.GetRootGameObjects())
                        {
                            // Only cameras that are active and enabled count. The first one found,
                            // walking scenes in list order, then root objects, then child order,
                            // becomes the override; if none is found, the override is cleared.
                            var cm = Array.FindAll(gameObject.GetComponentsInChildren<Camera>(), c => c.isActiveAndEnabled);
                            cameras.AddRange(cm);
                        }
                    }
                }

                Camera cam = null;
                if (cameras.Count > 0) cam = cameras[0];
                SetOverrideCamera(cam);
            }
            else
            {
                SetOverrideCamera(null);
            }
            yield break;
        }

        private void SetOverrideCamera(Camera overrideCamera)
        {
            if (_overrideCamera == overrideCamera) return;
            
            // The old override is deactivated and then unpaused, so it renders normally if it is
            // reactivated later.
            if (_overrideCamera != null)
            {
                _overrideCamera.gameObject.SetActive(false);
                PauseRenderingOnCamera(_overrideCamera, false);
            }

            _overrideCamera = overrideCamera;
            // This runs after the field is assigned, so the Camera property already points at the
            // new camera, or at the main camera when the override is cleared.
            AddAudioListenerToCamera();
            
            if (_overrideCamera != null)
            {
                _overrideCamera.gameObject.SetActive(true);
                PauseRenderingOnCamera(_overrideCamera, _objectRenderingPaused);
                var l = _overrideCamera.GetComponent<AudioListener>();
                if (l) l.enabled = true;
            }

            // The main camera stays active only while no override is set.
            _camera.gameObject.SetActive(_overrideCamera == null);
            // Reassigning through the property fetches the brain from whichever camera now renders
            // and raises CinemachineChanged.
            CinemachineBrain = (_overrideCamera ?? _camera).GetComponent<CinemachineBrain>();
        }

        private void AddAudioListenerToCamera()
        {
            // An AkAudioListener is added only when none exists under the camera. Environment
            // awareness is then turned off on any AkGameObj under the new listener's object.
            var al = Camera.GetComponentInChildren<AkAudioListener>();
            if (al) return;
            var addComponent = Camera.gameObject.AddComponent<AkAudioListener>();
            if (!addComponent) return;
            var gameObj = addComponent.GetComponentInChildren<AkGameObj>();
            if (gameObj)
            {
                gameObj.isEnvironmentAware = false;
            }
        }

        private static void PauseRenderingOnCamera(Camera cmra, bool pause)
        {
            var controal = cmra.gameObject.GetComponent<CullEverythingController>();
            if (controal == null)
            {
                // The controller is added on first use and reused after that, so the mask it
                // restores is the one it captured when it was first added.
                controal = cmra.gameObject.AddComponent<CullEverythingController>();
            }
            controal.PauseRendering(pause);
        }

        public Ray GetPickingRay()
        {
            // Without a behavior, the ray goes through CursorScreenPos, which is then zero.
            return CurrentBehavior?.GetPickingRay() ?? Camera.ScreenPointToRay(CursorScreenPos);
        }

        /// <summary>
        /// Update overwrites this shared fog state and applies it every frame. The density
        /// multiplier starts at 1.
        /// </summary>
        public CameraBehavior.FogSettings CurrentSettings = new CameraBehavior.FogSettings()
        {
            FogDensityMultiplier = 1.0f
        };
    }
}
