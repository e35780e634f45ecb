/*
 * Draws an IMGUI panel for profiling level density and collecting scene statistics. The Mat. and
 * Vert. buttons both lead to SampleEnvironment, which gathers non-ignored scene objects and fits a
 * volume to the tactical map or to the union of map parcel bounds. It then builds a new
 * SamplingEnvironment and has every cell sample with the chosen logic delegate, which divides a
 * count by its budget in LevelBudgetDef. Collect Scene Info instead runs each ILevelProfilerLogic
 * type in this assembly. The current sampling environment is shared: each sample replaces it and
 * ClearScenePreview disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Base.Core;
using SETUtil;
using SETUtil.Common.Extend;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace UnityTools.LevelDesign
{
    public class LevelDesignProfiler
    {
        #region Constants

        /// <summary>
        /// Used as the horizontal offset of the information list in GetInformationListRect, with 10
        /// more added.
        /// </summary>
        public const int WIDTH_CONSTRAINT = 100;
        public const int HEIGHT_CONSTRAINT = 250;

        /// <summary>
        /// Lower limit for each side when a bounds size is turned into volume, so flat objects
        /// still count: a 4 × 0 × 2 plane counts as 4 × 0.1 × 2 = 0.8.
        /// </summary>
        private const float MIN_VOLUME_SIDE = 0.1f;
        private const int BUTTON_HEIGHT = 35;

        private const string BUDGET_DEF_RESOURCE = "Runtime/LDP/LDP_LevelBudgetDef";
        private const string IGNORED_OBJECTS_DEF_RESOURCE = "Runtime/LDP/LDP_IgnoredObjectsDef";

        #endregion

        #region Static Fields

        private static LevelBudgetDef _levelBudgetDef;

        public static LevelBudgetDef LevelBudgetDef
        {
            // Loaded lazily on first access. If the resource is missing, the field stays null and
            // every later access tries the load again.
            get
            {
                if (_levelBudgetDef == null)
                {
                    _levelBudgetDef = Resources.Load<LevelBudgetDef>(BUDGET_DEF_RESOURCE);
                }

                return _levelBudgetDef;
            }
        }

        #endregion

        #region Fields And Properties

        #region Events

        public UnityEvent onCloseActionRequest = new UnityEvent();
        public UnityEvent onCollectSceneInfo = new UnityEvent();
        public UnityEvent onSampleEnvironment = new UnityEvent();

        #endregion

        #region UI

        public bool ShowInformationList;

        private Vector2 _scrollView = Vector2.zero;
        public bool IsGameDraw = false;

        #endregion

        public List<InformationEntry> InformationEntries = new List<InformationEntry>();

        private readonly ProfilerSampleOption[] _profilerSampleOptions;

        private SamplingEnvironment _samplingEnvironment;
        #endregion

        /// <summary>
        /// Fallback sampling volume, a 150-unit cube centred on the origin, used when neither a
        /// tactical map nor map parcels give bounds. A found area overwrites it and is kept for
        /// later samples.
        /// </summary>
        private Bounds _samplingEnvironmentArea = new Bounds(Vector3.zero, Vector3.one * 150f);

        public LevelDesignProfiler()
        {
            // Each option pairs a button label with the private method that clears the preview and
            // samples with its logic.
            _profilerSampleOptions = new[]
            {
                new ProfilerSampleOption(
                    new GUIContent(" Mat.", LBPIcons.Material, "Material density profiling"),
                    CollectMaterialInformation
                ),
                new ProfilerSampleOption(
                    new GUIContent(" Vert.", LBPIcons.Vertex, "Vertex density profiling"),
                    CollectVertexInformation
                )
            };
        }

        #region Method

        public void DrawMain()
        {
            GUILayout.Label("Sample:");
            foreach (ProfilerSampleOption profilerSampleOption in _profilerSampleOptions)
            {
                if (GUILayout.Button(profilerSampleOption.GUIContent, GUILayout.Height(BUTTON_HEIGHT)))
                {
                    profilerSampleOption.onSelect?.Invoke();
                }
            }
            
            if (GUILayout.Button("Clear"))
            {
                ClearScenePreview();
            }

            EditorUtil.HorizontalRule();

            if (GUILayout.Button("Collect\nScene Info"))
            {
                CollectGeneralSceneInfo();
                ShowInformationList = true;
            }

            // The label shows the stored entry count and an arrow for whether the list is open,
            // for example "Info (4) ◄" when shown.
            if (GUILayout.Button($"Info ({InformationEntries.Count}) {(ShowInformationList ? "◄" : "►")}"))
            {
                ShowInformationList = !ShowInformationList;
            }

            if (GUILayout.Button("Close"))
            {
                onCloseActionRequest.Invoke();
            }
        }

        public void DrawInformationListContents()
        {
            _scrollView = GUILayout.BeginScrollView(_scrollView);
            foreach (InformationEntry informationEntry in InformationEntries)
            {
                informationEntry.Draw();
            }
            GUILayout.EndScrollView();
        }

        public void DrawVisualization()
        {
            // Does nothing before the first sample or after ClearScenePreview, because the
            // environment is null then.
            _samplingEnvironment?.Draw(IsGameDraw, Camera.main);
        }
        
        public Rect GetInformationListRect(float xCoord, float yCoord)
        {
            // Places a fixed 300 × 350 list 10 units to the right of the width constant, so an
            // xCoord of 20 gives x = 130.
            return new Rect(xCoord + WIDTH_CONSTRAINT + 10, yCoord, 300, 350);
        }

        /// <summary>
        /// Clears any data and visualization functionality from previous sampling
        /// </summary>
        public void ClearScenePreview()
        {
            // The environment is disposed before the reference is dropped, and the null stops
            // DrawVisualization from drawing it.
            _samplingEnvironment?.Dispose();
            _samplingEnvironment = null;

            EditorUtil.ClearSceneGUI();
        }

        #region Utility

        /// <summary>
        /// Scans scene for objects and removes ones defined ignored
        /// </summary>
        /// <returns></returns>
        public static List<GameObject> CollectSceneObjects()
        {
            // Without the def, every active GameObject that FindObjectsOfType returns is kept.
            IgnoredObjectsDef ignoredObjectsDef = Resources.Load<IgnoredObjectsDef>(IGNORED_OBJECTS_DEF_RESOURCE);
            List<GameObject> allObjects = new List<GameObject>();
            allObjects.AddRange(Object.FindObjectsOfType<GameObject>());

            if (ignoredObjectsDef != null)
            {
                allObjects.RemoveAll(a => IsItemIgnored(a, ignoredObjectsDef));
            }

            return allObjects;
        }

        public static float CalculateBudgetCof(int count, float budget, float sampledVolume, float samplingArea)
        {
            // The result is count divided by budget: 30 materials against a budget of 20 gives
            // 1.5, which is above 1 once the count exceeds the budget. A zero budget gives float
            // infinity, or NaN when the count is also 0.
            return count / budget;
        }

        public static bool IsItemIgnored(GameObject go)
        {
            IgnoredObjectsDef ignoredObjectsDef = Resources.Load<IgnoredObjectsDef>(IGNORED_OBJECTS_DEF_RESOURCE);
            return IsItemIgnored(go, ignoredObjectsDef);
        }

        private static bool IsItemIgnored(GameObject go, IgnoredObjectsDef ignoredObjectsDef)
        {
            bool ignoreReceived = false;

            // Names match as case-insensitive substrings, so an ignored name "Light" also catches
            // "PointLight_02".
            foreach (string ignoredName in ignoredObjectsDef.IgnoredNames)
            {
                if (go.name.IndexOf(ignoredName, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    ignoreReceived = true;
                    break;
                }
            }

            // The layer check runs only when no name matched. The layer index becomes a one-bit
            // mask (layer 8 gives 256), which is tested against IgnoredLayers.
            if (!ignoreReceived)
            {
                ignoreReceived =
                    (1 << go.layer).ContainsAnyFlag((int)ignoredObjectsDef.IgnoredLayers);
            }

            return ignoreReceived;
        }

        #endregion

        #region Calculation

        private void SampleEnvironment(SampleLogic sampleLogic)
        {
            onSampleEnvironment.Invoke();
            ClearScenePreview();
            GameObject[] allObjects = CollectSceneObjects().ToArray();
            
            //Try to bound the environment to the map bounds
            PhoenixPoint.Tactical.Levels.TacticalMap tacticalMap = GameUtl.GameComponent<Game>() == null
	            ? null
	            : GameUtl.CurrentLevel()?.GetComponent<PhoenixPoint.Tactical.Levels.TacticalMap>();
            Bounds? samplingArea = tacticalMap != null ? tacticalMap.Bounds : (Bounds?) null;
	        
	        if (!samplingArea.HasValue)
            {
				//If we have failed to find the tact map, then tries to bound to any available mapParcel instead
	            var mapParcels = Object.FindObjectsOfType<PhoenixPoint.Common.Levels.MapGeneration.MapParcel>();
	            if (mapParcels.Length > 0)
	            {
		            // The union starts from the first parcel's bounds, or from default zero-size
		            // bounds at the origin if that parcel has no MapParcelDef. Example: parcels
		            // spanning x 0–10 and 10–20 combine to 0–20.
		            Bounds? firstParcelBounds = 
			            (mapParcels.FirstOrDefault()?.BaseDef as 
				            PhoenixPoint.Common.Levels.MapGeneration.MapParcelDef)?.Bounds;

		            Bounds resultBounds = firstParcelBounds ?? default;
					//Retrieve and combine total map bounds
					foreach (PhoenixPoint.Common.Levels.MapGeneration.MapParcel mapParcel in mapParcels)
		            {
			            Bounds? parcelBound = (mapParcel.BaseDef as PhoenixPoint.Common.Levels.MapGeneration.MapParcelDef)?.Bounds;

			            // samplingArea is set only when at least one parcel has bounds, so parcels
			            // without defs leave the fallback in force.
			            if (parcelBound != null)
			            {
				            resultBounds.Encapsulate((Bounds) parcelBound);
				            samplingArea = resultBounds;
			            }
		            }
	            }
            }

            if (samplingArea != null)
            {
                _samplingEnvironmentArea = (Bounds) samplingArea;
	        }

			// Reading LevelBudgetDef here loads _levelBudgetDef before any cell samples. The
			// sample logic methods need this because they read the field directly.
			_samplingEnvironment = new SamplingEnvironment(
                _samplingEnvironmentArea,
                LevelBudgetDef.SampleVolume,
                allObjects
            );

            foreach (SampleCell cell in _samplingEnvironment.Cells)
            {
                cell.SampleAndRecord(sampleLogic);
            }
        }

        #region Material

        private SampleLogicResult MaterialSampleLogic(List<GameObject> gameObjects, out List<GameObject> usedSources)
        {
            List<NullableValuePair<Mesh, Material[]>> detectedMaterials =
                new List<NullableValuePair<Mesh, Material[]>>();
            
            float samplePointVolume = 0;

            usedSources = new List<GameObject>();

            foreach (GameObject go in gameObjects)
            {
                Renderer foundRenderer = go.GetComponent<Renderer>();
                MeshFilter foundFilter = go.GetComponent<MeshFilter>();

                // Only objects with both a Renderer and a MeshFilter count; others are neither
                // counted nor listed as used sources.
                if (foundRenderer != null && foundFilter != null)
                {
                    // A linear search over earlier pairs compares the shared mesh by reference and
                    // the material arrays with LDPUtil.CompareMaterials. Ten objects sharing one
                    // mesh and material set therefore add a single entry.
                    bool hasCombination = detectedMaterials
                            .FirstOrDefault(
                                a => a.Key == foundFilter.sharedMesh &&
                                     LDPUtil.CompareMaterials(a.Value, foundRenderer.sharedMaterials)
                            ) != null;

                    if (!hasCombination)
                    {
                        detectedMaterials.Add(new NullableValuePair<Mesh, Material[]>(
                                foundFilter.sharedMesh,
                                foundRenderer.sharedMaterials)
                        );
                    }

                    usedSources.Add(go);

                    // Renderer bounds are in world space, so scaling an object changes its volume
                    // here.
                    Vector3 renderSize = foundRenderer.bounds.size;
                    samplePointVolume += Mathf.Max(renderSize.x, MIN_VOLUME_SIDE) *
                                         Mathf.Max(renderSize.y, MIN_VOLUME_SIDE) *
                                         Mathf.Max(renderSize.z, MIN_VOLUME_SIDE);
                }
            }

            // Entries reports the number of distinct mesh and material combinations.
            return new SampleLogicResult()
            {
                Value = CalculateBudgetCof(
                    detectedMaterials.Count,
                    _levelBudgetDef.MaterialsPerSample,
                    samplePointVolume,
                    _levelBudgetDef.SampleVolume
                ),

                Entries = detectedMaterials.Count
            };
        }

        private void CollectMaterialInformation()
        {
            ClearScenePreview();
            SampleEnvironment(new SampleLogic(MaterialSampleLogic));
        }

        #endregion

        #region Vertex

        private SampleLogicResult VertexSampleLogic(List<GameObject> gameObjects, out List<GameObject> usedSources)
        {
            int vertexCount = 0;
            float samplePointVolume = 0;
            
            usedSources = new List<GameObject>();

            foreach (GameObject go in gameObjects)
            {
                MeshFilter filter = go.GetComponent<MeshFilter>();
                // Objects that have a MeshFilter but no mesh assigned are skipped.
                if (filter != null && filter.sharedMesh != null)
                {
                    Mesh mesh = filter.sharedMesh;
                    // Vertices are summed per object, so ten objects sharing a 500-vertex mesh add
                    // 5,000.
                    vertexCount += mesh.vertexCount;
                    usedSources.Add(go);

                    // Mesh bounds are in the mesh's local space, so object scale does not affect
                    // this volume, unlike the renderer bounds used by the material logic.
                    Vector3 boundsSize = mesh.bounds.size;
                    samplePointVolume += Mathf.Max(boundsSize.x, MIN_VOLUME_SIDE) * 
                                         Mathf.Max(boundsSize.y, MIN_VOLUME_SIDE) *
                                         Mathf.Max(boundsSize.z, MIN_VOLUME_SIDE);
                }
            }

            return new SampleLogicResult()
            {
                Value = CalculateBudgetCof(
                    vertexCount,
                    _levelBudgetDef.VerticesPerSample,
                    samplePointVolume,
                    _levelBudgetDef.SampleVolume
                ),

                Entries = vertexCount
            };
        }

        private void CollectVertexInformation()
        {
            ClearScenePreview();
            SampleEnvironment(new SampleLogic(VertexSampleLogic));
        }

        #endregion

        #region General

        private void CollectGeneralSceneInfo()
        {
            InformationEntries.Clear();
            GameObject[] allObjects = CollectSceneObjects().ToArray();

            List<ILevelProfilerLogic> profilerLogics = new List<ILevelProfilerLogic>();

            // Only this assembly is searched. Each type that lists ILevelProfilerLogic among its
            // interfaces is created with its parameterless constructor, so every implementer needs
            // one.
            Type[] types = Assembly.GetExecutingAssembly().GetTypes();
            foreach (Type type in types.Where(mytype => mytype.GetInterfaces().Contains(typeof(ILevelProfilerLogic))))
            {
                profilerLogics.Add((ILevelProfilerLogic) Activator.CreateInstance(type));
            }

            foreach (ILevelProfilerLogic profilerLogic in profilerLogics)
            {
                InformationEntries.Add(profilerLogic.Process(allObjects));
            }
        }

        #endregion

        #endregion

        #endregion

        #region Helper Classes

        /// <summary>
        /// A mutable key–value pair. Because it is a class, a failed FirstOrDefault search over a
        /// list of them yields null, which the material logic relies on.
        /// </summary>
        private class NullableValuePair<K, V>
        {
            public K Key;
            public V Value;

            public NullableValuePair(K key, V value)
            {
                Key = key;
                Value = value;
            }
        }

        #endregion
    }
}
