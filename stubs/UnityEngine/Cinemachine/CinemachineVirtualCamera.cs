// Stand-in of the engine maker's Cinemachine CinemachineVirtualCamera: holds its lens and pipeline components; its state is its own transform, as no aiming or body algorithm runs.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = LensSettings.Default;

        private readonly List<CinemachineComponentBase> _components = new List<CinemachineComponentBase>();

        public override CameraState State => new CameraState { Lens = m_Lens, FinalPosition = transform.position, FinalOrientation = transform.rotation };

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            foreach (CinemachineComponentBase c in _components)
            {
                if (c is T t) return t;
            }
            return null;
        }

        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase, new()
        {
            DestroyCinemachineComponent<T>();
            T component = new T { VirtualCamera = this };
            _components.Add(component);
            return component;
        }

        public void DestroyCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            _components.RemoveAll(c => c is T);
        }
    }
}
