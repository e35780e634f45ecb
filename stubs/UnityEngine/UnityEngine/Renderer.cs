// Stand-in of the Unity engine's Renderer: keeps its materials, property block and settings; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _sharedMaterials = new Material[0];
        private bool _instanced;
        private MaterialPropertyBlock _propertyBlock;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        /// <summary>The world bounds: the local bounds moved and scaled by the transform, not turned (the local bounds are those of the mesh, if any).</summary>
        public Bounds bounds
        {
            get
            {
                // Unity's world bounds enclose the local box after the full transform, rotation
                // included, so a rotated renderer gets a larger box in Unity than it does here.
                Bounds local = localBounds;
                Vector3 scale = transform.lossyScale;
                Vector3 size = new Vector3(Mathf.Abs(local.size.x * scale.x), Mathf.Abs(local.size.y * scale.y), Mathf.Abs(local.size.z * scale.z));
                return new Bounds(transform.TransformPoint(local.center), size);
            }
        }

        public virtual Bounds localBounds { get; set; }

        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;

        public Material sharedMaterial
        {
            get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
            set => sharedMaterials = new[] { value };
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
                        if (_sharedMaterials[i] != null) _sharedMaterials[i] = new Material(_sharedMaterials[i]) { name = _sharedMaterials[i].name + " (Instance)" };
                    }
                    _instanced = true;
                }
                return (Material[])_sharedMaterials.Clone();
            }
            set => sharedMaterials = value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _propertyBlock = properties == null ? null : new MaterialPropertyBlock();
            _propertyBlock?.CopyFrom(properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (_propertyBlock != null) dest.CopyFrom(_propertyBlock);
            else dest.Clear();
        }
    }
}
