/*
 * Spawns a camera prefab for one action-camera definition, keeps its Cinemachine virtual cameras
 * disabled until it is activated, and destroys the prefab after a delay. Initialize must run
 * before Activate, Deactivate or Destroy, because it fills CamObject and VirtualCameras, which
 * those methods use. Activate stores fresh director parameters, places a helper target object,
 * lets every ICameraModifier on the prefab react, and then enables the cameras. Deactivate
 * reverses the modifiers and disables the cameras again.
 */
using Base.Cameras.CameraNodes;
using Base.Cameras.Modifiers;
using Base.Defs;
using Cinemachine;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Playables;

namespace Base.Cameras
{
    public class ActionCam : Defineable
    {
        public BaseDef BaseDef { get; set; }


        public ActionCamDef ActionCamDef => this.Def<ActionCamDef>();
        public Transform TargetTransform { get; private set; }
        public GameObject CamObject { get; private set; }
        public CinemachineVirtualCameraBase[] VirtualCameras { get; private set; }
        public CameraDirectorParams DirectorParams { get; private set; }

        private GameObject _vCamTarget;


        public void Init(BaseDef def, DefRepository repo)
        {
            BaseDef = def;
        }

        public void Initialize(CameraDirectorParams directorParams, [NotNull] GameObject cameraTransforms)
        {
            DirectorParams = directorParams;
            
            // InstantiateOnTarget chooses where the camera spawns: at the director's target
            // transform or at its origin transform.
            var originTransform = ActionCamDef.InstantiateOnTarget ? directorParams.Target : DirectorParams.Origin;
            // With InstantiateInWorldSpace the object is parented under the shared transforms
            // object and takes that object's rotation, so it does not move along with the origin.
            var instantiateTransform = ActionCamDef.InstantiateInWorldSpace ? cameraTransforms.transform : originTransform;

            CamObject = Object.Instantiate(ActionCamDef.CameraPrefab, originTransform.position, instantiateTransform.rotation, instantiateTransform);
            // The offset is applied in the local space of whichever parent was chosen above.
            CamObject.transform.localPosition += ActionCamDef.PositionOffset;
            VirtualCameras = CamObject.GetComponentsInChildren<CinemachineVirtualCameraBase>();
            
            // Cameras start disabled, so a freshly spawned prefab does not take over the view
            // before Activate.
            SetCamerasEnabled(false);
        }

        private void SetCamerasEnabled(bool enabled)
        {
            for(int i = 0; i < VirtualCameras.Length; i++)
            {
                VirtualCameras[i].enabled = enabled;
            }
        }


        private void UpdateTarget()
        {
            TargetTransform = DirectorParams.Target;

            // The helper object is created on the first activation and reused after that; as a
            // child of CamObject it is destroyed along with it.
            if (_vCamTarget == null) 
            {
                _vCamTarget = new GameObject("VCamTarget");
                _vCamTarget.transform.SetParent(CamObject.transform);
            }

            _vCamTarget.transform.position = DirectorParams.TargetPosition;
        }

        public void Activate(CameraDirectorParams directorParams)
        {
            DirectorParams = directorParams;
            UpdateTarget();
            
            var modifiers = CamObject.GetComponentsInChildren<ICameraModifier>();
            for (var i = 0; i < modifiers.Length; i++) {
                modifiers[i].Activate(this);
            }
            
            SetCamerasEnabled(true);
        }

        public void Deactivate()
        {
            var modifiers = CamObject.GetComponentsInChildren<ICameraModifier>();
            for (var i = 0; i < modifiers.Length; i++) {
                modifiers[i].Deactivate();
            }
            
            SetCamerasEnabled(false);
        }

        public void Destroy()
        {
            // The one-second delay keeps the object alive for a short time after the call.
            Object.Destroy(CamObject, 1f);
        }
    }
}
