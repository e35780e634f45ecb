// Stand-in of the Unity engine's Camera: keeps its settings and does the perspective arithmetic between world, viewport and screen; nothing is rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float? _aspect;

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera")) return camera;
                }
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public RenderTexture targetTexture { get; set; }
        public Shader replacementShader { get; private set; }

        /// <summary>
        /// This is the whole screen or target texture width here, while Unity scales it by the
        /// camera's viewport rect; pixelHeight below does the same.
        /// </summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public float aspect
        {
            get => _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => _aspect = value;
        }

        /// <summary>Nothing is rendered.</summary>
        public void Render() { }

        /// <summary>
        /// replacementTag is ignored in this stub, while Unity uses it to choose which subshaders
        /// replace the rendering; only the shader is stored.
        /// </summary>
        public void SetReplacementShader(Shader shader, string replacementTag) => replacementShader = shader;

        /// <summary>x and y in 0..1 across the view, z the distance along the camera's forward axis.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtentsAt(p.z);
            float vx = half.x != 0f ? 0.5f + p.x / half.x * 0.5f : 0.5f;
            float vy = half.y != 0f ? 0.5f + p.y / half.y * 0.5f : 0.5f;
            return new Vector3(vx, vy, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtentsAt(position.z);
            float vx = pixelWidth > 0 ? position.x / pixelWidth : 0.5f;
            float vy = pixelHeight > 0 ? position.y / pixelHeight : 0.5f;
            Vector3 local = new Vector3((vx - 0.5f) * 2f * half.x, (vy - 0.5f) * 2f * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>The ray from the camera through a screen point, starting on the near plane.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(near, near - transform.position);
        }

        private Vector2 HalfExtentsAt(float distance)
        {
            float halfHeight = distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(halfHeight * aspect, halfHeight);
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum RenderingPath
    {
        UsePlayerSettings = -1,
        Forward = 1,
        DeferredShading = 3
    }
}
