// Stand-in of the Unity engine's Renderer: keeps its materials, property block and settings; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _sharedMaterials = new Material[0];
        private bool _instanced;
        private MaterialPropertyBlock _propertyBlock;
        private Bounds? _bounds;

        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool forceRenderingOff { get; set; }
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; }

        /// <summary>The world bounds: set ones, else the mesh's bounds placed by the transform, else a point at the transform.</summary>
        public Bounds bounds
        {
            get => _bounds ?? LocalToWorld(localBounds);
            set => _bounds = value;
        }

        public virtual Bounds localBounds { get; set; }

        public Material sharedMaterial
        {
            get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
            set
            {
                if (_sharedMaterials.Length == 0) _sharedMaterials = new Material[1];
                _sharedMaterials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_sharedMaterials.Clone();
            set
            {
                _sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
                _instanced = false;
            }
        }

        /// <summary>The renderer's own copies of its materials, made on first use.</summary>
        public Material material
        {
            get
            {
                Material[] m = materials;
                return m.Length > 0 ? m[0] : null;
            }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                if (!_instanced)
                {
                    for (int i = 0; i < _sharedMaterials.Length; i++)
                    {
                        if (_sharedMaterials[i] != null)
                        {
                            _sharedMaterials[i] = new Material(_sharedMaterials[i]) { name = _sharedMaterials[i].name + " (Instance)" };
                        }
                    }
                    _instanced = true;
                }
                return (Material[])_sharedMaterials.Clone();
            }
            set => sharedMaterials = value;
        }

        public bool HasPropertyBlock() => _propertyBlock != null;

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _propertyBlock = properties == null ? null : new MaterialPropertyBlock();
            _propertyBlock?.CopyFrom(properties);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => SetPropertyBlock(properties);

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (_propertyBlock != null) dest.CopyFrom(_propertyBlock);
            else dest.Clear();
        }

        private Bounds LocalToWorld(Bounds local)
        {
            if (transform == null) return local;
            Vector3 scale = transform.lossyScale;
            Vector3 size = new Vector3(local.size.x * scale.x, local.size.y * scale.y, local.size.z * scale.z);
            Vector3 center = transform.position + transform.rotation * new Vector3(local.center.x * scale.x, local.center.y * scale.y, local.center.z * scale.z);
            return new Bounds(center, size);
        }
    }
}
