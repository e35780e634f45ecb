using System;
using UnityEngine;

namespace Base.Rendering.ObjectRendering
{
    /// <summary>
    /// Renders copies of objects in a rendering environment: StageObject places a copy at the
    /// environment origin, and the copies are removed on Dispose.
    /// </summary>
    public class ObjectRenderer : IDisposable
    {
        private readonly RenderingEnvironment _environment;
        private readonly Transform _stage;

        public ObjectRenderer(RenderingEnvironment environment, Transform stage)
        {
            _environment = environment;
            _stage = stage != null ? stage : new GameObject("ObjectRendererStage").transform;
            _stage.position = environment.OriginPosition;
            _stage.rotation = environment.OriginRotation;
        }

        public GameObject StageObject(GameObject original)
        {
            GameObject copy = UnityEngine.Object.Instantiate(original, _stage);
            copy.transform.localPosition = Vector3.zero;
            copy.transform.localRotation = Quaternion.identity;
            return copy;
        }

        public void Render(CameraFrameLogic frame)
        {
            _environment.Render(frame, true);
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(_stage.gameObject);
        }
    }
}
