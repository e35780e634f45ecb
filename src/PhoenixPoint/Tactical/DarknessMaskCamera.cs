/*
 * Renders the objects on the mist layer into a blurred mask texture that follows the Cinemachine
 * camera. Init sets up the attached camera to stay disabled, clear to white, draw only the mist
 * layer with a replacement shader, and target a temporary texture sized like the mask. It then
 * subscribes UpdateAndRender to the brain, so each pushed camera state copies pose and field of
 * view and renders once by hand. Render draws into the temporary target and blits it through the
 * blur material into the mask. DisposeRuntimeResources runs at the start of Init and in OnDestroy.
 */
using Cinemachine;
using SETUtil;
using UnityEngine;

namespace PhoenixPoint.Tactical
{
    [RequireComponent(typeof(UnityEngine.Camera))]
    public class DarknessMaskCamera : MonoBehaviour
    {
        private const string REPLACEMENT_SHADER_NAME = "Hidden/DarknessMaskReplacement";
        private const string BLUR_SHADER_NAME = "Hidden/DarknessBlurBlit";

        private Camera _maskCamera;
        private Material _blurMaterial;

        private RenderTexture _renderTextureMask;
        private RenderTexture _renderingTarget;

        private CinemachineBrain _cinemachineBrain;

        /// <summary>
        /// Prepare prerequisites.
        /// </summary>
        public void Init(RenderTexture renderTextureMask, CinemachineBrain cinemachineBrain)
        {
            // Init may run again, so the previous material, temporary texture and brain
            // subscription are released first; otherwise a second Init would subscribe twice.
            DisposeRuntimeResources();

            _maskCamera = GetComponent<Camera>();

            if (renderTextureMask != null)
            {
                _renderingTarget = RenderTexture.GetTemporary(renderTextureMask.width, renderTextureMask.height);
                _maskCamera.targetTexture = _renderingTarget;
            }

            // The camera stays disabled so Unity never renders it on its own; it renders only from
            // Render, once per pushed camera state.
            _maskCamera.enabled = false;
            _maskCamera.clearFlags = CameraClearFlags.SolidColor;
            _maskCamera.backgroundColor = Color.white;
            // Only the mist layer's bit is set; for a layer index of 8 the mask would be 1 << 8 =
            // 256.
            _maskCamera.cullingMask = 1 << DarknessTextureController.MistLayer;
            _maskCamera.SetReplacementShader(Shader.Find(REPLACEMENT_SHADER_NAME), "");

            _blurMaterial = new Material(Shader.Find(BLUR_SHADER_NAME));

            _renderTextureMask = renderTextureMask;
            _cinemachineBrain = cinemachineBrain;

            if (_cinemachineBrain != null)
            {
                _cinemachineBrain.onPushStateToCamera += this.UpdateAndRender;
            }
        }

        /// <summary>
        /// Update position/rotation and render.
        /// </summary>
        public void UpdateAndRender(CameraState state)
        {
            transform.position = state.FinalPosition;
            transform.rotation = state.FinalOrientation;

            _maskCamera.fieldOfView = state.Lens.FieldOfView;

            this.Render();
        }

        private void Render()
        {
            // With no mask texture, nothing is rendered.
            if (_renderTextureMask)
            {
                // RenderTexture.active is saved and restored so rendering that runs after this
                // still draws to its own target.
                RenderTexture cachedRenderTexture = RenderTexture.active;
                RenderTexture.active = _maskCamera.targetTexture;
                _maskCamera.Render();
                Graphics.Blit(_maskCamera.targetTexture, _renderTextureMask, _blurMaterial);
                RenderTexture.active = cachedRenderTexture;
            }
        }

        private void OnDestroy()
        {
            this.DisposeRuntimeResources();
        }

        private void DisposeRuntimeResources()
        {
            if (_blurMaterial != null)
            {
                SceneUtil.SmartDestroy(_blurMaterial);
            }

            if (_renderingTarget != null)
            {
                RenderTexture.ReleaseTemporary(_renderingTarget);
            }

            if (_cinemachineBrain != null)
            {
                _cinemachineBrain.onPushStateToCamera -= this.UpdateAndRender;
            }
        }
    }
}
