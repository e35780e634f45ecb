/*
 * Asset holding the root of the camera decision tree and the hints that keep the director busy
 * while they are present.
 */
using Base.Defs;
using UnityEngine;

namespace Base.Cameras
{
    [CreateAssetMenu(fileName = "CameraDirectorDef", menuName = "Defs/Cameras/CameraDirector")]
    public class CameraDirectorDef : BaseDef
    {
        public CameraDirectorHint[] LockingHints;
        public ExecutionNodes.CameraExecutionDef RootNode;
    }
}
