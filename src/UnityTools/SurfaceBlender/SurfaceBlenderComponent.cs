/*
 * Answers gameplay queries about which physic material lies under a ray on a blended surface mesh.
 * Init caches the renderer's shared material and its control map. InitRuntime also builds an
 * inactive child object with a MeshCollider that uses the same mesh. A query switches that
 * collider on, raycasts it, and reads the control map pixel at the hit UV. The pixel's color
 * channels pick a physic material, unless its alpha water depth reaches the def's threshold, in
 * which case the wet material is used; the collider is switched off again afterward.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace UnityTools.SurfaceBlender {
    public class SurfaceBlenderComponent : MonoBehaviour {
        public SurfaceBlenderDef SurfaceBlenderDef;

        /// <summary>
        /// These fields are serialized but hidden, so the values set by Init are stored with the
        /// object without appearing in the inspector.
        /// </summary>
        [SerializeField] [HideInInspector] private MeshCollider _collider;
        [SerializeField] [HideInInspector] private Material _material;
        [SerializeField] [HideInInspector] private Texture2D _controlMap;

        void Start() {
            InitRuntime();
        }

        /// <summary>
        /// Init runs on every inspector change and on every enable, so the cached material and
        /// control map follow edits to the renderer.
        /// </summary>
        private void OnValidate() {
            Init();
        }

        private void OnEnable() {
            Init();
        }

        public void Init() {
            // This is the shared material, so the texture set below changes that material for
            // every renderer that uses it.
            _material = GetComponent<MeshRenderer>().sharedMaterial;

            if (_material != null) {
                if (_material.HasProperty("_ControlMap")) {
                    _controlMap = _material.GetTexture("_ControlMap") as Texture2D;
                }

                // The waves normal is filled in only when the slot is empty, which keeps a texture
                // assigned by hand; TryFix, by contrast, overwrites the slot whenever the def has
                // a texture.
                if (_material.HasProperty("_WavesBumpMap") && _material.GetTexture("_WavesBumpMap") == null &&
                    SurfaceBlenderDef != null && SurfaceBlenderDef.WavesNormal != null) {
                    _material.SetTexture("_WavesBumpMap", SurfaceBlenderDef.WavesNormal);
                }
            }
        }

        public void InitRuntime() {
            Init();

            // The collider is built only when none is cached, so repeated InitRuntime calls reuse
            // the existing one.
            if (_collider == null) {
                GameObject newObject = new GameObject("SurfaceBlenderRaycastTarget");
                // Being on the Ignore Raycast layer and kept inactive stops general physics
                // raycasts from hitting this copy; queries raycast this collider directly.
                newObject.layer = LayerMask.NameToLayer("Ignore Raycast");
                newObject.transform.SetParent(transform);
                newObject.transform.localPosition = Vector3.zero;
                newObject.transform.localScale = Vector3.one;
                // With zero local position and unit scale, copying the world rotation makes the
                // child match the parent's transform, so hit UVs line up with the rendered mesh.
                newObject.transform.rotation = transform.rotation;
                _collider = newObject.AddComponent<MeshCollider>();
                _collider.sharedMesh = GetComponent<MeshFilter>().sharedMesh;
                _collider.gameObject.SetActive(false);
            }
        }

        #region API

        public PhysicMaterial GetPhysicMaterialAt(Ray ray) {
            return GetSurfaceInfoAt(ray).PhysicMaterial;
        }

        public SurfaceBlenderComponentResult GetSurfaceInfoAt(Ray ray) {
            var result = new SurfaceBlenderComponentResult();

            if (ValidRuntimeSetup()) {
                // Collider.Raycast does not hit a disabled collider, so the object is switched on
                // only for the length of this test.
                _collider.gameObject.SetActive(true);
                if (_collider.Raycast(ray, out var hit, float.PositiveInfinity)) {
                    // Multiplying the UV by the texture size gives pixel coordinates; for example,
                    // UV (0.5, 0.25) on a 512 map gives (256, 128). A UV of 1 rounds to the width
                    // itself, which GetPixel then clamps or wraps according to the texture's wrap
                    // mode.
                    var pixCoord =
                        new Vector2Int(Mathf.RoundToInt(hit.textureCoord.x * _controlMap.width),
                            Mathf.RoundToInt(hit.textureCoord.y * _controlMap.height));

                    var pixel = _controlMap.GetPixel(pixCoord.x, pixCoord.y);

                    result.WaterDepth = pixel.a;
                    // Below the threshold, the dominant color channel picks the material. At or
                    // above it, or when the material list is empty, the wet material is returned.
                    result.PhysicMaterial = result.WaterDepth < SurfaceBlenderDef.WaterMaterialThreshold &&
                                            SurfaceBlenderDef.PhysicMaterials.Length != 0
                        ? SurfaceBlenderDef.PhysicMaterials[ColorToMaterialId(pixel)]
                        : SurfaceBlenderDef.WetPhysicMaterial;
                }
                _collider.gameObject.SetActive(false);
            }
            else {
                Debug.LogError("Invalid SurfaceBlenderComponent or material setup at " + gameObject.name);
            }
            // On an invalid setup or a missed ray, the result keeps a null material and a depth of
            // zero.
            return result;
        }

        /// <summary>
        /// Pushes the def's texture array and waves normal onto the material whenever the def has
        /// them; returns false only when the material or the def is missing.
        /// </summary>
        public bool TryFix() {
            if (_material == null || SurfaceBlenderDef == null)
                return false;

            if (SurfaceBlenderDef.Array != null) {
                _material.SetTexture("_TexArray", SurfaceBlenderDef.Array);
            }

            if (SurfaceBlenderDef.WavesNormal != null) {
                _material.SetTexture("_WavesBumpMap", SurfaceBlenderDef.WavesNormal);
            }

            return true;
        }

        /// <summary>
        /// GetSurfaceInfoAt needs each of these: the collider to raycast, a readable control map
        /// for GetPixel, and the def for the threshold and the materials.
        /// </summary>
        public bool ValidRuntimeSetup() {
            return _collider != null
                && _material != null
                && _material.shader == ShaderLib.SB_Standard
                && _controlMap != null
                && _controlMap.isReadable
                && SurfaceBlenderDef != null;
        }

        /// <summary>
        /// Checks blue, then green, then red against 0.5, so blue wins when several channels pass;
        /// for example, (0.6, 0.7, 0.2) gives 2. The id is capped at the last index, so with two
        /// materials a blue pixel maps to 1.
        /// </summary>
        private int ColorToMaterialId(Color color) {
            int result = 0;

            if (color.b >= .5f)
                result = 3;
            else if (color.g >= .5f)
                result = 2;
            else if (color.r >= .5f)
                result = 1;

            result = Mathf.Min(result, SurfaceBlenderDef.PhysicMaterials.Length - 1);
            return result;
        }

        /// <summary>
        /// Returns each distinct def used by the components that FindObjectsOfType finds, which by
        /// default skips inactive objects; the HashSet leaves the order of the list undefined.
        /// </summary>
        public static List<SurfaceBlenderDef> CollectDependencyDefsInScene() {
            HashSet<SurfaceBlenderDef> defs = new HashSet<SurfaceBlenderDef>();

            var components = FindObjectsOfType<SurfaceBlenderComponent>();

            foreach (SurfaceBlenderComponent surfaceBlenderComponent in components) {
                if (surfaceBlenderComponent.SurfaceBlenderDef != null)
                    defs.Add(surfaceBlenderComponent.SurfaceBlenderDef);
            }

            return defs.ToList();
        }

        #endregion
    }
}
