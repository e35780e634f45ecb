/*
 * Abstract base for breakable scene objects, which subclasses implement through Init, ApplyDamage
 * and the damage-receiver queries. Toughness and flammability are looked up in three places in
 * turn: the per-object override def, then the TacObjectDef, then the class defaults. A static
 * GibsCache, built once per level by InitCache, pools inactive gib, effect and decoration
 * instances under a shared "/Debris" root. It drops itself when the level leaves Playing. Static
 * helpers find the component from a collider, restore it during deserialization by scene id, and
 * smash window panes.
 */
using System;
using System.Collections.Generic;
using Base;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Levels.SceneObjectIds;
using Base.Serialization.General;
using Base.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Levels.Design;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.Levels.Destruction
{
    [SerializeType(InheritCustomSerialization = false)]
    public abstract class DestructableBase : MonoBehaviour, IDamagableObject, ISceneObjectIdTarget
    {
        public const float DefaultToughness = 3f;
        public const float DefaultFlammability = 1f;

        /// <summary>
        /// Unset defers to TacObjectDef.Structural, as IsStructural shows.
        /// </summary>
        public NullableBoolStates OverrideStructural = NullableBoolStates.Unset;
        public List<StructuralBond>[] Bonds;
        public List<NonStructuralBond>[] NonStructuralBonds;

        [NonSerialized]
        public bool IgnoreSerialization;
        public TacObjectDef TacObjectDef;
        // Can not use new ResourcePath because it does not work on mono objects on Awake
        [FormerlySerializedAs("OverrideGameplayDef")]
        public DamagableGameplayDef OverrideDamagableGameplayDef;
        public FlammableGameplayDef OverrideFlammableGameplayDef;
        [NonSerialized]
        public Bounds InitialBounds;
        [NonSerialized] 
        public Type TypeState;
        /// <summary>
        /// Reads TacObjectDef.Structural directly, so TacObjectDef must be assigned whenever the
        /// override is Unset.
        /// </summary>
        public bool IsStructural { get { return OverrideStructural.ToBoolWithDefault(TacObjectDef.Structural); } }

        /// <summary>
        /// Shared by every destructable. It is null until InitCache runs and is set back to null by
        /// CleanupCache.
        /// </summary>
        public static GibsCache Cache { get; protected set; }

        /// <summary>
        /// Pools keyed by source prefab, so prefabs shared between materials are instantiated only
        /// once.
        /// </summary>
        public class GibsCache : ILevelStateListener
        {
            private Transform _gibsRoot;
            /// <summary>
            /// Resolved lazily on first use and reused after that.
            /// </summary>
            public Transform GibRoot => _gibsRoot ?? (_gibsRoot = UnityUtil.FindOrCreate("/Debris").transform);

            /// <summary>
            /// Maps a gib prefab to its pool of inactive instances.
            /// </summary>
            public readonly Dictionary<GameObject, List<GameObject>> GlobalGibs = new Dictionary<GameObject, List<GameObject>>();

            public readonly Dictionary<GameObject, List<GameObject>> GlobalBreakableEffects =
                new Dictionary<GameObject, List<GameObject>>();


            /// <summary>
            /// Each gib prefab gets 30 instances and each breakable effect prefab gets 20.
            /// </summary>
            public readonly int GibsPoolSize = 30;
            public readonly int EffectsPoolSize = 20;

            /// <summary>
            /// Counter and limit of five for audio sources playing at once.
            /// </summary>
            public int CurrentPlayingAudioCount = 0;
            public readonly int MaxAudioSourcesPlaying = 5;

            /// <summary>
            /// Decoration and effect maps hold a single inactive instance per prefab, not a pool.
            /// </summary>
            public readonly Dictionary<GameObject, GameObject> GlobalHDecorations = new Dictionary<GameObject, GameObject>();
            public readonly Dictionary<GameObject, GameObject> GlobalVDecorations = new Dictionary<GameObject, GameObject>();
            public readonly Dictionary<GameObject, GameObject> GlobalFloorDecorations = new Dictionary<GameObject, GameObject>();
            public readonly Dictionary<GameObject, GameObject> GlobalDestructableEffects = new Dictionary<GameObject, GameObject>();
            public Level Level;

            /// <summary>
            /// Registers as a level listener so the cache can drop itself when play ends.
            /// </summary>
            public GibsCache(Level level)
            {
                Level = level;
                Level.AddLevelStateListener(this);
            }

            public int LevelListenerPriority => 0;
            /// <summary>
            /// Only leaving Playing triggers cleanup. Other transitions leave the cache in place.
            /// </summary>
            public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
            {
                if (prevState == Level.State.Playing)
                {
                    CleanupCache();
                }
            }

            void CleanupCache()
            {
                // Only clears the static reference, so the next InitCache builds a fresh cache.
                // The pooled GameObjects themselves are not touched here.
                DestructableBase.Cache = null;
            }

            /// <summary>
            /// For each gib prefab not yet pooled, it makes 30 inactive copies under GibRoot.
            /// Example: a material with two new gib prefabs causes 60 instantiations, and calling
            /// it again with the same material adds none. It then pools both the spawn-gibs and
            /// no-spawn-gibs effect sets.
            /// </summary>
            public void GenerateGibs(BreakableMaterialDef materialDef)
            {
                foreach (GameObject spawnObject in materialDef.GibSettings.SpawnObjects)
                {
                    if (!GlobalGibs.ContainsKey(spawnObject))
                    {
                        List<GameObject> list = new List<GameObject>();
                        for (int i = 0; i < GibsPoolSize; i++)
                        {
                            GameObject gameObject = UnityEngine.Object.Instantiate(spawnObject);
                            gameObject.transform.SetParent(GibRoot);
                            gameObject.SetActive(false);
                            // Only gibs are moved to the "Beauty" layer. Effect instances keep
                            // their prefab's layer.
                            gameObject.layer = new UnityLayer("Beauty").Index;
                            list.Add(gameObject);
                        }
                        GlobalGibs[spawnObject] = list;
                    }
                }
                GenerateBreakableFx(materialDef.SpawnGibsFx);
                GenerateBreakableFx(materialDef.NoSpawnGibsFx);
            }

            /// <summary>
            /// Same pooling as gibs, with 20 copies per prefab and no layer change.
            /// </summary>
            private void GenerateBreakableFx(BreakableFxSettings fxSettings)
            {
                foreach (GameObject go in fxSettings.SpawnObjects)
                {
                    if (!GlobalBreakableEffects.ContainsKey(go))
                    {
                        GlobalBreakableEffects[go] = new List<GameObject>();
                        for (int i = 0; i < EffectsPoolSize; i++)
                        {
                            GameObject gameObject = Instantiate(go);
                            gameObject.transform.SetParent(GibRoot);
                            gameObject.SetActive(false);
                            GlobalBreakableEffects[go].Add(gameObject);
                        }
                    }
                }
            }

            /// <summary>
            /// Creates one inactive instance under GibRoot for each decoration and effect prefab
            /// that has not been seen before. Repeat prefabs are skipped.
            /// </summary>
            public void LoadCacheAndDecorations(DestructableMaterialDef materialDef)
            {
                foreach (GameObject hDecor in materialDef.HorizontalWallEdgeDecorations)
                {
                    if (!GlobalHDecorations.ContainsKey(hDecor))
                    {
                        GlobalHDecorations[hDecor] = Instantiate(hDecor);
                        GlobalHDecorations[hDecor].transform.SetParent(GibRoot);
                        GlobalHDecorations[hDecor].SetActive(false);
                    }
                }

                foreach (GameObject vDecor in materialDef.VerticalWallEdgeDecorations)
                {
                    if (!GlobalVDecorations.ContainsKey(vDecor))
                    {
                        GlobalVDecorations[vDecor] = Instantiate(vDecor);
                        GlobalVDecorations[vDecor].transform.SetParent(GibRoot);
                        GlobalVDecorations[vDecor].SetActive(false);
                    }
                }

                foreach (GameObject fDecor in materialDef.FloorEdgeDecorations)
                {
                    if (!GlobalFloorDecorations.ContainsKey(fDecor))
                    {
                        GlobalFloorDecorations[fDecor] = Instantiate(fDecor);
                        GlobalFloorDecorations[fDecor].transform.SetParent(GibRoot);
                        GlobalFloorDecorations[fDecor].SetActive(false);
                    }
                }

                foreach (GameObject destructableEffect in materialDef.Effects)
                {
                    if (!GlobalDestructableEffects.ContainsKey(destructableEffect))
                    {
                        GlobalDestructableEffects[destructableEffect] = Instantiate(destructableEffect);
                        GlobalDestructableEffects[destructableEffect].transform.SetParent(GibRoot);
                        GlobalDestructableEffects[destructableEffect].SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// The first call wins. Later calls, even for another level, are ignored until CleanupCache
        /// clears Cache.
        /// </summary>
        public static void InitCache(Level level)
        {
            if(Cache != null)
            {
                return;
            }
            Cache = new GibsCache(level);
        }

        public DamagableGameplayDef GetDamagableGameplayDef()
        {
            // The override wins. With no override and no TacObjectDef the result is null.
            return OverrideDamagableGameplayDef ?? TacObjectDef?.DamageableGameplayDef;
        }

        public FlammableGameplayDef GetFlammableGameplayDef()
        {
            return OverrideFlammableGameplayDef ?? TacObjectDef?.FlammableGameplayDef;
        }

        public float GetToughness()
        {
             // Falls back to 3 when no damagable def can be found.
             return GetDamagableGameplayDef()?.Toughness ?? DefaultToughness;
        }

        public float GetFlammability()
        {
            return GetFlammableGameplayDef()?.Flammability ?? DefaultFlammability;
        }

        public abstract void Init();
        public abstract void ApplyDamage(Vector3 origin, Vector3 direction, float force);
        public abstract void ApplyDamage(Vector3 origin, float radius, float force);

        public DamagebleType GetDamageableType()
        {
            return DamagebleType.Object;
        }

        /// <summary>
        /// Looked up from the scene id component on every access.
        /// </summary>
        public SceneObjectId GuidInScene => SceneObjectIdsComponent.GetIdInScene(gameObject, gameObject.scene);

        /// <summary>
        /// Restore path for serialized references. It searches the active scene, not the object's
        /// own scene, and logs an error and returns null when the id or the component is not found.
        /// </summary>
        [SerializeCustomCreate(CanFail = true)]
        public static DestructableBase FindDestructableObject(SerializedObjectData serObj, SceneObjectId GuidInScene)
        {
            GameObject objectById = SceneObjectIdsComponent.GetObjectById(GuidInScene, UnityEngine.SceneManagement.SceneManager.GetActiveScene());
            DestructableBase comp = objectById?.GetComponent<DestructableBase>();
            if (comp == null)
            {
                Debug.LogError($"Could not find destructible with guid {GuidInScene} of object {objectById?.name}", objectById);
            }

            return comp;
        }

        public abstract IDamageReceiver GetDamageReceiverForHit(Vector3 origin, Vector3 direction);
        public abstract IEnumerable<IDamageReceiver> GetDamageReceiversInSphere(Vector3 origin, float radius);
        public abstract IEnumerable<IDamageReceiver> GetDamageReceiversInBounds(Bounds bounds);

        public abstract void InitializeToSerializedState();

        protected bool GetCollidersBounds(out Bounds bounds)
        {
            return Boxify.GetBoundsOfColliders(GetComponentsInChildren<Collider>(), out bounds);
        }
        protected bool GetRendersBounds(out Bounds bounds)
        {
            return Boxify.GetBoundsOfRenderers(GetComponentsInChildren<Renderer>(), out bounds);
        }

        /// <summary>
        /// Collider bounds are preferred. Renderer bounds are used only when the collider query
        /// reports failure, and a warning is logged in that case.
        /// </summary>
        public virtual Bounds GetBounds()
        {
            Bounds bounds;
            if (!GetCollidersBounds(out bounds))
            {
                Debug.LogWarning($"DestructableBase: have no collider: {this}", this);
                GetRendersBounds(out bounds);
            }
            return bounds;
        }

        public virtual bool CanSupportNeighbours()
        {
            return true;
        }

        /// <summary>
        /// Compares the bottom of the bounds against world height 0.15. Example: min.y 0.1 is
        /// grounded, 0.2 is not.
        /// </summary>
        public bool IsGrounded()
        {
            return GetBounds().min.y < HeightThreshold;
        }
        public abstract void RegisterNearbyDecor(Renderer r, Bounds testBounds);

        const float HeightThreshold = 0.15f;

        /// <summary>
        /// Window panes never register structural damage with SupportStruct.
        /// </summary>
        protected void OnStructureChange(Bounds bounds)
        {
            if (gameObject.CompareTag("WindowPane"))
            {
                return;
            }
            SupportStruct.RegisterDamaged(bounds);
        }

        /// <summary>
        /// Checks the collider's own object, then its direct parent only. When the result is false,
        /// db may be null.
        /// </summary>
        public static bool GetFromCollider(Collider c, out DestructableBase db)
        {
            db = c.GetComponent<DestructableBase>();
            if (db)
            {
                return true;
            }

            Transform parent = c.transform.parent;
            if (parent)
            {
                db = parent.GetComponent<DestructableBase>();
            }

            // Unity's bool conversion treats a missing or destroyed component as false.
            return db;
        }

        /// <summary>
        /// Returns true for any WindowPane-tagged collider, even if no destructable is found. It
        /// applies damage with radius 1 and force 100 at the collider's centre.
        /// </summary>
        public static bool TryDestroyWindow(Collider c)
        {
            if (!c.CompareTag("WindowPane"))
            {
                return false;
            }

            if (GetFromCollider(c, out DestructableBase db))
            {
                db.ApplyDamage(c.bounds.center, 1.0f, 100.0f);
            }

            return true;
        }

    }
}
