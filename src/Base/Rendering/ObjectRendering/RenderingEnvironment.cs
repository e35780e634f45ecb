using System;
using UnityEngine;

namespace Base.Rendering.ObjectRendering
{
    /// <summary>
    /// An isolated place to photograph one object: a camera of its own, far from the level, that
    /// renders into a texture of the given size. The engine stand-in draws nothing, so the result
    /// is the background: the given colour, or clear with NoBackground.
    /// </summary>
    public class RenderingEnvironment : IDisposable
    {
        private readonly GameObject _root;
        private readonly Camera _camera;
        private readonly bool _ownsCamera;
        private readonly RenderTexture _target;
        private readonly Color _background;

        public Vector3 OriginPosition => _root.transform.position;
        public Quaternion OriginRotation => _root.transform.rotation;

        public RenderingEnvironment(Vector2Int size, RenderingEnvironmentOption options, Color background, Camera camera)
        {
            _root = new GameObject("RenderingEnvironment");
            _root.transform.position = new Vector3(0f, -10000f, 0f);
            _ownsCamera = camera == null;
            _camera = camera != null ? camera : new GameObject("RenderingCamera").AddComponent<Camera>();
            _target = new RenderTexture(size.x, size.y, 24);
            _camera.targetTexture = _target;
            _background = (options & RenderingEnvironmentOption.NoBackground) != 0 ? Color.clear : background;
            _camera.clearFlags = CameraClearFlags.SolidColor;
            _camera.backgroundColor = _background;
        }

        /// <summary>
        /// Places the camera as the frame asks, seen from the environment origin, and renders.
        /// </summary>
        public void Render(CameraFrameLogic frame, bool useOrigin = true)
        {
            frame.FrameCamera(_camera, useOrigin ? _root.transform : null);
            _camera.Render();
        }

        public void WriteResultsToTexture(Texture2D texture)
        {
            for (int y = 0; y < texture.height; y++)
            {
                for (int x = 0; x < texture.width; x++)
                {
                    texture.SetPixel(x, y, _background);
                }
            }
            texture.Apply();
        }

        public void Dispose()
        {
            _camera.targetTexture = null;
            if (_ownsCamera)
            {
                UnityEngine.Object.Destroy(_camera.gameObject);
            }
            UnityEngine.Object.Destroy(_root);
        }
    }
}
