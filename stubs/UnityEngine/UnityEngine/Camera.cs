// Stand-in of the Unity engine's Camera: keeps its settings and does the projection arithmetic between world, viewport and screen; nothing is rendered.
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
                foreach (Camera camera in allCameras)
                {
                    if (camera.CompareTag("MainCamera")) return camera;
                }
                return null;
            }
        }

        public static Camera current => null;

        public static Camera[] allCameras
        {
            get => System.Array.FindAll(FindObjectsOfType<Camera>(), c => c.isActiveAndEnabled);
        }

        public static int allCamerasCount => allCameras.Length;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public DepthTextureMode depthTextureMode { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public float[] layerCullDistances { get; set; } = new float[32];
        public Shader replacementShader { get; private set; }
        public string replacementTag { get; private set; }

        public int pixelWidth => (int)(targetTexture != null ? targetTexture.width : Screen.width * rect.width);
        public int pixelHeight => (int)(targetTexture != null ? targetTexture.height : Screen.height * rect.height);
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight);

        public float aspect
        {
            get => _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => _aspect = value;
        }

        public void ResetAspect() => _aspect = null;

        public Matrix4x4 cameraToWorldMatrix => Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
        public Matrix4x4 worldToCameraMatrix => cameraToWorldMatrix.inverse;

        /// <summary>Nothing is rendered.</summary>
        public void Render() { }

        public void SetReplacementShader(Shader shader, string replacementTag)
        {
            replacementShader = shader;
            this.replacementTag = replacementTag;
        }

        public void ResetReplacementShader() => SetReplacementShader(null, null);

        /// <summary>x and y in 0..1 across the view, z the distance along the camera's forward axis.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtentsAt(p.z);
            float vx = half.x != 0f ? 0.5f + p.x / half.x * 0.5f : 0.5f;
            float vy = half.y != 0f ? 0.5f + p.y / half.y * 0.5f : 0.5f;
            return new Vector3(vx, vy, p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtentsAt(position.z);
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.rotation * Vector3.forward : near - transform.position;
            return new Ray(near, direction);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        private Vector2 HalfExtentsAt(float distance)
        {
            if (orthographic) return new Vector2(orthographicSize * aspect, orthographicSize);
            float halfHeight = distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(halfHeight * aspect, halfHeight);
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum RenderingPath
    {
        UsePlayerSettings = -1,
        VertexLit = 0,
        Forward = 1,
        DeferredLighting = 2,
        DeferredShading = 3
    }

    [System.Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }
}
