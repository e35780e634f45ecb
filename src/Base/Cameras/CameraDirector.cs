/*
 * Chooses what the game camera does by matching a list of hints in CameraDirectorState against the
 * node tree of a CameraDirectorDef. Hint and RemoveHint add or remove an entry and re-evaluate.
 * Evaluate passes the matched camera node to HandleCameraNode, which either spawns an ActionCam or
 * asks the CameraManager to switch to the tactical, orbit, first-person or geoscape behavior.
 * Action cams occupy two slots: the main cam and the previous off cam, which is destroyed when a
 * Cinemachine blend ends or when the next transfer happens. Busy combines a time lock, a locking
 * hint and a lock during blends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Cameras.CameraNodes;
using Base.Cameras.ExecutionNodes;
using Base.Core;
using Base.Defs;
using Cinemachine;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;
using UnityEngine.Playables;

namespace Base.Cameras
{
    public class CameraDirector : MonoBehaviour
    {
        public event Action OnBlendingOver;
        public CameraDirectorDef CameraDirectorDef;
        public CameraManager Manager { get; private set; }
        public CinemachineBrain CinemachineBrain => Manager.CinemachineBrain;
        public DefRepository Repo { get; private set; }
        public Camera Camera => Manager.Camera;

        public bool Blending { get; private set; }

        /// <summary>
        /// True only while the current behavior is a PlanarScrollCamera that is running a chase.
        /// </summary>
        public bool Chasing
        {
            get
            {
                var tacticalCamera = Manager.CurrentBehavior as PlanarScrollCamera;
                if (tacticalCamera == null)
                    return false;

                return tacticalCamera.IsDoingChase;
            }
        }

        /// <summary>
        /// Busy while the time lock has not expired, while a locking hint is present in the state,
        /// or while the current node's camera locks during a blend that is in progress.
        /// </summary>
        public bool Busy => Timing.Now < (TimeUnit)LockedUntil || LockingHint != null || LockedByBlending;

        public bool Silenced;
        private ActionCam _mainCam;
        private ActionCam _offCam;
        public CameraDirectorState DirectorState { get; private set; } = new CameraDirectorState();
        public Timing Timing { get; private set; }

        public CamDefExecutionDef CurrentNode { get; private set; }
        public ActionCam ActiveCam => _mainCam;
        public float LockedUntil { get; private set; }
        /// <summary>
        /// Evaluate sets this to the first hint from the definition's LockingHints that is present
        /// in the state, or to null.
        /// </summary>
        public CameraDirectorHint? LockingHint;

        public bool LockedByBlending => (CurrentNode?.Camera.LockDuringTransition ?? false) && Blending;

        private GameObject _cameraTransforms;
        /// <summary>
        /// Found or created on first access and then cached.
        /// </summary>
        public GameObject CameraTransforms => _cameraTransforms ??= UnityUtil.FindOrCreate("/TacticalActors/Transforms", true);


        private void Awake()
        {
            var game = GameUtl.Game();
            Manager = game.GetComponent<CameraManager>();
            Timing = game.GetComponent<TimeSource>().Timing;
            Repo = game.GetComponent<DefRepository>();

            // The brain may be absent; the listener is added again whenever the manager reports a
            // change.
            CinemachineBrain?.m_CameraActivatedEvent.AddListener(CinemachineBlendStarted);
            Manager.CinemachineChanged += CinemachineChanged;
            // The previous action cam is destroyed only after the blend finishes, so it stays in
            // place during the transition.
            OnBlendingOver += () =>
            {
                _offCam?.Destroy();
                _offCam = null;
            };
            // An evaluation with an empty state chooses the starting camera.
            Evaluate();
        }

        private void CinemachineChanged()
        {
            CinemachineBrain?.m_CameraActivatedEvent.AddListener(CinemachineBlendStarted);
        }

        private void CinemachineBlendStarted(ICinemachineCamera arg1, ICinemachineCamera arg2)
        {
            Blending = true;
        }

        private void Update()
        {
            // Blending is set by the activation event and cleared here once the brain stops
            // blending, which then raises OnBlendingOver.
            if (Blending && !CinemachineBrain.IsBlending)
            {
                Blending = false;
                OnBlendingOver?.Invoke();
            }
        }

        public void Hint(CameraDirectorHint hint, CameraDirectorParams param)
        {
            DirectorState.Push(hint, param);
            Evaluate();
        }

        public void RemoveHint(CameraDirectorHint hint)
        {
            DirectorState.Pop(hint);
            Evaluate();
        }

        private void Evaluate(bool silentRefresh = false)
        {
            var stateMessage = $"Evaluating CameraDirector State: {DirectorState}";
            var resultMessage = "";

            // Match walks the node tree and writes a description of its result into resultMessage,
            // which is logged below.
            var result = CameraDirectorDef.RootNode.Match(DirectorState, ref resultMessage);
            if (!silentRefresh)
                Debug.Log($"{stateMessage}, Result: {resultMessage}");

            switch (result)
            {
                case CamDefExecutionDef camDefExecutionDef:
                    HandleCameraNode(camDefExecutionDef);
                    CurrentNode = camDefExecutionDef;
                    break;
                // A dummy node leaves both the camera and CurrentNode unchanged.
                case DummyCamExecutionDef _:
                    break;
                default:
                    Debug.LogError($"Evaluated to a non-camera node: {result.GetType().Name}");
                    break;
            }

            LockingHint = GetLockingHint();

            // A silent refresh keeps all params; otherwise unmanaged params of hints that the
            // current node does not read are dropped.
            if (!silentRefresh)
                DirectorState.ClearUnmanagedParams(CurrentNode.StateFrom);
        }

        public bool Hint(CameraHint hint, object param = null)
        {
            return Manager.Hint(hint, param);
        }

        private void SwitchToPlanarCamera(PlanarCamDef camera, CameraDirectorParams directorParams)
        {
            SwitchToBehavior("TacticalCamera");

            var chaseParams = camera.GetChaseParams(directorParams, CurrentNode);
            var curve = chaseParams?.ChaseCurve;
            // The lock uses the value, not the time, of the curve's last key. For example, a last
            // value of 1.5 with a LockTime of 0.5 locks for 2.
            var chaseDuration = (curve != null) ? curve[curve.length - 1].value : 0f;

            LockCamera(chaseDuration + camera.LockTime);
            Hint(CameraHint.ChaseTarget, chaseParams);
        }

        private void SwitchToBehavior(string camera)
        {
            // Passing null deactivates the current action cam and moves it to the off slot, so the
            // named behavior takes over.
            TransferCam(null);
            Manager.Hint(CameraHint.SwitchCamera, camera);
        }

        private void SwitchToOrbitCamera(OrbitCamDef camera, CameraDirectorParams directorParams)
        {
            // The clone keeps the node assignment from changing the params stored in the state.
            var paramsCopy = directorParams.Clone();
            paramsCopy.CurrentDirectorNode = camera;
            SwitchToBehavior("OrbitCamera");
            Manager.Hint(CameraHint.Orbit, paramsCopy);
        }

        private void SwitchToGeoscapeCamera(GeoscapeCamDef camera, CameraDirectorParams directorParams)
        {
            SwitchToBehavior("GeoscapeCamera");
            // A zero target position is treated as having no geoscape target to chase.
            if (directorParams != null && directorParams.TargetPosition != Vector3.zero)
            {
                var geoscapeParams = camera.GetGeoscapeParams(directorParams);
                Manager.Hint(CameraHint.ChaseGeoTarget, geoscapeParams);
            }
        }

        private void HandleCameraNode(CamDefExecutionDef camNode)
        {
            var cameraDef = camNode.Camera;
            // Params come from the newest entry of the first hint in StateFrom that has params.
            var state = DirectorState.GetParams(camNode.StateFrom);

            switch (cameraDef)
            {
                // A new instance is created when the node changes or the definition is not
                // persistent; otherwise the next case keeps the running cam.
                case ActionCamDef actionCam when camNode != CurrentNode || !actionCam.PersistentInstance:
                {
                    var instance = Repo.Instantiate<ActionCam>(cameraDef as ActionCamDef);
                    instance.Initialize(state, CameraTransforms);
                    TransferCam(instance);
                    ActivateCam(_mainCam, state);
                    break;
                }
                case ActionCamDef _:
                    break;
                case OrbitCamDef orbitCam:
                    SwitchToOrbitCamera(orbitCam, state);
                    break;
                case PlanarCamDef planarCam:
                    SwitchToPlanarCamera(planarCam, state);
                    break;
                case FirstPersonCamDef _:
                    SwitchToBehavior("FirstPersonCamera");
                    break;
                case GeoscapeCamDef geoCam:
                    SwitchToGeoscapeCamera(geoCam, state);
                    break;
                default:
                    Debug.LogError($"Camera of type {cameraDef.GetType().Name} cannot be handled.");
                    break;
            }
        }

        private void LockCamera(float duration)
        {
            // Taking the maximum means a lock never shortens an existing one. For example, with a
            // lock until 10, the time now at 8 and a duration of 1, the lock stays at 10.
            LockedUntil = Mathf.Max(LockedUntil, (float)(Timing.Now + (TimeUnit)duration));
        }

        private void TransferCam(ActionCam cam)
        {
            // The older off cam is destroyed first, then the main cam is deactivated and moved to
            // the off slot, so at most two instances are held.
            _offCam?.Destroy();
            _mainCam?.Deactivate();
            _offCam = _mainCam;
            _mainCam = cam;
        }


        private CameraDirectorHint? GetLockingHint()
        {
            // The order of LockingHints decides which hint is reported when several are present.
            foreach (var hint in CameraDirectorDef.LockingHints)
                if (DirectorState.Contains(hint))
                    return hint;

            return null;
        }

        private void ActivateCam(ActionCam cam, CameraDirectorParams directorParams)
        {
            _mainCam.Activate(directorParams);

            Hint(CameraHint.SwitchCamera, "ActionCamera");
            // If the prefab has a PlayableDirector, the director stays locked for the length of
            // the timeline.
            var director = _mainCam.CamObject.GetComponent<PlayableDirector>();
            if (director)
            {
                LockCamera((float)director.duration);
            }
        }

        public IEnumerator<NextUpdate> WaitWhileBusy()
        {
            while (Busy)
                yield return NextUpdate.NextFrame;
        }

        public void ForcedReset(bool clearDirectorState = true)
        {
            // Clearing the state gives a logged re-evaluation from scratch; without clearing, the
            // evaluation is silent and keeps the unmanaged params.
            if (clearDirectorState)
                DirectorState.StateItems.Clear();

            Evaluate(silentRefresh: !clearDirectorState);
        }

        public Ray GetPickingRay()
        {
            return Manager.GetPickingRay();
        }
    }
}
