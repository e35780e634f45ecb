using UnityEngine;

namespace Base.Utils
{
    /// <summary>
    /// Added to a camera, takes one picture of what the camera shows, after the frame's updates,
    /// and keeps it in Screenshot. Whoever added it destroys it once the picture is taken.
    /// </summary>
    public class ScreenshotCreator : MonoBehaviour
    {
        /// <summary>
        /// Null until the picture is taken.
        /// </summary>
        public Texture2D Screenshot { get; private set; }

        private void LateUpdate()
        {
            if (Screenshot != null)
            {
                return;
            }

            Camera camera = GetComponent<Camera>();
            int width = camera.pixelWidth;
            int height = camera.pixelHeight;
            RenderTexture target = RenderTexture.GetTemporary(width, height);
            RenderTexture previousTarget = camera.targetTexture;
            RenderTexture previousActive = RenderTexture.active;

            // The camera draws into a texture of its own size, whose pixels are then read back.
            camera.targetTexture = target;
            camera.Render();
            RenderTexture.active = target;
            Texture2D screenshot = new Texture2D(width, height, TextureFormat.RGBA32, false);
            screenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            screenshot.Apply();

            camera.targetTexture = previousTarget;
            RenderTexture.active = previousActive;
            RenderTexture.ReleaseTemporary(target);
            Screenshot = screenshot;
        }
    }
}
