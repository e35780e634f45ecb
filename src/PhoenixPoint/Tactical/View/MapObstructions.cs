using System;
using System.Collections.Generic;
using System.Linq;
using Base.Cameras;
using Base.Core;
using Base.Levels;
using Base.Levels.Nav;
using Base.UI;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Cameras;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Levels.Destruction;
using PhoenixPoint.Tactical.Levels.Mist;
using PhoenixPoint.Tactical.Levels.Objectives;
using PhoenixPoint.Tactical.View.ViewStates;
using UnityEngine;
using UnityEngine.Rendering;
using UnityStandardAssets.ImageEffects;

namespace PhoenixPoint.Tactical.View
{
    /// <summary>
    /// Unity component that reads TacticalMap and TacticalLevelController from its own GameObject,
    /// so it must sit on the same object as those. It mixes static state shared by all instances
    /// (fader cache, console variables, decoration quality) with per-instance state for the
    /// currently loaded map.
    /// </summary>
    public class MapObstructions : MonoBehaviour
    {
        public MapObstructions()
        {
        }

        /// <summary>
        /// Console-exposed switch for faction-coloured materials. Setting it stores the static flag
        /// and then, for every ObstructFader under every actor of the current level, re-applies the
        /// replacement materials with whether that actor is an enemy of the viewer faction.
        /// </summary>
        [ConsoleVariable(Alias = "map_obstructions_use_factions", Description = "Use different materials for faction relations")]
        public static bool UseFactions
        {
            get
            {
                return MapObstructions._useFactions;
            }
            set
            {
                MapObstructions._useFactions = value;
                // The property is static and has no instance, so it reaches the level controller
                // through GameUtl.CurrentLevel() rather than through GetComponent on this object.
                TacticalLevelController levelController = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>();
                foreach (TacticalActorBase tacticalActorBase in levelController.Map.GetActors<TacticalActorBase>(null))
                {
                    foreach (ObstructFader obstructFader in tacticalActorBase.GetComponentsInChildren<ObstructFader>())
                    {
                        FactionRelation relation = tacticalActorBase.RelationTo(levelController.View.ViewerFaction);
                        obstructFader.UpdateReplacementMaterials(relation == FactionRelation.Enemy, MapObstructions._useFactions);
                    }
                }
            }
        }

        /// <summary>
        /// Ray origin for GetAllToward and the value TriggerUpdate compares with _prevCamEye; it
        /// reads the CameraManager's camera transform, so _camera must have been set by Awake.
        /// </summary>
        private Vector3 _eye
        {
            get
            {
                return this._camera.Camera.transform.position;
            }
        }

        /// <summary>
        /// Every blocking layer with the floor layers masked out. IsWall uses it, so anything on a
        /// blocking layer that is not a floor layer counts as a wall, and a single layer can never
        /// be both a wall layer and a floor layer.
        /// </summary>
        private static LayerMask ObstructWallsMask
        {
            get
            {
                return (LayerMask)((int)UnityLayers.BlockingAll & ~(int)UnityLayers.FloorAllMask);
            }
        }

        /// <summary>
        /// Axis-aligned box overlap (identity rotation) that fills the caller's buffer and returns
        /// how many colliders were written; OverlapBoxNonAlloc stops at the buffer length, so
        /// callers with 512-entry buffers see at most 512 hits. Triggers are ignored unless the
        /// caller passes Collide, as the VIZ-volume queries do.
        /// </summary>
        public static int GetVolumeContentsNonAlloc(Vector3 center, Vector3 extents, LayerMask mask, Collider[] result, QueryTriggerInteraction useTriggers = QueryTriggerInteraction.Ignore)
        {
            return Physics.OverlapBoxNonAlloc(center, extents, result, Quaternion.identity, mask, useTriggers);
        }

        /// <summary>
        /// Uses the collider's world-space bounds, so a rotated BoxCollider is queried as its
        /// enclosing axis-aligned box, which can be larger than the box itself.
        /// </summary>
        public static int GetVolumeContentsNonAlloc(BoxCollider volume, LayerMask mask, Collider[] result, QueryTriggerInteraction useTriggers = QueryTriggerInteraction.Ignore)
        {
            return MapObstructions.GetVolumeContentsNonAlloc(volume.bounds.center, volume.bounds.extents, mask, result, useTriggers);
        }

        /// <summary>
        /// Allocating form: returns a new array on each call and always ignores trigger colliders.
        /// </summary>
        public static Collider[] GetVolumeContents(Vector3 center, Vector3 extents, LayerMask mask)
        {
            return Physics.OverlapBox(center, extents, Quaternion.identity, mask, QueryTriggerInteraction.Ignore);
        }

        /// <summary>
        /// Same world-bounds conversion as the non-allocating BoxCollider overload.
        /// </summary>
        public static Collider[] GetVolumeContents(BoxCollider volume, LayerMask mask)
        {
            return MapObstructions.GetVolumeContents(volume.bounds.center, volume.bounds.extents, mask);
        }

        /// <summary>
        /// Bit test on the element type cached in the fader; IsGameplayZone below works the same
        /// way with another flag.
        /// </summary>
        private static bool IsInteractive(ObstructFader of)
        {
            return (of.Privates.ElementType & StructureElementType.Interactive) > StructureElementType.None;
        }

        private static bool IsGameplayZone(ObstructFader of)
        {
            return (of.Privates.ElementType & StructureElementType.GameplayZone) > StructureElementType.None;
        }

        /// <summary>
        /// Looks for the zone objective on the fader's own object and then only on its direct
        /// parent, not further up; the out value is null when neither has one.
        /// </summary>
        private bool IsZoneObjective(ObstructFader obstruct, out TacticalZoneObjective zone)
        {
            zone = obstruct.GetComponent<TacticalZoneObjective>();
            if (!zone && obstruct.transform.parent)
            {
                zone = obstruct.transform.parent.GetComponent<TacticalZoneObjective>();
            }
            return zone != null;
        }

        /// <summary>
        /// Decides whether ShowObstruct may restore a fader. Non-interactive faders are always
        /// restorable. Interactive ones are left as they are when they belong to a gameplay zone
        /// whose objective is completed, or when a SlidingDoor on the fader, a child or the parent
        /// is open; the callers still drop their _hiddenObstructs entries, so they are not retried
        /// later.
        /// </summary>
        private bool CanManipulateRenderer(ObstructFader obstruct)
        {
            if (MapObstructions.IsInteractive(obstruct))
            {
                TacticalZoneObjective tacticalZoneObjective;
                if (MapObstructions.IsGameplayZone(obstruct) && this.IsZoneObjective(obstruct, out tacticalZoneObjective) && tacticalZoneObjective.IsCompleted)
                {
                    return false;
                }
                // GetComponentInChildren checks the fader's own object before its children.
                SlidingDoor slidingDoor = obstruct.GetComponentInChildren<SlidingDoor>();
                if (!slidingDoor)
                {
                    // When no door is found in the children, the parent, if any, is checked
                    // instead.
                    slidingDoor = obstruct.transform.parent?.GetComponent<SlidingDoor>();
                }
                if (slidingDoor && slidingDoor.IsOpen)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unity's bool conversion rejects both null and destroyed faders. Voxel renderers are
        /// re-enabled before Show because CheckVoxels decides from IsHidden, which at that point
        /// still reports the old hidden state.
        /// </summary>
        private void ShowObstruct(ObstructFader of)
        {
            if (of && this.CanManipulateRenderer(of))
            {
                MapObstructions.CheckVoxels(of, true);
                of.Show(false);
            }
        }

        /// <summary>
        /// Filter for decorations that HideObstruct may hide along with a wall when checkFloorFlag
        /// is set: not vegetation, not flat (height at least 0.001), and either at least 0.2 tall
        /// or with its bottom at least 0.05 above a multiple of TacticalView.FloorHeight. A
        /// 0.1-high item whose bottom lies exactly on a floor multiple gives Repeat 0 and stays
        /// visible; the same item resting more than 0.05 above that floor line is hidden with the
        /// wall.
        /// </summary>
        private static bool CanHideDecorWithNearbyWall(Renderer r, ObstructFader fader)
        {
            return (fader.Privates.ElementType & StructureElementType.Vegetation) <= StructureElementType.None && r.bounds.size.y >= 0.001f && (r.bounds.size.y >= 0.2f || Mathf.Repeat(r.bounds.min.y, TacticalView.FloorHeight) >= 0.05f);
        }

        /// <summary>
        /// Acts on floor-layer faders only, toggling renderers of voxel objects standing on the
        /// floor piece. Both early exits make it act only on a real state change, so it must run
        /// before Hide or Show changes IsHidden. The box spans from the renderer's vertical centre
        /// to one FloorHeight above its top plus half its height: a slab from y 0 to 0.2 has centre
        /// 0.1, is shifted to centre 0.2 (min 0.1, max 0.3), and then its max is raised to 0.3 plus
        /// FloorHeight.
        /// </summary>
        private static void CheckVoxels(ObstructFader fader, bool show)
        {
            bool isFloor = MapObstructions.IsFloor(fader.gameObject);
            if (isFloor)
            {
                if (!show && fader.IsHidden())
                {
                    return;
                }
                if (show && !fader.IsHidden())
                {
                    return;
                }
                Bounds bounds = fader.MyRenderer.bounds;
                bounds.center += new Vector3(0f, bounds.extents.y, 0f);
                bounds.max += new Vector3(0f, TacticalView.FloorHeight, 0f);
                // Only non-empty voxels have their GameObject touched; every renderer beneath it
                // follows the same show flag.
                foreach (TacticalVoxel voxel in GameUtl.CurrentLevel().GetComponent<TacticalVoxelMatrix>().GetVoxels(bounds))
                {
                    if (!voxel.IsEmpty())
                    {
                        foreach (Renderer renderer in voxel.GameObject.GetComponentsInChildren<Renderer>())
                        {
                            renderer.enabled = show;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides one fader and its registered nearby decorations and stamps them with Time.time so
        /// ShowAllNotHiddenThisFrame keeps them this frame. checkFloorFlag exempts faders marked
        /// IgnoreOnActiveFloor and limits decor hiding to those passing the same flag and
        /// CanHideDecorWithNearbyWall; skipFadedShader selects Hide's mode and is forced on for
        /// gameplay zones. Returns true only when the fader itself was hidden or switched mode in
        /// this call, which is how callers learn that something was newly hidden.
        /// </summary>
        private bool HideObstruct(ObstructFader fader, bool checkFloorFlag = false, bool skipFadedShader = false)
        {
            if (checkFloorFlag && fader.IgnoreOnActiveFloor)
            {
                return false;
            }
            if (!skipFadedShader)
            {
                skipFadedShader = MapObstructions.IsGameplayZone(fader);
            }
            int hashCode = fader.GetHashCode();
            // A fader already hidden this frame is hidden again only when the requested shader
            // mode differs, so a later call in the same frame can switch it between faded and
            // skipped-faded.
            if (!this.IsHiddenThisFrame(hashCode) || fader.IsSkipFaded() != skipFadedShader)
            {
                MapObstructions.CheckVoxels(fader, false);
                fader.Hide(skipFadedShader);
                this._hiddenObstructs[hashCode] = new MapObstructions.TimeFaderPair(Time.time, fader);
                // Walks NearbyDecors backwards so that removing destroyed renderers with RemoveAt
                // does not skip the following entry.
                for (int i = fader.Privates.NearbyDecors.Count - 1; i >= 0; i--)
                {
                    Renderer renderer = fader.Privates.NearbyDecors[i];
                    if (renderer)
                    {
                        ObstructFader decorFader;
                        if (MapObstructions.GetFader(renderer, out decorFader))
                        {
                            int decorHash = decorFader.GetHashCode();
                            // Decorations are always hidden with the faded shader skipped,
                            // whatever mode the wall itself uses.
                            if (!this.IsHiddenThisFrame(decorHash) && (!checkFloorFlag || (!decorFader.IgnoreOnActiveFloor && MapObstructions.CanHideDecorWithNearbyWall(renderer, decorFader))))
                            {
                                decorFader.Hide(true);
                                this._hiddenObstructs[decorHash] = new MapObstructions.TimeFaderPair(Time.time, decorFader);
                            }
                        }
                    }
                    else
                    {
                        fader.Privates.NearbyDecors.RemoveAt(i);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Time.time does not change within a frame, so the exact float comparison matches only
        /// entries stamped during the current frame.
        /// </summary>
        private bool IsHiddenThisFrame(int hash)
        {
            MapObstructions.TimeFaderPair timeFaderPair;
            return this._hiddenObstructs.TryGetValue(hash, out timeFaderPair) && timeFaderPair.Time == Time.time;
        }

        /// <summary>
        /// Restores every fader whose stamp is older than the current Time.time and drops its
        /// entry. Keys are collected first and removed afterwards because removing from a
        /// Dictionary while enumerating it throws.
        /// </summary>
        private void ShowAllNotHiddenThisFrame()
        {
            List<int> shownKeys = new List<int>();
            foreach (KeyValuePair<int, MapObstructions.TimeFaderPair> hiddenEntry in this._hiddenObstructs)
            {
                if (Time.time > hiddenEntry.Value.Time)
                {
                    this.ShowObstruct(hiddenEntry.Value.Fader);
                    shownKeys.Add(hiddenEntry.Key);
                }
            }
            foreach (int key in shownKeys)
            {
                this._hiddenObstructs.Remove(key);
            }
        }

        /// <summary>
        /// Every renderer under every direct child of the root is mapped to its nearest building
        /// ancestor through GetBuildingFromChildSlow; the HashSet keeps one entry per building
        /// however many renderers it has. It walks the whole hierarchy and is called from Init.
        /// </summary>
        private static Transform[] GetAllBuildingsSlow(Transform anyParent)
        {
            HashSet<Transform> buildings = new HashSet<Transform>();
            foreach (Transform child in anyParent.transform)
            {
                foreach (Renderer renderer in child.GetComponentsInChildren<Renderer>())
                {
                    Transform building;
                    if (renderer && MapObstructions.GetBuildingFromChildSlow(renderer.transform, out building))
                    {
                        buildings.Add(building);
                    }
                }
            }
            return buildings.ToArray<Transform>();
        }

        /// <summary>
        /// Climbs to the hierarchy root and tests that root's name case-insensitively, so any
        /// object inside a root named with the prefix counts.
        /// </summary>
        public static bool IsScavenge(Transform t)
        {
            while (t.parent)
            {
                t = t.parent;
            }
            return t.name.ToUpperInvariant().StartsWith("SCV_");
        }

        /// <summary>
        /// The name predicates compare an upper-cased copy of the name with an upper-case prefix,
        /// so casing in the scene does not matter.
        /// </summary>
        public static bool IsPhoenixPCP(Transform t)
        {
            return t.name.ToUpperInvariant().StartsWith("PP_PCP_");
        }

        /// <summary>
        /// Besides the name prefix, the transform must carry no Renderer, Collider or
        /// DestructableBase, so a mesh object with such a name is never taken as a building root.
        /// </summary>
        public static bool IsPhoenixTunnel(Transform t)
        {
            return t.name.ToUpperInvariant().StartsWith("PP_TUNNEL") && !t.GetComponent<Renderer>() && !t.GetComponent<Collider>() && !t.GetComponent<DestructableBase>();
        }

        public static bool IsPhoenixFacility(Transform t)
        {
            return t.name.ToUpperInvariant().StartsWith("PP_FACILITY");
        }

        public static bool IsCave(Transform t)
        {
            return t.name.ToUpperInvariant().StartsWith("CAVE");
        }

        public static bool IsBuilding(Transform t)
        {
            return t.name.ToUpperInvariant().StartsWith("BUILDING");
        }

        /// <summary>
        /// Walks up from the child's parent (the child itself is not tested) and returns the first
        /// ancestor whose name matches one of the building prefixes and that has no
        /// DestructableBase. A matching ancestor with a DestructableBase is logged and passed over,
        /// and the search continues above it. With no match it returns false and a null building.
        /// </summary>
        public static bool GetBuildingFromChildSlow(Transform child, out Transform wallsBuilding)
        {
            Transform ancestor = child.parent;
            wallsBuilding = null;
            while (ancestor != null)
            {
                if (MapObstructions.IsBuilding(ancestor) || MapObstructions.IsCave(ancestor) || MapObstructions.IsPhoenixPCP(ancestor) || MapObstructions.IsPhoenixTunnel(ancestor) || MapObstructions.IsPhoenixFacility(ancestor))
                {
                    if (!ancestor.GetComponent<DestructableBase>())
                    {
                        wallsBuilding = ancestor;
                        return true;
                    }
                    Debug.LogWarning("MapObstructions: There is a building with destructable component: " + ancestor.ToString(), ancestor);
                }
                ancestor = ancestor.parent;
            }
            return false;
        }

        /// <summary>
        /// Collects the boxes of every VIZ group the fader is registered in. Fake faders and faders
        /// outside any group give false. With considerNormals, a group with a non-zero Normal
        /// counts only when the camera forward, turned into that group's local space, has a
        /// positive dot product with it: Normal (0,0,1) with local forward (0,-0.7,0.7) gives 0.7
        /// and is taken, while (0,-0.7,-0.7) gives -0.7 and is not. Also false when no box was
        /// collected.
        /// </summary>
        private bool GetVIZBoxesFromFader(Renderer element, ObstructFader fader, out BoxCollider[] volumes, bool considerNormals = false)
        {
            volumes = null;
            if (fader.Fake)
            {
                return false;
            }
            if (!fader.IsInAVizGroup())
            {
                return false;
            }
            List<BoxCollider> boxes = new List<BoxCollider>();
            foreach (VizGroup vizGroup in fader.Privates.VizGroups)
            {
                if (considerNormals && vizGroup.Normal.sqrMagnitude > 0.1f)
                {
                    Vector3 cameraForward = this._camera.Camera.transform.forward;
                    Vector3 localForward = vizGroup.Transform.InverseTransformVector(cameraForward);
                    if (Vector3.Dot(vizGroup.Normal, localForward) > 0f)
                    {
                        boxes.AddRange(vizGroup.Transform.GetComponentsInChildren<BoxCollider>());
                    }
                }
                else
                {
                    boxes.AddRange(vizGroup.Transform.GetComponentsInChildren<BoxCollider>());
                }
            }
            volumes = boxes.ToArray();
            return volumes.Length != 0;
        }

        /// <summary>
        /// Building lookup cached in the fader. _navigable serves as the cached "no building"
        /// marker, so a cached miss returns false with building set to _navigable, not null; fake
        /// faders return false without caching. On a first lookup the fader is initialised if
        /// needed before the result is stored, and a building found for a fader not yet in a VIZ
        /// group is queued in _dirtyBuildings, unless triggerVizGroupUpdate is false as in Init,
        /// which updates every building's groups right after when VIZ groups are enabled.
        /// </summary>
        private bool GetBuildingFromChildCached(ObstructFader of, out Transform building, bool triggerVizGroupUpdate = true)
        {
            building = null;
            if (of.Fake)
            {
                return false;
            }
            if (of.Privates.Building)
            {
                building = of.Privates.Building;
                return building != this._navigable;
            }
            bool found = MapObstructions.GetBuildingFromChildSlow(of.transform, out building);
            if (!of.IsInitialized())
            {
                of.Init();
            }
            of.Privates.Building = (found ? building : this._navigable);
            if (found && !of.IsInAVizGroup() && triggerVizGroupUpdate)
            {
                this._dirtyBuildings.Add(building);
            }
            return found;
        }

        /// <summary>
        /// With a known building and a named LVL group, compares the parsed level with
        /// GetVisibleLevel(floorY): level 2 against visible level 1 is on or above. Otherwise it
        /// falls back to geometry and requires the renderer's bounds centre to lie strictly above
        /// floorY. Calling it fills the fader's building cache and may queue the building for a VIZ
        /// update.
        /// </summary>
        private bool IsOnOrAboveVisibleFloor(Renderer r, ObstructFader fader, float floorY)
        {
            Transform building;
            int visibleLevel;
            Transform levelGroup;
            return (!this.GetBuildingFromChildCached(fader, out building, true) || !MapObstructions.GetNamedLevelAndLevelGroupCached(building, fader, out visibleLevel, out levelGroup)) ? (r.bounds.center.y > floorY) : (visibleLevel >= this.GetVisibleLevel(floorY));
        }

        /// <summary>
        /// The floor test runs first, so faders below the visible floor are never hidden here; the
        /// hide honours IgnoreOnActiveFloor and uses the faded shader unless the fader is a
        /// gameplay zone.
        /// </summary>
        private bool HideSingleObstructOnTargetFloor(Renderer r, ObstructFader fader, float floorY)
        {
            return this.IsOnOrAboveVisibleFloor(r, fader, floorY) && this.HideObstruct(fader, true, false);
        }

        /// <summary>
        /// Tests the object's own layer only, not the layers of its children.
        /// </summary>
        private bool IsWall(GameObject go)
        {
            return ((1 << go.layer) & (int)MapObstructions.ObstructWallsMask) != 0;
        }

        /// <summary>
        /// Unity's implicit bool turns a missing or destroyed renderer into false.
        /// </summary>
        public static bool GetValidRenderer(Collider c, out Renderer r)
        {
            r = MapObstructions.GetValidRenderer(c);
            return r;
        }

        /// <summary>
        /// Looks on the collider's object and then only on its direct parent. A parentless collider
        /// without its own renderer logs an error and yields null.
        /// </summary>
        public static Renderer GetValidRenderer(Collider c)
        {
            Renderer renderer = c.GetComponent<Renderer>();
            if (!renderer)
            {
                if (c.transform.parent)
                {
                    renderer = c.transform.parent.GetComponent<Renderer>();
                }
                else
                {
                    Debug.LogError("MapObstructions: Trying to access missing parent on collider " + c.ToString(), c.gameObject);
                }
            }
            return renderer;
        }

        /// <summary>
        /// Falls back to the parent's renderer only when the object carries a MeshCollider; any
        /// other object without its own renderer yields null.
        /// </summary>
        private static Renderer GetValidRenderer(GameObject go)
        {
            Renderer renderer = go.GetComponent<Renderer>();
            if (!renderer && go.GetComponent<MeshCollider>())
            {
                renderer = go.transform.parent.GetComponent<Renderer>();
            }
            return renderer;
        }

        /// <summary>
        /// Tests the object's own layer against every floor layer at once.
        /// </summary>
        private static bool IsFloor(GameObject go)
        {
            return ((1 << go.layer) & (int)UnityLayers.FloorAllMask) != 0;
        }

        /// <summary>
        /// Height of a renderer's lowest point above floorY, negative when it reaches below.
        /// Particle renderers are measured from the bottom of their parent's MeshRenderer, or from
        /// their own pivot when there is no parent or it has no MeshRenderer. A crate with
        /// bounds.min.y 3.5 at floorY 0 gives 3.5.
        /// </summary>
        public static float GetDistanceToFloor(Renderer r, float floorY)
        {
            float result;
            if (r is ParticleSystemRenderer)
            {
                Transform parent = r.transform.parent;
                if (parent != null)
                {
                    MeshRenderer parentRenderer = parent.GetComponent<MeshRenderer>();
                    if (parentRenderer)
                    {
                        result = parentRenderer.bounds.min.y - floorY;
                    }
                    else
                    {
                        result = r.transform.position.y - floorY;
                    }
                }
                else
                {
                    result = r.transform.position.y - floorY;
                }
            }
            else
            {
                result = r.bounds.min.y - floorY;
            }
            return result;
        }

        /// <summary>
        /// Used for building parts without a named level. A floor-layer renderer whose bottom lies
        /// at most 0.6 above floorY, or anywhere below it, is never above and reports distance 0.
        /// Otherwise the part is above when its bottom is more than 1.2 over floorY: at floorY 0 a
        /// wall starting at 3.0 is above, one starting at 1.0 is not, and a floor slab starting at
        /// 3.0 is above with distance 3.0.
        /// </summary>
        private bool IsAboveParam(Renderer r, float floorY, out float distToFloor)
        {
            if (MapObstructions.IsFloor(r.gameObject) && r.bounds.min.y <= floorY + 0.6f)
            {
                distToFloor = 0f;
                return false;
            }
            distToFloor = MapObstructions.GetDistanceToFloor(r, floorY);
            return distToFloor > 1.2f;
        }

        /// <summary>
        /// A transform is a level group exactly when ParseLevelName accepts its name.
        /// </summary>
        public static bool IsLevelGroup(Transform t)
        {
            int level;
            return MapObstructions.ParseLevelName(t, out level);
        }

        /// <summary>
        /// Accepts names starting with "LVL" in any case whose last character is a digit, and takes
        /// only that one digit as the level: "Lvl_3" gives 3 and "LVL12" gives 2. A bare "LVL" ends
        /// in a letter and fails. On failure parsedLevel is 0.
        /// </summary>
        private static bool ParseLevelName(Transform t, out int parsedLevel)
        {
            parsedLevel = 0;
            string name = t.name;
            return name.ToUpperInvariant().StartsWith("LVL") && int.TryParse(name.Substring(name.Length - 1, 1), out parsedLevel);
        }

        /// <summary>
        /// Reads the fade mode from words anywhere in the name, case-insensitively: "TRANSLUCENT"
        /// together with "UPPERFLOOR" gives OnlyWhenImmediatelyAbove, "TRANSLUCENT" alone gives
        /// Always, anything else None.
        /// </summary>
        private LevelGroupFade ParseGroupFade(Transform group)
        {
            string upperName = group.name.ToUpperInvariant();
            LevelGroupFade result = LevelGroupFade.None;
            if (upperName.Contains("TRANSLUCENT"))
            {
                if (upperName.Contains("UPPERFLOOR"))
                {
                    result = LevelGroupFade.OnlyWhenImmediatelyAbove;
                }
                else
                {
                    result = LevelGroupFade.Always;
                }
            }
            return result;
        }

        /// <summary>
        /// Walks from the element itself upwards, stopping before building, and returns the first
        /// transform with a level name. The element must lie under building, because the walk ends
        /// only on reaching it. If the element is the building, parsedLevel stays -1; after a
        /// failed search of at least one step it is 0, so callers must go by the return value, not
        /// by parsedLevel.
        /// </summary>
        public static bool GetNamedLevelAndLevelGroupSlow(Transform building, Transform buildingElement, out int parsedLevel, out Transform levelGroup)
        {
            parsedLevel = -1;
            levelGroup = buildingElement;
            while (levelGroup != building)
            {
                if (MapObstructions.ParseLevelName(levelGroup, out parsedLevel))
                {
                    return true;
                }
                levelGroup = levelGroup.parent;
            }
            return false;
        }

        /// <summary>
        /// Cache over the slow search, stored in the fader: LevelGroup equal to building records
        /// "no named level" and returns false, while Level above -1 records a hit. A first lookup
        /// runs the slow search and stores either the found group and level or the building as the
        /// miss marker. On a miss parsedLevel can be 0, so only the return value tells levels
        /// apart.
        /// </summary>
        private static bool GetNamedLevelAndLevelGroupCached(Transform building, ObstructFader elementFader, out int parsedLevel, out Transform levelGroup)
        {
            parsedLevel = -1;
            levelGroup = elementFader.transform;
            if (elementFader.Privates.LevelGroup == building)
            {
                return false;
            }
            if (elementFader.Privates.Level > -1)
            {
                levelGroup = elementFader.Privates.LevelGroup;
                parsedLevel = elementFader.Privates.Level;
                return true;
            }
            if (MapObstructions.GetNamedLevelAndLevelGroupSlow(building, elementFader.transform, out parsedLevel, out levelGroup))
            {
                if (elementFader != null)
                {
                    elementFader.Privates.LevelGroup = levelGroup;
                    elementFader.Privates.Level = parsedLevel;
                }
                return true;
            }
            if (elementFader != null)
            {
                elementFader.Privates.LevelGroup = building;
            }
            return false;
        }

        /// <summary>
        /// Per-renderer fade mode. A non-None mode cached in the fader wins; otherwise the renderer
        /// and its ancestors below building are searched with ParseGroupFade, stopping at the first
        /// non-None name, and the result is stored. None doubles as "not computed", so a renderer
        /// with no fade name is searched again on each call. GetFader here can add a fader to the
        /// renderer.
        /// </summary>
        private LevelGroupFade GetLevelFade(Transform building, Renderer buildingElement)
        {
            ObstructFader obstructFader;
            if (MapObstructions.GetFader(buildingElement, out obstructFader) && obstructFader.Privates.LevelFadeMode != LevelGroupFade.None)
            {
                return obstructFader.Privates.LevelFadeMode;
            }
            LevelGroupFade levelGroupFade = LevelGroupFade.None;
            Transform ancestor = buildingElement.transform;
            while (ancestor != building && (levelGroupFade = this.ParseGroupFade(ancestor)) == LevelGroupFade.None)
            {
                ancestor = ancestor.parent;
            }
            if (obstructFader != null)
            {
                obstructFader.Privates.LevelFadeMode = levelGroupFade;
            }
            return levelGroupFade;
        }

        /// <summary>
        /// Rounds floorY, in units of TacticalView.FloorHeight, to the nearest level: 1.6 floor
        /// heights gives (int)2.1 = 2 and 1.4 gives (int)1.9 = 1. The cast truncates toward zero,
        /// so -0.7 floor heights gives (int)-0.2 = 0.
        /// </summary>
        private int GetVisibleLevel(float floorY)
        {
            return (int)(floorY / TacticalView.FloorHeight + 0.5f);
        }

        /// <summary>
        /// Hides the parts of one building above the visible level. The building-wide fade mode
        /// comes from BuildingTranslucent: 0 reads it from the building's name, 1 forces
        /// OnlyWhenImmediatelyAbove, and any other value Always. Decoration-tagged renderers are
        /// skipped. Parts at or below the visible level are not touched here, so
        /// ShowAllNotHiddenThisFrame restores them later in the same tick.
        /// </summary>
        private void HideUpperFloors(float floorY, Transform building)
        {
            LevelGroupFade buildingFadeMode;
            if (MapObstructions.BuildingTranslucent == 0)
            {
                buildingFadeMode = this.ParseGroupFade(building);
            }
            else if (MapObstructions.BuildingTranslucent == 1)
            {
                buildingFadeMode = LevelGroupFade.OnlyWhenImmediatelyAbove;
            }
            else
            {
                buildingFadeMode = LevelGroupFade.Always;
            }
            int visibleLevel = this.GetVisibleLevel(floorY);
            foreach (Renderer renderer in building.GetComponentsInChildren<Renderer>())
            {
                ObstructFader obstructFader;
                // GetFader may add and initialise a fader on a renderer that had none, if
                // CanUseFader allows it.
                if (!renderer.gameObject.CompareTag("Decoration") && MapObstructions.GetFader(renderer, out obstructFader))
                {
                    Transform levelGroup = renderer.transform;
                    int level = -1;
                    // Parts without a named level are judged by height through IsAboveParam and,
                    // once above, are hidden in every mode; they fade only in Always mode or, in
                    // OnlyWhenImmediatelyAbove mode, when their bottom is less than 2.5 above
                    // floorY: a distance of 2.0 fades, 3.0 is hidden without the faded shader.
                    if (!MapObstructions.GetNamedLevelAndLevelGroupCached(building, obstructFader, out level, out levelGroup))
                    {
                        float distToFloor;
                        if (this.IsAboveParam(renderer, floorY, out distToFloor))
                        {
                            bool fade = false;
                            switch (buildingFadeMode)
                            {
                                case LevelGroupFade.Always:
                                case LevelGroupFade.OnlyWhenImmediatelyAbove when distToFloor < 2.5f:
                                    fade = true;
                                    break;
                            }
                            this.HideObstruct(obstructFader, false, !fade);
                        }
                    }
                    else if (level > visibleLevel)
                    {
                        // Parts on a named level above the visible one fade when the building mode
                        // is Always, or OnlyWhenImmediatelyAbove and the level is the next one up;
                        // for the next level up the group's own name can still turn fading on.
                        // With visible level 1, level 2 may fade and level 3 fades only in Always
                        // mode.
                        bool fade = false;
                        if (buildingFadeMode == LevelGroupFade.Always || (buildingFadeMode == LevelGroupFade.OnlyWhenImmediatelyAbove && level == visibleLevel + 1))
                        {
                            fade = true;
                        }
                        if (!fade && level == visibleLevel + 1)
                        {
                            LevelGroupFade levelGroupFade = this.GetLevelFade(building, renderer);
                            fade = (levelGroupFade == LevelGroupFade.Always || (levelGroupFade == LevelGroupFade.OnlyWhenImmediatelyAbove && level == visibleLevel + 1));
                        }
                        // BuildingTranslucent 3 or above overrides all of this and hides with the
                        // faded shader skipped.
                        bool skipFadedShader = MapObstructions.BuildingTranslucent >= 3 || !fade;
                        this.HideObstruct(obstructFader, false, skipFadedShader);
                    }
                }
            }
        }

        /// <summary>
        /// Null-safe through Unity's bool conversion of missing or destroyed faders.
        /// </summary>
        private static bool IsHidden(ObstructFader of)
        {
            return of && of.IsHidden();
        }

        /// <summary>
        /// Reads only an ObstructFader already present on the renderer's object and never adds one,
        /// unlike GetFader.
        /// </summary>
        public static bool IsHidden(Collider c)
        {
            Renderer renderer;
            return MapObstructions.GetValidRenderer(c, out renderer) && MapObstructions.IsHidden(renderer.gameObject);
        }

        public static bool IsHidden(GameObject go)
        {
            ObstructFader fader = go.GetComponent<ObstructFader>();
            return fader != null && fader.IsHidden();
        }

        /// <summary>
        /// Looks at the last character only and expects a non-empty string.
        /// </summary>
        private static bool HasDigitSuffix(string s)
        {
            char c = s[s.Length - 1];
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// Old-style group names: active objects whose name starts with "WALL" and ends in a digit,
        /// such as "Wall3".
        /// </summary>
        private static bool IsOldVizGroup(Transform t)
        {
            return t.gameObject.activeInHierarchy && t.name.ToUpperInvariant().StartsWith("WALL") && MapObstructions.HasDigitSuffix(t.name);
        }

        /// <summary>
        /// Decides whether a transform is a VIZ group root. Old-style names are accepted at once
        /// with a warning, even when nested. Otherwise the object must be active, no ancestor may
        /// itself be a valid group, so only the outermost group counts, and the name must be "VIZ"
        /// or start with it and end in a digit, ')', 'X' or 'Z': "Viz_02", "VIZ (1)" and "VIZ_X"
        /// pass, "VIZ_TOP" does not. The ancestor check recurses, so each call climbs toward the
        /// root.
        /// </summary>
        public static bool IsValidVizGroup(Transform t)
        {
            if (MapObstructions.IsOldVizGroup(t))
            {
                Debug.LogWarning("MapObstructions: " + t.name + " fading group name is obsolete! Rename the object or remove it.", t.gameObject);
                return true;
            }
            if (!t.gameObject.activeInHierarchy)
            {
                return false;
            }
            if (t.parent && MapObstructions.IsValidVizGroup(t.parent))
            {
                return false;
            }
            string upperName = t.name.ToUpperInvariant();
            return upperName.StartsWith("VIZ") && (upperName.Length == 3 || MapObstructions.HasDigitSuffix(upperName) || upperName[upperName.Length - 1] == ')' || upperName[upperName.Length - 1] == 'X' || upperName[upperName.Length - 1] == 'Z');
        }

        /// <summary>
        /// GetComponentsInChildren includes the building itself and skips inactive objects; a group
        /// counts only when it or a descendant has a BoxCollider.
        /// </summary>
        public static List<Transform> GetBuildingVizGroups(Transform building)
        {
            List<Transform> vizGroups = new List<Transform>();
            foreach (Transform candidate in building.GetComponentsInChildren<Transform>())
            {
                if (MapObstructions.IsValidVizGroup(candidate) && candidate.GetComponentInChildren<BoxCollider>())
                {
                    vizGroups.Add(candidate);
                }
            }
            return vizGroups;
        }

        /// <summary>
        /// Element type through the fader when one exists or can be added by GetFader, otherwise
        /// computed from the renderer directly. A fake fader still writes its type but returns
        /// false, so callers such as IsCladding treat fakes as not matching.
        /// </summary>
        private static bool GetElementType(Renderer r, out StructureElementType type)
        {
            ObstructFader obstructFader;
            if (MapObstructions.GetFader(r, out obstructFader))
            {
                type = obstructFader.Privates.ElementType;
                if (obstructFader.Fake)
                {
                    return false;
                }
            }
            else
            {
                type = ObstructFader.GetElementType(r);
            }
            return true;
        }

        /// <summary>
        /// Rule for whether a renderer may be set up to break into chunks. With inertLevel the
        /// element type must be real, not a gameplay zone, and carry at least one of Breakable,
        /// Translucent, NoSelfDestruct, Ignorable or FakeFloor. Otherwise renderers reaching below
        /// -0.5 or topping out at 0.2 or lower are rejected, e.g. one spanning y -1 to 3; the type
        /// comes from the parent LODGroup when there is one, and gameplay zones and decals are
        /// rejected.
        /// </summary>
        private static bool CanBreakIntoChunks(Renderer r, bool inertLevel = false)
        {
            if (inertLevel)
            {
                StructureElementType x;
                return MapObstructions.GetElementType(r, out x) && (x & StructureElementType.GameplayZone) == StructureElementType.None && (x & (StructureElementType.Breakable | StructureElementType.Translucent | StructureElementType.NoSelfDestruct | StructureElementType.Ignorable | StructureElementType.FakeFloor)) > StructureElementType.None;
            }
            if (r.bounds.min.y < -0.5f || r.bounds.max.y <= 0.2f)
            {
                return false;
            }
            LODGroup lodGroup = r.transform.parent?.GetComponent<LODGroup>();
            StructureElementType t;
            if (lodGroup)
            {
                t = ObstructFader.GetElementType(lodGroup);
            }
            else if (!MapObstructions.GetElementType(r, out t))
            {
                return false;
            }
            return (t & StructureElementType.GameplayZone) == StructureElementType.None && (t & StructureElementType.Decal) == StructureElementType.None;
        }

        /// <summary>
        /// IgnoreOnActiveFloor is cleared before Init runs on the new fader.
        /// </summary>
        private static ObstructFader AddAndInitFaderGO(GameObject go)
        {
            ObstructFader obstructFader = go.AddComponent<ObstructFader>();
            obstructFader.IgnoreOnActiveFloor = false;
            obstructFader.Init();
            return obstructFader;
        }

        private static ObstructFader AddAndInitFader(Component c)
        {
            return MapObstructions.AddAndInitFaderGO(c.gameObject);
        }

        /// <summary>
        /// Eligibility for an automatically added fader: the renderer must exist and top out at 0.3
        /// or higher; Decoration-tagged ones are allowed only when _quality is above 0, and
        /// everything else must be on a blocking layer. _quality is static and set by Init, so
        /// calls before Init use whatever value it last held.
        /// </summary>
        private static bool CanUseFader(Renderer r)
        {
            if (!r)
            {
                return false;
            }
            if (r.bounds.max.y < 0.3f)
            {
                return false;
            }
            if (r.gameObject.CompareTag("Decoration"))
            {
                return MapObstructions._quality > 0;
            }
            return ((1 << r.gameObject.layer) & (int)UnityLayers.BlockingAll) != 0;
        }

        /// <summary>
        /// Memoises the fader for each renderer, keyed by its hash code, in the static
        /// _renderToFader. Misses are stored too, so a renderer rejected once stays without a fader
        /// until Init or Done clears the cache. A cached fader destroyed since, as
        /// RegisterDecorsByProximity does, reads as false through Unity's bool conversion. When the
        /// renderer has no fader and CanUseFader allows it, one is added and initialised, so every
        /// lookup that ends here can change the scene.
        /// </summary>
        private static bool GetFaderComponent(Renderer r, out ObstructFader of)
        {
            int hashCode = r.GetHashCode();
            if (MapObstructions._renderToFader.TryGetValue(hashCode, out of))
            {
                return of;
            }
            of = r.GetComponent<ObstructFader>();
            if (!of && MapObstructions.CanUseFader(r))
            {
                of = MapObstructions.AddAndInitFaderGO(r.gameObject);
            }
            MapObstructions._renderToFader[hashCode] = of;
            return of;
        }

        /// <summary>
        /// Resolves the renderer on the transform itself only.
        /// </summary>
        private static bool GetFaderComponent(Transform t, out ObstructFader of)
        {
            return MapObstructions.GetFaderComponent(t.GetComponent<Renderer>(), out of);
        }

        /// <summary>
        /// Resolves the renderer on the collider's object or its parent first; validRend is set
        /// even when no fader results.
        /// </summary>
        private static bool GetFader(Collider c, out Renderer validRend, out ObstructFader of)
        {
            validRend = MapObstructions.GetValidRenderer(c);
            if (validRend)
            {
                return MapObstructions.GetFader(validRend, out of);
            }
            of = null;
            return false;
        }

        private static bool GetFader(Transform t, out ObstructFader of)
        {
            return MapObstructions.GetFaderComponent(t, out of);
        }

        private static bool GetFader(Renderer r, out ObstructFader of)
        {
            return MapObstructions.GetFaderComponent(r, out of);
        }

        /// <summary>
        /// Rebuilds the VIZ registrations of one building. Each box under each group is turned into
        /// a trigger on the Default layer, then overlapped with every blocking collider, triggers
        /// included; each fader found that is a wall, or a cladding or alien floor, and whose
        /// cached building is this building gets the group registered. Faders must already have
        /// their building cached, which Init ensures before calling this. The 512-entry buffer
        /// limits how many colliders one box can register.
        /// </summary>
        private void UpdateBuildingVizGroups(Transform building)
        {
            Debug.Log("Update VIZ groups for building '" + building.ToString() + "'...", building);
            List<Transform> buildingVizGroups = MapObstructions.GetBuildingVizGroups(building);
            Collider[] results = new Collider[512];
            foreach (Transform vizGroupTransform in buildingVizGroups)
            {
                foreach (BoxCollider boxCollider in vizGroupTransform.GetComponentsInChildren<BoxCollider>())
                {
                    // As triggers the boxes no longer block physics, which they would as plain
                    // colliders.
                    boxCollider.isTrigger = true;
                    boxCollider.gameObject.layer = UnityLayers.Default.Index;
                    int volumeContentsNonAlloc = MapObstructions.GetVolumeContentsNonAlloc(boxCollider, UnityLayers.BlockingAll, results, QueryTriggerInteraction.Collide);
                    for (int j = 0; j < Mathf.Min(512, volumeContentsNonAlloc); j++)
                    {
                        ObstructFader obstructFader;
                        Renderer renderer;
                        if (MapObstructions.GetFader(results[j], out renderer, out obstructFader) && this.CanBeIncludedInVizGroup(obstructFader.gameObject, renderer) && obstructFader.Privates.Building == building)
                        {
                            obstructFader.RegisterVizGroup(vizGroupTransform);
                        }
                    }
                }
            }
            Debug.Log("... registered " + buildingVizGroups.Count.ToString() + " groups.", building);
        }

        /// <summary>
        /// Strips the breakable setup from the object, then gives it the audio/tag of a matching
        /// template when the renderer has no GameTagComponent yet; an unmatched renderer only logs
        /// a warning.
        /// </summary>
        private static void MakeUndestructible(GameObject go, Renderer r)
        {
            Breakable.ClearComponents(go, false, true);
            if (!r.GetComponent<GameTagComponent>())
            {
                GameObject template;
                if (Breakable.MatchesTemplate(r, out template, false))
                {
                    Breakable.CopyTag(go, template);
                    return;
                }
                Debug.LogWarning("MapObstructions: " + r.ToString() + " doesn't match any template for audio/tag.", r);
            }
        }

        /// <summary>
        /// Deactivates the decoration's GameObject and turns its renderer off.
        /// </summary>
        private static void DisableDecor(Renderer decor, float size, float minSize)
        {
            decor.gameObject.SetActive(false);
            decor.enabled = false;
        }

        /// <summary>
        /// Thins decorations by quality and links the survivors to nearby walls and destructibles.
        /// _quality is clamped to 0–5 and written back, then selects a minimum size: 3, 1, 0.5, 0.2
        /// or 0 for qualities 1 to 5. At quality 0 every decoration is disabled. Otherwise a
        /// fader-less decoration smaller than the minimum is disabled, and a faded one below it has
        /// its fader shown, destroyed and then disabled. At quality 2 a 0.8-size item is removed
        /// and a 1.5-size one stays.
        /// </summary>
        private static void RegisterDecorsByProximity(List<Renderer> decors)
        {
            float[] minSizes = new float[]
            {
                999f,
                3f,
                1f,
                0.5f,
                0.2f,
                0f
            };
            MapObstructions._quality = Mathf.Clamp(MapObstructions._quality, 0, 5);
            float minSize = minSizes[MapObstructions._quality];
            foreach (Renderer renderer in decors)
            {
                if (MapObstructions._quality == 0)
                {
                    MapObstructions.DisableDecor(renderer, ObstructFader.GetRendererWorldSize(renderer), 0f);
                }
                else
                {
                    ObstructFader obstructFader;
                    // GetFader may add a fader here; a failed lookup means the renderer is not
                    // eligible for one, and only its size decides whether it stays.
                    if (!MapObstructions.GetFader(renderer, out obstructFader))
                    {
                        float rendererWorldSize = ObstructFader.GetRendererWorldSize(renderer);
                        if (rendererWorldSize < minSize)
                        {
                            MapObstructions.DisableDecor(renderer, rendererWorldSize, minSize);
                        }
                    }
                    else if (MapObstructions._quality < 5 && obstructFader.Privates.Size < minSize)
                    {
                        obstructFader.Show(false);
                        UnityEngine.Object.Destroy(obstructFader);
                        MapObstructions.DisableDecor(renderer, obstructFader.Privates.Size, minSize);
                    }
                    else if (renderer.gameObject.GetComponentInChildren<DestructableBase>())
                    {
                        // Faded decorations with a DestructableBase on themselves or below are
                        // only reported and not registered anywhere.
                        Debug.LogWarning("MapObstructions: " + renderer.ToString() + " or some of it's children has destructable.", renderer);
                    }
                    else
                    {
                        // Bounds.Expand adds the amount to the full size, so 0.55 grows the box by
                        // 0.275 on each side; every overlapping destructible except window panes
                        // records the decoration together with that box.
                        Bounds bounds = renderer.bounds;
                        bounds.Expand(0.55f);
                        int registered = 0;
                        foreach (Collider collider in MapObstructions.GetVolumeContents(bounds.center, bounds.extents, UnityLayers.BlockingAll))
                        {
                            DestructableBase destructableBase;
                            if (DestructableBase.GetFromCollider(collider, out destructableBase) && !destructableBase.CompareTag("WindowPane"))
                            {
                                destructableBase.RegisterNearbyDecor(renderer, bounds);
                                registered++;
                            }
                        }
                        // The wall box keeps 0.05 of horizontal margin per side, while vertically
                        // it grows by 0.05 for items up to 0.85 tall and shrinks for taller ones:
                        // 2.0 tall gives min(-0.05, -0.2)/2 = -0.1, so 0.1 is trimmed from top and
                        // bottom; 0.9 tall gives -0.045.
                        Bounds wallBounds = renderer.bounds;
                        float margin = 0.05f;
                        float verticalMargin;
                        if (renderer.bounds.size.y <= 0.85f)
                        {
                            verticalMargin = margin;
                        }
                        else
                        {
                            verticalMargin = Mathf.Min(-0.05f, -renderer.bounds.size.y / 10f) / 2f;
                        }
                        float y = verticalMargin;
                        Vector3 margins = new Vector3(margin, y, margin);
                        wallBounds.min -= margins;
                        wallBounds.max += margins;
                        // Only items reaching above 0.2 are linked to walls; each overlapping
                        // renderer that already has a fader, found by GetComponent rather than
                        // GetFader, registers the decoration.
                        if (renderer.bounds.max.y > 0.2f)
                        {
                            foreach (Collider wallCollider in MapObstructions.GetVolumeContents(wallBounds.center, wallBounds.extents, UnityLayers.BlockingAll))
                            {
                                Renderer wallRenderer;
                                if (MapObstructions.GetValidRenderer(wallCollider, out wallRenderer))
                                {
                                    ObstructFader wallFader = wallRenderer.GetComponent<ObstructFader>();
                                    if (wallFader)
                                    {
                                        wallFader.RegisterNearbyDecor(renderer);
                                        registered++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// GetComponentInParent starts with the renderer's own object, so a DestructableBase there
        /// counts too.
        /// </summary>
        private static bool IsAnyParentDestructible(MeshRenderer mr)
        {
            return mr.GetComponentInParent<DestructableBase>() != null;
        }

        /// <summary>
        /// True when the fader or any ancestor's fader is registered in a VIZ group; ancestors are
        /// checked with GetComponent, so no faders are added.
        /// </summary>
        private static bool IsAnyParentInVizGroup(ObstructFader fader)
        {
            if (fader.IsInAVizGroup())
            {
                return true;
            }
            for (Transform ancestor = fader.transform.parent; ancestor; ancestor = ancestor.parent)
            {
                fader = ancestor.GetComponent<ObstructFader>();
                if (fader && fader.IsInAVizGroup())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A renderer that is not a MeshRenderer arrives here as null and is rejected, as are
        /// disabled, inactive and destructible ones.
        /// </summary>
        private static bool IsFitForBatching(MeshRenderer mr)
        {
            return mr && mr.enabled && mr.gameObject.activeInHierarchy && !MapObstructions.IsAnyParentDestructible(mr);
        }

        /// <summary>
        /// Objects whose fader, or an ancestor's, belongs to a VIZ group are left out of batching
        /// unless the fader is fake; objects without a fader pass.
        /// </summary>
        private static bool IsFitForBatching(ObstructFader fader)
        {
            return !fader || fader.Fake || !MapObstructions.IsAnyParentInVizGroup(fader);
        }

        /// <summary>
        /// Combines qualifying meshes under a new "__BATCH_ROOT__" child of the given parent with
        /// StaticBatchingUtility. Besides the renderer and fader rules, a mesh must be readable and
        /// its material must have no "DisableBatching" tag at all: GetTag returns the default
        /// "Nothing" only when the tag is missing, so even a tag value of "False" excludes the
        /// object.
        /// </summary>
        private static void DoStaticBatching(Transform parentToBatchRoot, Renderer[] renderers)
        {
            GameObject batchRoot = new GameObject();
            batchRoot.name = "__BATCH_ROOT__";
            batchRoot.transform.parent = parentToBatchRoot;
            List<GameObject> batched = new List<GameObject>();
            foreach (Renderer renderer in renderers)
            {
                MeshRenderer meshRenderer = renderer as MeshRenderer;
                if (MapObstructions.IsFitForBatching(meshRenderer))
                {
                    GameObject go = meshRenderer.gameObject;
                    if (MapObstructions.IsFitForBatching(go.GetComponent<ObstructFader>()))
                    {
                        MeshFilter meshFilter = go.GetComponent<MeshFilter>();
                        if (meshFilter && meshFilter.sharedMesh && meshFilter.sharedMesh.isReadable)
                        {
                            Material sharedMaterial = meshRenderer.sharedMaterial;
                            if (sharedMaterial && sharedMaterial.GetTag("DisableBatching", true, "Nothing") == "Nothing")
                            {
                                batched.Add(go);
                            }
                        }
                    }
                }
            }
            StaticBatchingUtility.Combine(batched.ToArray(), batchRoot);
            Debug.Log(string.Concat(new object[]
            {
                "MapObstructions: Done static batching under ",
                batchRoot.name,
                ". Num objects batched: ",
                batched.Count
            }), batchRoot);
        }

        private static void WarnRend(Renderer r, string text)
        {
            MapObstructions.WarnBounds(r.bounds, text, r.name);
        }

        private static void WarnCollider(Collider c, string text)
        {
            MapObstructions.WarnBounds(c.bounds, text, c.name);
        }

        private static void WarnColliderYellow(Collider c, string text)
        {
            MapObstructions.WarnBoundsColor(c.bounds, Color.yellow, text, c.name);
        }

        /// <summary>
        /// Red is the default colour for warnings; WarnColliderYellow passes yellow instead, and
        /// each helper passes the object's name as the second line.
        /// </summary>
        private static void WarnBounds(Bounds b, string line1, string line2 = null)
        {
            MapObstructions.WarnBoundsColor(b, Color.red, line1, line2);
        }

        private static void WarnBoundsColor(Bounds b, Color color, string line1, string line2 = null)
        {
        }

        /// <summary>
        /// Collects the colliders of every structural target in the scene, from the deployment's
        /// own hierarchy when UseSelfAsRootObject is set and otherwise from each of its root
        /// objects; Init excludes them from the collider fixes and breakable detection.
        /// GetComponentsInChildren leaves out inactive children.
        /// </summary>
        private static HashSet<Collider> GetStructuralTargetColliders()
        {
            HashSet<Collider> colliders = new HashSet<Collider>();
            foreach (StructuralTargetDeployment structuralTargetDeployment in UnityEngine.Object.FindObjectsOfType<StructuralTargetDeployment>())
            {
                if (structuralTargetDeployment.UseSelfAsRootObject)
                {
                    colliders.UnionWith(structuralTargetDeployment.gameObject.GetComponentsInChildren<Collider>());
                }
                else
                {
                    foreach (Transform rootObject in structuralTargetDeployment.GetRootObjects())
                    {
                        colliders.UnionWith(rootObject.GetComponentsInChildren<Collider>());
                    }
                }
            }
            return colliders;
        }

        /// <summary>
        /// Pairs colliders under the navigable root with renderers: a collider is kept when it has
        /// a parent, is not ignored and resolves a renderer on itself or its parent. Several
        /// colliders can share one renderer; the collider list keeps them all while the renderer
        /// set holds each renderer once.
        /// </summary>
        private static void GetRendsWithColliders(Transform navigable, HashSet<Collider> ignoredColliders, out Collider[] colliders, out Renderer[] renderers)
        {
            HashSet<Renderer> rendererSet = new HashSet<Renderer>();
            List<Collider> colliderList = new List<Collider>();
            foreach (Collider collider in navigable.GetComponentsInChildren<Collider>())
            {
                Renderer renderer;
                if (collider.transform.parent && !ignoredColliders.Contains(collider) && MapObstructions.GetValidRenderer(collider, out renderer))
                {
                    colliderList.Add(collider);
                    rendererSet.Add(renderer);
                }
            }
            renderers = rendererSet.ToArray<Renderer>();
            colliders = colliderList.ToArray();
        }

        /// <summary>
        /// Excludes from Init's layer and physics clean-up renderers belonging to actors,
        /// objectives or exit zones, checked on the renderer and each ancestor up to but not
        /// including the building, as well as VIZ group roots and particle renderers.
        /// </summary>
        private static bool CanBeValidatedInBuildings(Transform building, Renderer r)
        {
            for (Transform ancestor = r.transform; ancestor && ancestor != building; ancestor = ancestor.parent)
            {
                if (ancestor.GetComponent<TacticalActorBase>() || ancestor.GetComponent<TacticalObjective>() || ancestor.GetComponent<TacticalExitZone>())
                {
                    return false;
                }
            }
            return !MapObstructions.IsValidVizGroup(r.transform) && !(r is ParticleSystemRenderer);
        }

        /// <summary>
        /// Reconciles breakable components with templates in three passes over the renderers. The
        /// first decides from the Breakable.CheckComponents flags whether each object becomes
        /// undestructible, receives its template's components or tag, or only gets a warning; with
        /// changeAssets false only the warnings remain. The second lifts a Breakable out of a
        /// parent that is itself a rendered Breakable, to the grandparent. The third moves
        /// Decoration-tagged renderers out of each Breakable to its parent, after the second pass
        /// has settled that parent.
        /// </summary>
        private static void DetectBreakables(Renderer[] rendsWithColliders, bool changeAssets = true)
        {
            foreach (Renderer renderer in rendsWithColliders)
            {
                bool destructibleFlag;
                bool brokenLinkFlag;
                bool breakableFlag;
                bool setupFlag;
                bool chunkFlag;
                Breakable.CheckComponents(renderer, out destructibleFlag, out brokenLinkFlag, out breakableFlag, out setupFlag, out chunkFlag);
                // Neither destructibleFlag nor setupFlag: the object is made undestructible.
                if (!destructibleFlag && !setupFlag)
                {
                    if (changeAssets)
                    {
                        MapObstructions.MakeUndestructible(renderer.gameObject, renderer);
                    }
                }
                else if (chunkFlag && !MapObstructions.CanBreakIntoChunks(renderer, false))
                {
                    // Reached only when destructibleFlag or setupFlag is set: chunk setups that
                    // CanBreakIntoChunks rejects are made undestructible too.
                    if (changeAssets)
                    {
                        MapObstructions.MakeUndestructible(renderer.gameObject, renderer);
                    }
                }
                else
                {
                    GameObject template;
                    // Only objects with none of the destructible, breakable or chunk flags get
                    // template handling; objects matching no template are left unchanged.
                    if (!destructibleFlag && !breakableFlag && !chunkFlag && Breakable.MatchesTemplate(renderer, out template, false))
                    {
                        GameObject go = renderer.gameObject;
                        if (MapObstructions.CanBreakIntoChunks(renderer, false))
                        {
                            // Only objects flagged as set up have their components replaced by the
                            // template's; the others are only reported.
                            if (setupFlag)
                            {
                                if (changeAssets)
                                {
                                    Breakable.ClearComponents(go, false, false);
                                    Breakable.CopyComponents(go, template);
                                }
                            }
                            else
                            {
                                Debug.LogWarning("MapObstructions: Potentially breakable object '" + go.ToString() + "' has no TacObjSetup nor Destructable nor Breakable components assigned.", go);
                                MapObstructions.WarnRend(renderer, "Has no Breakable");
                            }
                            if (brokenLinkFlag)
                            {
                                Debug.LogWarning("MapObstructions: Breakable object '" + go.ToString() + "' has TacObjSetup but broken TacObjectDef link in the Breakable.", go);
                                MapObstructions.WarnRend(renderer, "Broken Breakable");
                            }
                        }
                        else if (changeAssets)
                        {
                            // Template-matched objects that cannot break into chunks keep only the
                            // template's tag.
                            Breakable.ClearComponents(go, false, false);
                            Breakable.CopyTag(go, template);
                        }
                    }
                }
            }
            foreach (Renderer renderer in rendsWithColliders)
            {
                Breakable rendererBreakable = renderer.GetComponent<Breakable>();
                if (rendererBreakable)
                {
                    Transform parent = rendererBreakable.transform.parent;
                    // A Breakable under a parent that both renders and is Breakable moves up one
                    // level, so such Breakables are not nested directly.
                    if (parent.GetComponent<Renderer>() && parent.GetComponent<Breakable>())
                    {
                        rendererBreakable.transform.parent = parent.parent;
                    }
                }
            }
            foreach (Renderer renderer in rendsWithColliders)
            {
                Breakable breakable = renderer.GetComponent<Breakable>();
                if (breakable)
                {
                    foreach (Renderer child in breakable.GetComponentsInChildren<Renderer>())
                    {
                        // GetComponentsInChildren includes the Breakable's own renderer; if that
                        // one is a decoration it is reparented to its current parent, which
                        // changes nothing.
                        if (child.gameObject.CompareTag("Decoration"))
                        {
                            child.transform.parent = breakable.transform.parent;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Trees eligible for see-through hiding: vegetation type, not tagged Decoration, and
        /// taller than 1.2.
        /// </summary>
        private static bool IsHideableTree(Renderer r, ObstructFader of)
        {
            return (of.Privates.ElementType & StructureElementType.Vegetation) != StructureElementType.None && !of.gameObject.CompareTag("Decoration") && r.bounds.size.y > 1.2f;
        }

        /// <summary>
        /// Returns true when the collider may keep its own layer: triggers, nav-link colliders,
        /// colliders sharing an object with a renderer, and colliders already on their parent's
        /// layer. The parent's layer is always output, so the collider must have a parent, which
        /// GetRendsWithColliders guarantees.
        /// </summary>
        private static bool CheckLayerInHierarchy(Collider c, out int parentLayer)
        {
            parentLayer = c.transform.parent.gameObject.layer;
            if (c.isTrigger)
            {
                return true;
            }
            if (c.GetComponent<NavLinkComponent>())
            {
                return true;
            }
            Renderer ownRenderer = c.GetComponent<Renderer>();
            return ownRenderer || parentLayer == c.transform.gameObject.layer;
        }

        /// <summary>
        /// With eraseRedundantFaders, destroys faders on objects that have no Renderer; without it
        /// nothing changes. Unity destroys components at the end of the frame, so they remain
        /// present for the rest of Init.
        /// </summary>
        private static void CheckFaderRenderers(Transform root, bool eraseRedundantFaders = false)
        {
            foreach (ObstructFader obstructFader in root.GetComponentsInChildren<ObstructFader>())
            {
                if (!obstructFader.gameObject.GetComponent<Renderer>() && eraseRedundantFaders)
                {
                    UnityEngine.Object.Destroy(obstructFader);
                }
            }
        }

        /// <summary>
        /// Keeps the first ObstructFader on each renderer and destroys the rest from the last down,
        /// so GetComponent, which returns the first, keeps finding the survivor.
        /// </summary>
        private static void CheckMultipleFaders(Renderer[] rends, bool eraseRedundantFaders = false)
        {
            foreach (Renderer renderer in rends)
            {
                ObstructFader[] components = renderer.GetComponents<ObstructFader>();
                if (components.Length > 1 && eraseRedundantFaders)
                {
                    for (int j = components.Length - 1; j >= 1; j--)
                    {
                        UnityEngine.Object.Destroy(components[j]);
                    }
                }
            }
        }

        /// <summary>
        /// Deactivates every object tagged MainCamera whose Camera is not Camera.main and logs an
        /// error for each.
        /// </summary>
        private static void DisableRedundantCameras()
        {
            foreach (GameObject cameraObject in GameObject.FindGameObjectsWithTag("MainCamera"))
            {
                Camera taggedCamera = cameraObject.GetComponent<Camera>();
                if (taggedCamera && taggedCamera != Camera.main)
                {
                    taggedCamera.gameObject.SetActive(false);
                    Debug.LogError("There are redundant cameras. Disabling camera " + taggedCamera.ToString(), taggedCamera);
                }
            }
        }

        /// <summary>
        /// Instantiates the fog prefab twice, once near the ground at y -0.5 and once at the map's
        /// top, keeping the second as _alienFogCeiling for Tick to toggle. Both are placed 50 past
        /// max x and 50 before min z and scaled to the map size plus 100 per axis: map x 0–80, z
        /// 0–60 gives position x 130, z -50 and scale x 180, z 160.
        /// </summary>
        private void PlaceAlienFog()
        {
            TacticalMap map = base.GetComponent<TacticalMap>();
            if (!this.AlienGroundFog)
            {
                Debug.LogWarning("MapObstructions: The alien fog prefab is missing from the behaviour.");
                return;
            }
            GameObject fog = UnityEngine.Object.Instantiate<GameObject>(this.AlienGroundFog);
            float padding = 100f;
            fog.transform.position = new Vector3(map.Bounds.max.x + padding / 2f, -0.5f, map.Bounds.min.z - padding / 2f);
            fog.transform.localScale = map.Bounds.size + Vector3.one * padding;
            fog = UnityEngine.Object.Instantiate<GameObject>(this.AlienGroundFog);
            padding = 100f;
            fog.transform.position = new Vector3(map.Bounds.max.x + padding / 2f, map.Bounds.max.y, map.Bounds.min.z - padding / 2f);
            fog.transform.localScale = map.Bounds.size + Vector3.one * padding;
            this._alienFogCeiling = fog;
        }

        /// <summary>
        /// Prepares the loaded map; it has to run after Awake and before Tick, which relies on the
        /// buildings, root and flags set here. Steps: quality and camera/light setup, building
        /// discovery and physics clean-up, faders and decorations, caches and VIZ groups, fakes,
        /// LOD and collider breakables, decoration thinning, alien fog, batching, and tree
        /// see-through colliders.
        /// </summary>
        public void Init()
        {
            // At its default of -1, QualityVar leaves the choice to Unity's quality level index;
            // RegisterDecorsByProximity later clamps the value to 0–5.
            if (MapObstructions.QualityVar == -1)
            {
                MapObstructions._quality = QualitySettings.GetQualityLevel();
                Debug.Log("MapObstructions: Quality set from QualitySettings to " + MapObstructions._quality.ToString());
            }
            else
            {
                MapObstructions._quality = MapObstructions.QualityVar;
                Debug.Log("MapObstructions: Quality set from QualityVar to " + MapObstructions._quality.ToString());
            }
            MapObstructions.FixLightCullingMasks();
            MapObstructions.DisableRedundantCameras();
            GameObject navigableRoot = base.GetComponent<TacticalMap>().NavigableRoot;
            // Without a navigable root Init stops here and nothing below is prepared.
            if (!navigableRoot)
            {
                Debug.LogError("MapObstructions: Can't find navigable root in scene.");
                return;
            }
            this._navigable = navigableRoot.transform;
            // The static fader cache is cleared so entries from a previous map do not carry into
            // this one.
            this._allBuildings = MapObstructions.GetAllBuildingsSlow(this._navigable);
            MapObstructions._renderToFader.Clear();
            foreach (Transform building in this._allBuildings)
            {
                foreach (Renderer renderer in building.GetComponentsInChildren<Renderer>())
                {
                    // Building parts, other than actor-, objective- and exit-zone-owned renderers,
                    // VIZ roots and particles, are moved off the Default layer to WallsHumanoid
                    // unless tagged Decoration, and lose every CharacterJoint and Rigidbody
                    // beneath them.
                    if (MapObstructions.CanBeValidatedInBuildings(building, renderer))
                    {
                        int layer = renderer.gameObject.layer;
                        if (!renderer.gameObject.CompareTag("Decoration") && layer == UnityLayers.Default.Index)
                        {
                            renderer.gameObject.layer = UnityLayers.WallsHumanoid.Index;
                        }
                        foreach (CharacterJoint joint in renderer.GetComponentsInChildren<CharacterJoint>())
                        {
                            UnityEngine.Object.Destroy(joint);
                        }
                        Rigidbody[] rigidbodies = renderer.GetComponentsInChildren<Rigidbody>();
                        if (rigidbodies.Length != 0)
                        {
                            foreach (Rigidbody body in rigidbodies)
                            {
                                UnityEngine.Object.Destroy(body);
                            }
                        }
                    }
                }
                // Init only ever sets these map-kind flags to true; one matching building is
                // enough for each.
                if (!this._isCave && MapObstructions.IsCave(building))
                {
                    this._isCave = true;
                }
                if (MapObstructions.IsPhoenixTunnel(building) || MapObstructions.IsPhoenixPCP(building) || MapObstructions.IsPhoenixFacility(building))
                {
                    this._isPhoenixBase = true;
                }
                if (!this._isScavenge && MapObstructions.IsScavenge(building))
                {
                    this._isScavenge = true;
                }
            }
            if (this._isCave)
            {
                Debug.Log("MapObstructions: Assuming a CAVE plot.");
            }
            if (this._isScavenge)
            {
                Debug.Log("MapObstructions: Assuming a SCAVENGE plot.");
            }
            if (this._isPhoenixBase)
            {
                Debug.Log("MapObstructions: Assuming a PHOENIX BASE plot.");
            }
            // Faders on renderer-less objects and duplicate faders are removed before any fader is
            // initialised.
            MapObstructions.CheckFaderRenderers(this._navigable, true);
            Renderer[] renderers = this._navigable.GetComponentsInChildren<Renderer>();
            List<Renderer> decors = new List<Renderer>();
            MapObstructions.CheckMultipleFaders(renderers, true);
            // Every renderer gets an initialised fader when it already has one or CanUseFader
            // allows a new one. Decorations are gathered for RegisterDecorsByProximity: those
            // whose fader has the Decor element bit, and fader-less Decoration-tagged renderers,
            // which also stop casting shadows.
            foreach (Renderer renderer in renderers)
            {
                ObstructFader obstructFader = renderer.GetComponent<ObstructFader>();
                if (obstructFader)
                {
                    obstructFader.Init();
                }
                else if (MapObstructions.CanUseFader(renderer))
                {
                    obstructFader = MapObstructions.AddAndInitFader(renderer);
                }
                if (obstructFader)
                {
                    if ((obstructFader.Privates.ElementType & StructureElementType.Decor) != StructureElementType.None)
                    {
                        decors.Add(renderer);
                    }
                }
                else if (renderer.CompareTag("Decoration"))
                {
                    renderer.shadowCastingMode = ShadowCastingMode.Off;
                    decors.Add(renderer);
                }
            }
            // Fills each fader's building and level caches now, with the VIZ queue switched off
            // because all buildings get their groups rebuilt right below; UpdateBuildingVizGroups
            // matches faders by the cached building, so this pass must come first.
            foreach (Renderer renderer in renderers)
            {
                ObstructFader obstructFader = renderer.GetComponent<ObstructFader>();
                Transform building;
                if (obstructFader != null && this.GetBuildingFromChildCached(obstructFader, out building, false))
                {
                    int level;
                    Transform levelGroup;
                    MapObstructions.GetNamedLevelAndLevelGroupCached(building, obstructFader, out level, out levelGroup);
                }
            }
            // Phoenix base maps get no VIZ groups unless EnableVizGroupsInPhoenixBases is set.
            if (!this._isPhoenixBase || MapObstructions.EnableVizGroupsInPhoenixBases)
            {
                foreach (Transform building in this._allBuildings)
                {
                    this.UpdateBuildingVizGroups(building);
                }
            }
            // Fake geometry comes from parcels whose position is marked fake and from the object
            // at NavMeshMap.FakesPath, or FakesPathAlt when the first is absent.
            HashSet<Renderer> fakeRenderers = new HashSet<Renderer>();
            List<Transform> fakeParcels = new List<Transform>();
            foreach (MapParcelPositionComponent mapParcelPositionComponent in UnityEngine.Object.FindObjectsOfType<MapParcelPositionComponent>())
            {
                if (mapParcelPositionComponent.ParcelPosition.Fake)
                {
                    fakeParcels.Add(mapParcelPositionComponent.transform);
                    Renderer[] parcelRenderers = mapParcelPositionComponent.transform.GetComponentsInChildren<Renderer>();
                    fakeRenderers.UnionWith(parcelRenderers);
                }
            }
            this._allFakeParcels = fakeParcels.ToArray();
            GameObject fakesRoot = GameObject.Find(NavMeshMap.FakesPath);
            if (!fakesRoot)
            {
                fakesRoot = GameObject.Find(NavMeshMap.FakesPathAlt);
            }
            if (fakesRoot)
            {
                Transform fakesTransform = fakesRoot.transform;
                if (fakesTransform)
                {
                    fakeRenderers.UnionWith(fakesTransform.GetComponentsInChildren<Renderer>());
                }
            }
            // Each fake renderer loses its breakable setup and shadows and moves to the Objects
            // layer in bases or Default elsewhere. The layer changes before GetFader, so whether a
            // fader is added depends on the new layer under CanUseFader; a fader found is marked
            // Fake, which excludes it from building, VIZ and element-type lookups.
            foreach (Renderer fakeRenderer in fakeRenderers)
            {
                Breakable.ClearComponents(fakeRenderer.gameObject, false, false);
                fakeRenderer.shadowCastingMode = ShadowCastingMode.Off;
                if (this._isPhoenixBase)
                {
                    fakeRenderer.gameObject.layer = UnityLayers.Objects.Index;
                }
                else
                {
                    fakeRenderer.gameObject.layer = UnityLayers.Default.Index;
                }
                ObstructFader fakeFader;
                if (MapObstructions.GetFader(fakeRenderer, out fakeFader))
                {
                    fakeFader.Fake = true;
                }
                // Destructible components on the fake renderer and below are destroyed.
                foreach (DestructableBase destructable in fakeRenderer.GetComponentsInChildren<DestructableBase>())
                {
                    UnityEngine.Object.Destroy(destructable);
                }
            }
            // Applies the same template rules as DetectBreakables to each LODGroup under the root,
            // judged by its first child renderer and applied to the group's own object; groups
            // without a renderer are skipped, and an unmatched template is reported here.
            foreach (LODGroup lodgroup in this._navigable.GetComponentsInChildren<LODGroup>())
            {
                bool destructibleFlag;
                bool brokenLinkFlag;
                bool breakableFlag;
                bool setupFlag;
                bool chunkFlag;
                Breakable.CheckComponents(lodgroup, out destructibleFlag, out brokenLinkFlag, out breakableFlag, out setupFlag, out chunkFlag);
                Renderer lodRenderer = lodgroup.GetComponentInChildren<Renderer>();
                GameObject lodObject = lodgroup.gameObject;
                if (lodRenderer)
                {
                    if (!destructibleFlag && !setupFlag)
                    {
                        MapObstructions.MakeUndestructible(lodObject, lodRenderer);
                    }
                    else if (chunkFlag && !MapObstructions.CanBreakIntoChunks(lodRenderer, false))
                    {
                        MapObstructions.MakeUndestructible(lodObject, lodRenderer);
                    }
                    else if (!destructibleFlag && !breakableFlag && !chunkFlag)
                    {
                        GameObject template;
                        if (Breakable.MatchesTemplate(lodRenderer, out template, false))
                        {
                            if (MapObstructions.CanBreakIntoChunks(lodRenderer, false))
                            {
                                if (setupFlag)
                                {
                                    Breakable.ClearComponents(lodObject, false, false);
                                    Breakable.CopyComponents(lodObject, template);
                                }
                                else
                                {
                                    Debug.LogWarning("MapObstructions: Potentially breakable LODGroup '" + lodObject.ToString() + "' has no TacObjSetup nor Destructable nor Breakable components assigned.", lodObject);
                                }
                                if (brokenLinkFlag)
                                {
                                    Debug.LogWarning("MapObstructions: Breakable LODGroup '" + lodObject.ToString() + "' has TacObjSetup but broken TacObjectDef link in the Breakable.", lodObject);
                                }
                            }
                            else
                            {
                                Breakable.ClearComponents(lodObject, false, false);
                                Breakable.CopyTag(lodObject, template);
                            }
                        }
                        else
                        {
                            Debug.LogWarning("MapObstructions: Breakable " + lodRenderer.ToString() + " doesn't match any breakable templates.", lodRenderer);
                        }
                    }
                }
            }
            Collider[] colliders;
            Renderer[] rendsWithColliders;
            // Structural-target colliders are left out before the collider pass and breakable
            // detection.
            MapObstructions.GetRendsWithColliders(this._navigable, MapObstructions.GetStructuralTargetColliders(), out colliders, out rendsWithColliders);
            foreach (Collider collider in colliders)
            {
                MeshCollider meshCollider = collider as MeshCollider;
                // Mesh colliders over MaxVertsInMeshColliders vertices are made convex: a
                // 501-vertex mesh is converted, a 500-vertex one is not.
                if (meshCollider && meshCollider.sharedMesh && meshCollider.sharedMesh.vertexCount > MapObstructions.MaxVertsInMeshColliders)
                {
                    meshCollider.convex = true;
                }
                int parentLayer;
                // Colliders that fail CheckLayerInHierarchy take their parent's layer.
                if (!MapObstructions.CheckLayerInHierarchy(collider, out parentLayer))
                {
                    collider.gameObject.layer = parentLayer;
                }
            }
            MapObstructions.DetectBreakables(rendsWithColliders, true);
            MapObstructions.RegisterDecorsByProximity(decors);
            List<Renderer> allRenderers = new List<Renderer>(renderers);
            allRenderers.AddRange(fakeRenderers);
            // Alien scenes, recognised by "ALN_" or "YUGGOTH" in the scene name without "NEST_",
            // first lose every renderer object whose name contains the fog prefab's name and then
            // receive fresh fog from PlaceAlienFog.
            string sceneName = this._navigable.gameObject.scene.name.ToUpperInvariant();
            if ((sceneName.Contains("ALN_") || sceneName.Contains("YUGGOTH")) && !sceneName.Contains("NEST_"))
            {
                foreach (Renderer renderer in allRenderers)
                {
                    if (renderer.name.Contains(this.AlienGroundFog.name))
                    {
                        Debug.LogWarning("MapObstructions: " + renderer.ToString() + " has redundant ground fog. Removing...", renderer);
                        UnityEngine.Object.Destroy(renderer.gameObject);
                    }
                }
                this.PlaceAlienFog();
            }
            // Runs only with SkipStaticBatching off; fake renderers are included among the
            // candidates.
            if (!MapObstructions.SkipStaticBatching)
            {
                MapObstructions.DoStaticBatching(this._navigable, allRenderers.ToArray());
            }
            // See-through trees get one AlphaTexture slot per shared material. With several
            // materials only those whose name contains "LEAF" receive their _MainTex and the
            // others stay null; a single material always supplies its _MainTex.
            foreach (Renderer renderer in renderers)
            {
                ObstructFader treeFader = renderer.GetComponent<ObstructFader>();
                if (treeFader && MapObstructions.IsHideableTree(renderer, treeFader))
                {
                    int materialCount = renderer.sharedMaterials.Length;
                    treeFader.AlphaTexture = new Texture2D[materialCount];
                    if (materialCount > 1)
                    {
                        for (int m = 0; m < materialCount; m++)
                        {
                            if (renderer.sharedMaterials[m].name.ToUpperInvariant().Contains("LEAF"))
                            {
                                treeFader.AlphaTexture[m] = (renderer.sharedMaterials[m].GetTexture("_MainTex") as Texture2D);
                            }
                        }
                    }
                    else
                    {
                        treeFader.AlphaTexture[0] = (renderer.sharedMaterials[0].GetTexture("_MainTex") as Texture2D);
                    }
                    // A tree with no cached level group gets a child collider on the
                    // SeeThroughPass layer, which GetAllToward's ray mask includes, so camera rays
                    // hit it and FadeoutWallsForHits reaches the tree through the collider's
                    // parent renderer. The capsule sits at the bounds centre with radius 0.375
                    // times the larger horizontal size and the tree's height: a 4 × 8 × 3 tree
                    // gets radius 1.5 and height 8.
                    if (!treeFader.Privates.LevelGroup)
                    {
                        Transform seeThrough = new GameObject().transform;
                        seeThrough.parent = treeFader.transform;
                        Bounds bounds = renderer.bounds;
                        seeThrough.position = bounds.center;
                        seeThrough.gameObject.layer = UnityLayers.SeeThroughPass.Index;
                        CapsuleCollider capsuleCollider = seeThrough.gameObject.AddComponent<CapsuleCollider>();
                        bounds = renderer.bounds;
                        float x = bounds.size.x;
                        bounds = renderer.bounds;
                        capsuleCollider.radius = Mathf.Max(x, bounds.size.z) / 2f * 0.75f;
                        bounds = renderer.bounds;
                        capsuleCollider.height = bounds.size.y;
                    }
                }
            }
            // Every Breakable left under the root is handed to DebrisChunks.WarmCaches.
            Component[] breakables = this._navigable.GetComponentsInChildren<Breakable>();
            DebrisChunks.WarmCaches(breakables);
        }

        /// <summary>
        /// Clears the static fader cache and destroys the Sobel camera's object if ObstructFader
        /// reports one.
        /// </summary>
        public void Done()
        {
            MapObstructions._renderToFader.Clear();
            Camera camera;
            if (ObstructFader.GetSobelCamera(out camera))
            {
                UnityEngine.Object.Destroy(camera.gameObject);
            }
        }

        /// <summary>
        /// Caches the CameraManager for _eye, TriggerUpdate and the ray setup, and hands the four
        /// inspector materials to ObstructFader's static fields, which every fader reads; a second
        /// instance would overwrite them.
        /// </summary>
        private void Awake()
        {
            this._camera = GameUtl.Game().GetComponent<CameraManager>();
            ObstructFader.FadedMaterial = this.FadedMaterial;
            ObstructFader.FadedMaterialAboveAll = this.FadedMaterialAboveAll;
            ObstructFader.SolidMaterialAboveAllFriendly = this.SolidMaterialAboveAllFriendly;
            ObstructFader.SolidMaterialAboveAllHostile = this.SolidMaterialAboveAllHostile;
        }

        /// <summary>
        /// Returns hits along one ray from the eye toward the look point, whose x and z are clamped
        /// to the map bounds shrunk by 0.25 per side (Expand(-0.5) reduces the full size by 0.5); y
        /// is kept. Map x 0–100 and a look point at x 120 give 99.75. The ray is 60 long, hits
        /// blocking and see-through layers including triggers, and RaycastAll returns hits in no
        /// set order.
        /// </summary>
        private RaycastHit[] GetAllToward(Vector3 eye, Vector3 lookat)
        {
            Bounds bounds = base.GetComponent<TacticalMap>().Bounds;
            bounds.Expand(-0.5f);
            lookat = new Vector3(Mathf.Clamp(lookat.x, bounds.min.x, bounds.max.x), lookat.y, Mathf.Clamp(lookat.z, bounds.min.z, bounds.max.z));
            Vector3 direction = (lookat - eye).normalized;
            return Physics.RaycastAll(eye, direction, 60f, (int)UnityLayers.BlockingAll | UnityLayers.SeeThroughPass, QueryTriggerInteraction.Collide);
        }

        /// <summary>
        /// Reports whether the eye, then the cursor, then the camera target moved beyond
        /// Utl.Equals' tolerance, and updates only the first one found changed; others that changed
        /// in the same frame are noticed on later calls. verticalChange is set when that value's
        /// squared height change exceeds its threshold: 1e-5 for eye and target, 0.001 squared =
        /// 1e-6 for the cursor. An eye moving 0.01 up gives 1e-4 and counts as vertical.
        /// </summary>
        private bool TriggerUpdate(out bool verticalChange)
        {
            verticalChange = false;
            if (!Utl.Equals(this._eye, this._prevCamEye, 1E-05f))
            {
                Vector3 eyeDelta = this._eye - this._prevCamEye;
                verticalChange = (eyeDelta.y * eyeDelta.y > 1E-05f);
                this._prevCamEye = this._eye;
                return true;
            }
            float epsilon = 0.001f;
            if (!Utl.Equals(this._camera.CursorWorldPos, this._prevCursor, epsilon))
            {
                Vector3 cursorDelta = this._camera.CursorWorldPos - this._prevCursor;
                verticalChange = (verticalChange || cursorDelta.y * cursorDelta.y > epsilon * epsilon);
                this._prevCursor = this._camera.CursorWorldPos;
                return true;
            }
            if (!Utl.Equals(this._camera.FinalTarget, this._prevTarget, 1E-05f))
            {
                Vector3 targetDelta = this._camera.FinalTarget - this._prevTarget;
                verticalChange = (verticalChange || targetDelta.y * targetDelta.y > 1E-05f);
                this._prevTarget = this._camera.FinalTarget;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the building of each collider that resolves a renderer with a fader; colliders
        /// outside buildings add nothing, and the cached lookups may queue buildings for VIZ
        /// updates.
        /// </summary>
        private void GetBuildingsFromHits(IEnumerable<Collider> colliders, HashSet<Transform> ioBuildings)
        {
            foreach (Collider c in colliders)
            {
                Transform building;
                ObstructFader fader;
                Renderer validRenderer = MapObstructions.GetValidRenderer(c);
                if (validRenderer && MapObstructions.GetFader(validRenderer, out fader) && this.GetBuildingFromChildCached(fader, out building, true))
                {
                    ioBuildings.Add(building);
                }
            }
        }

        /// <summary>
        /// IsCladding and IsAlien each test one element bit; fake faders never match because
        /// GetElementType returns false for them.
        /// </summary>
        private bool IsCladding(Renderer r)
        {
            StructureElementType x;
            return MapObstructions.GetElementType(r, out x) && (x & StructureElementType.Cladding) > StructureElementType.None;
        }

        private bool IsAlien(Renderer r)
        {
            StructureElementType x;
            return MapObstructions.GetElementType(r, out x) && (x & StructureElementType.Alien) > StructureElementType.None;
        }

        /// <summary>
        /// VIZ members are walls by layer, plus floor-layer pieces whose renderer is cladding or
        /// alien.
        /// </summary>
        private bool CanBeIncludedInVizGroup(GameObject go, Renderer validRend)
        {
            return this.IsWall(go) || (MapObstructions.IsFloor(go) && validRend && (this.IsCladding(validRend) || this.IsAlien(validRend)));
        }

        /// <summary>
        /// Fades walls behind the camera hits. Hits are taken nearest first; hideable trees are
        /// hidden directly, and the first hit that is neither a VIZ candidate nor already hidden
        /// ends the scan, so anything behind it is left alone. The VIZ boxes of qualifying hits on
        /// or above the visible floor, filtered by camera direction, are gathered per building, and
        /// every wall fader inside those boxes that belongs to the same building is hidden. Returns
        /// true when anything was newly hidden or switched mode.
        /// </summary>
        private bool FadeoutWallsForHits(RaycastHit[] hits, float floorY)
        {
            bool hidAny = false;
            RaycastHit[] sortedHits = hits.OrderBy((RaycastHit h) => h.distance).ToArray<RaycastHit>();
            Dictionary<Transform, HashSet<BoxCollider>> volumesByBuilding = new Dictionary<Transform, HashSet<BoxCollider>>();
            foreach (RaycastHit raycastHit in sortedHits)
            {
                Renderer validRenderer = MapObstructions.GetValidRenderer(raycastHit.collider);
                if (validRenderer)
                {
                    ObstructFader obstructFader;
                    if (MapObstructions.GetFader(validRenderer, out obstructFader) && MapObstructions.IsHideableTree(validRenderer, obstructFader))
                    {
                        if (this.HideSingleObstructOnTargetFloor(validRenderer, obstructFader, floorY))
                        {
                            hidAny = true;
                        }
                    }
                    else
                    {
                        // obstructFader is null here when GetFader failed; IsHidden treats that as
                        // not hidden.
                        if (!this.CanBeIncludedInVizGroup(raycastHit.collider.gameObject, validRenderer) && !MapObstructions.IsHidden(obstructFader))
                        {
                            break;
                        }
                        BoxCollider[] volumes;
                        if (obstructFader && this.IsOnOrAboveVisibleFloor(validRenderer, obstructFader, floorY) && this.GetVIZBoxesFromFader(validRenderer, obstructFader, out volumes, true))
                        {
                            HashSet<BoxCollider> buildingVolumes;
                            // Privates.Building was filled by IsOnOrAboveVisibleFloor in the
                            // condition just above.
                            Transform building = obstructFader.Privates.Building;
                            if (!volumesByBuilding.TryGetValue(building, out buildingVolumes))
                            {
                                // The HashSet keeps boxes shared by several hits from being
                                // queried twice.
                                buildingVolumes = (volumesByBuilding[building] = new HashSet<BoxCollider>());
                            }
                            foreach (BoxCollider item in volumes)
                            {
                                buildingVolumes.Add(item);
                            }
                        }
                    }
                }
            }
            Collider[] results = new Collider[512];
            foreach (KeyValuePair<Transform, HashSet<BoxCollider>> buildingEntry in volumesByBuilding)
            {
                foreach (BoxCollider volume in buildingEntry.Value)
                {
                    int volumeContentsNonAlloc = MapObstructions.GetVolumeContentsNonAlloc(volume, UnityLayers.BlockingAll, results, QueryTriggerInteraction.Collide);
                    for (int j = 0; j < Mathf.Min(512, volumeContentsNonAlloc); j++)
                    {
                        ObstructFader contentFader;
                        Transform contentBuilding;
                        Renderer renderer;
                        if (MapObstructions.GetFader(results[j], out renderer, out contentFader) && this.CanBeIncludedInVizGroup(contentFader.gameObject, renderer) && this.GetBuildingFromChildCached(contentFader, out contentBuilding, true) && contentBuilding == buildingEntry.Key)
                        {
                            Renderer[] childRenderers;
                            // A Destructable fader with more than one child transform, whose
                            // renderer has several renderers beneath it, is hidden piece by piece,
                            // each child renderer through its own fader and floor test; other
                            // faders are hidden as one.
                            if (contentFader.transform.childCount > 1 && (contentFader.GetComponent<Destructable>() && (childRenderers = renderer.GetComponentsInChildren<Renderer>()).Length > 1))
                            {
                                foreach (Renderer childRenderer in childRenderers)
                                {
                                    ObstructFader childFader;
                                    if (MapObstructions.GetFader(childRenderer, out childFader) && this.HideSingleObstructOnTargetFloor(childRenderer, childFader, floorY))
                                    {
                                        hidAny = true;
                                    }
                                }
                            }
                            else if (this.HideSingleObstructOnTargetFloor(renderer, contentFader, floorY))
                            {
                                hidAny = true;
                            }
                        }
                    }
                }
            }
            return hidAny;
        }

        /// <summary>
        /// Shows every recorded fader, forgets them all and turns the Sobel camera off; Tick calls
        /// it whenever the camera is not in planar scroll mode.
        /// </summary>
        private void RevealAllInstant()
        {
            foreach (KeyValuePair<int, MapObstructions.TimeFaderPair> hiddenEntry in this._hiddenObstructs)
            {
                this.ShowObstruct(hiddenEntry.Value.Fader);
            }
            this._hiddenObstructs.Clear();
            this.DisableSobelCam();
        }

        /// <summary>
        /// True when any solid floor collider in the box belongs to a fader that is currently
        /// hidden; trigger floors are ignored, and GetFader may add faders.
        /// </summary>
        private bool ClipsInvisibleFloor(Vector3 pos, Vector3 extents)
        {
            foreach (Collider c in MapObstructions.GetVolumeContents(pos, extents, UnityLayers.FloorAllMask))
            {
                ObstructFader obstructFader;
                Renderer renderer;
                if (!c.isTrigger && MapObstructions.GetFader(c, out renderer, out obstructFader) && obstructFader.IsHidden())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hides actors standing on floors that are currently hidden, so it must run after the
        /// floor hiding of the same tick. Only actors at least 2.34 above floorY are considered (at
        /// floorY 0, y 2.5 qualifies and y 2.0 does not), and only when alive or a TacticalActor,
        /// crate, exit zone or item container, with at least one enabled renderer.
        /// </summary>
        private void HideActorsOnUpperFloors(IEnumerable<TacticalActorBase> actors, float floorY)
        {
            TacticalLevelController levelController = base.GetComponent<TacticalLevelController>();
            foreach (TacticalActorBase tacticalActorBase in actors)
            {
                Vector3 position = tacticalActorBase.transform.position;
                if (position.y - floorY >= 2.34f)
                {
                    bool isActor = false;
                    bool isCrate = tacticalActorBase.GetComponent<CrateComponent>() != null;
                    bool isExitZone = false;
                    bool isContainer = false;
                    Vector3 pos = position;
                    // Probe for hidden floors: a 0.4 cube centred on the actor's pivot; exit zones
                    // instead use a 0.4-thick slab over the footprint of their combined renderer
                    // bounds, centred on their bottom.
                    Vector3 extents = new Vector3(0.2f, 0.2f, 0.2f);
                    if (tacticalActorBase is TacticalActor)
                    {
                        isActor = true;
                    }
                    else if (tacticalActorBase.GetComponent<TacticalExitZone>())
                    {
                        isExitZone = true;
                    }
                    else if (tacticalActorBase.GetComponent<ItemContainer>())
                    {
                        isContainer = true;
                    }
                    if (tacticalActorBase.IsAlive || isCrate || isExitZone || isContainer || isActor)
                    {
                        Renderer[] actorRenderers = tacticalActorBase.GetComponentsInChildren<Renderer>();
                        int enabledCount = 0;
                        foreach (Renderer renderer in actorRenderers)
                        {
                            enabledCount += (renderer.enabled ? 1 : 0);
                        }
                        if (enabledCount != 0)
                        {
                            if (isExitZone)
                            {
                                Bounds bounds;
                                if (Boxify.GetBoundsOfRenderers(actorRenderers, out bounds))
                                {
                                    pos = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
                                    extents = new Vector3(bounds.extents.x, 0.2f, bounds.extents.z);
                                }
                            }
                            // Nothing of the actor is hidden unless its probe touches a hidden
                            // floor.
                            if (this.ClipsInvisibleFloor(pos, extents))
                            {
                                // Enemy status is passed on to HideWithSolidShader together with
                                // the faction flag.
                                bool isEnemyObstruct = tacticalActorBase.RelationTo(levelController.View.ViewerFaction) == FactionRelation.Enemy;
                                foreach (Renderer renderer in actorRenderers)
                                {
                                    if (renderer.enabled)
                                    {
                                        // Exit-zone renderers always get a fader and are hidden
                                        // through HideObstruct, with the faded shader skipped and
                                        // IgnoreOnActiveFloor respected.
                                        if (isExitZone)
                                        {
                                            ObstructFader obstructFader = renderer.GetComponent<ObstructFader>();
                                            if (obstructFader == null)
                                            {
                                                obstructFader = MapObstructions.AddAndInitFader(renderer);
                                            }
                                            else if (!obstructFader.IsInitialized())
                                            {
                                                obstructFader.Init();
                                            }
                                            this.HideObstruct(obstructFader, true, true);
                                        }
                                        else
                                        {
                                            // Other renderers are hidden only when they cast
                                            // shadows, are skinned, or have a solid collider on
                                            // themselves or below.
                                            bool canHide = renderer.shadowCastingMode != ShadowCastingMode.Off || renderer is SkinnedMeshRenderer;
                                            if (!canHide)
                                            {
                                                Collider childCollider = renderer.GetComponentInChildren<Collider>();
                                                canHide = (childCollider && !childCollider.isTrigger);
                                            }
                                            if (canHide)
                                            {
                                                ObstructFader actorFader = renderer.GetComponent<ObstructFader>();
                                                if (actorFader == null)
                                                {
                                                    actorFader = MapObstructions.AddAndInitFader(renderer);
                                                }
                                                else if (!actorFader.IsInitialized())
                                                {
                                                    actorFader.Init();
                                                }
                                                else if (isCrate && actorFader.Privates.InitialLayer == 0)
                                                {
                                                    // Crates whose fader recorded InitialLayer 0 are
                                                    // initialised again.
                                                    actorFader.Init();
                                                }
                                                if (actorFader)
                                                {
                                                    int hashCode = actorFader.GetHashCode();
                                                    if (!this.IsHiddenThisFrame(hashCode))
                                                    {
                                                        // Living actors and containers are hidden with the
                                                        // solid shader, the others with the faded shader
                                                        // skipped. Each is stamped with Time.time, so
                                                        // ShowAllNotHiddenThisFrame keeps it hidden for as
                                                        // long as later ticks find it on a hidden floor.
                                                        if (isContainer || tacticalActorBase.IsAlive)
                                                        {
                                                            actorFader.HideWithSolidShader(isEnemyObstruct, MapObstructions._useFactions);
                                                        }
                                                        else
                                                        {
                                                            actorFader.Hide(true);
                                                        }
                                                        this._hiddenObstructs[hashCode] = new MapObstructions.TimeFaderPair(Time.time, actorFader);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns on the Sobel camera and its EdgeDetection and syncs it to the main camera, if
        /// ObstructFader has one.
        /// </summary>
        private void EnableAndUpdateSobelCam()
        {
            Camera sobelCamera;
            if (ObstructFader.GetSobelCamera(out sobelCamera))
            {
                sobelCamera.enabled = true;
                sobelCamera.GetComponent<EdgeDetection>().enabled = true;
                ObstructFader.SyncSobelCamToMainCam(sobelCamera);
            }
        }

        private void DisableSobelCam()
        {
            Camera camera;
            if (ObstructFader.GetSobelCamera(out camera))
            {
                camera.enabled = false;
                camera.GetComponent<EdgeDetection>().enabled = false;
            }
        }

        /// <summary>
        /// While the camera behaviour is FirstPersonCamera or CMClearShotOrbitCamera, disables the
        /// enabled renderers of exit, deploy and objective zones once and remembers them; leaving
        /// those behaviours turns exactly those renderers back on. If no zone renderer was enabled
        /// the list stays empty and the scan repeats on each call.
        /// </summary>
        private void TryHideZonesInFirstPerson(IEnumerable<TacticalActorBase> actors)
        {
            if (this._camera.CurrentBehavior is FirstPersonCamera || this._camera.CurrentBehavior is CMClearShotOrbitCamera)
            {
                if (!this._hiddenRenderersDuringAiming.Any<Renderer>())
                {
                    foreach (TacticalActorBase tacticalActorBase in from x in actors
                    where x is TacticalExitZone || x is TacticalDeployZone || x is TacticalZoneObjective
                    select x)
                    {
                        foreach (Renderer renderer in tacticalActorBase.GetComponentsInChildren<Renderer>())
                        {
                            if (renderer.enabled)
                            {
                                this._hiddenRenderersDuringAiming.Add(renderer);
                                renderer.enabled = false;
                            }
                        }
                    }
                    return;
                }
            }
            else if (this._hiddenRenderersDuringAiming.Any<Renderer>())
            {
                foreach (Renderer renderer in this._hiddenRenderersDuringAiming)
                {
                    renderer.enabled = true;
                }
                this._hiddenRenderersDuringAiming.Clear();
            }
        }

        /// <summary>
        /// Rebuilds VIZ groups for buildings queued by GetBuildingFromChildCached, then empties the
        /// queue.
        /// </summary>
        private void UpdateDirtyBuildings()
        {
            foreach (Transform building in this._dirtyBuildings)
            {
                this.UpdateBuildingVizGroups(building);
            }
            this._dirtyBuildings.Clear();
        }

        /// <summary>
        /// Sets every light's culling mask to all layers except Globe, Sites, Picking and
        /// SeeThroughPass, replacing whatever mask it had; the long mask keeps the low 32 bits
        /// before the cast to int.
        /// </summary>
        public static void FixLightCullingMasks()
        {
            Light[] lights = UnityEngine.Object.FindObjectsOfType<Light>();
            int excludedLayers = UnityLayers.Globe | UnityLayers.Sites | UnityLayers.Picking | UnityLayers.SeeThroughPass;
            foreach (Light light in lights)
            {
                light.cullingMask = (int)(4294967295L & (long)(~(long)excludedLayers));
            }
        }

        /// <summary>
        /// Per-tick driver: zone hiding for aiming cameras first, then queued VIZ updates, which
        /// wait while explosionChunks is non-zero. Outside planar scroll mode everything is
        /// revealed and the fog ceiling is shown only while its bottom lies below the camera. In
        /// planar mode nothing more happens unless TriggerUpdate reports movement, so earlier hides
        /// persist while the view is still.
        /// </summary>
        public void Tick(int explosionChunks, float explosionAge, IEnumerable<TacticalActorBase> actors, TacticalFaction currentFaction, IState<TacticalViewContext> currentState)
        {
            this.TryHideZonesInFirstPerson(actors);
            if (explosionChunks == 0)
            {
                this.UpdateDirtyBuildings();
            }
            if (!(this._camera.CurrentBehavior is PlanarScrollCamera))
            {
                this.RevealAllInstant();
                if (this._alienFogCeiling)
                {
                    Bounds bounds = this._alienFogCeiling.GetComponentInChildren<Renderer>().bounds;
                    if (bounds.min.y < this._camera.transform.position.y)
                    {
                        this._alienFogCeiling.SetActive(true);
                        return;
                    }
                    this._alienFogCeiling.SetActive(false);
                }
                return;
            }
            if (this._alienFogCeiling)
            {
                this._alienFogCeiling.SetActive(false);
            }
            bool verticalChange;
            if (!this.TriggerUpdate(out verticalChange))
            {
                return;
            }
            if (this._isPhoenixBase && !MapObstructions.EnableVizGroupsInPhoenixBases)
            {
                this.DisableSobelCam();
            }
            else
            {
                this.EnableAndUpdateSobelCam();
            }
            // The camera's target height is the reference floor for every test below.
            float floorY = this._camera.FinalTarget.y;
            RaycastHit[] primaryHits;
            RaycastHit[] hits = primaryHits = new RaycastHit[0];
            // With a player-controlled character selected and the cursor more than 0.01 from
            // screen centre (squared 0.0001), rays go toward the cursor, and also toward the
            // centre when HideWallsAtCenter is set; otherwise a single ray goes toward the centre.
            // primaryHits and hits then share one array, and the reference comparisons below keep
            // it from being processed twice.
            if (currentFaction.IsControlledByPlayer && currentState != null && currentState is UIStateCharacterSelected)
            {
                Vector3 cursorOffset = this._camera.CenterWorldPos - this._camera.CursorWorldPos;
                if (cursorOffset.sqrMagnitude > 0.0001f)
                {
                    hits = this.GetAllToward(this._eye, this._camera.CursorWorldPos);
                    if (MapObstructions.HideWallsAtCenter)
                    {
                        primaryHits = this.GetAllToward(this._eye, this._camera.CenterWorldPos);
                    }
                    else
                    {
                        primaryHits = hits;
                    }
                }
                else
                {
                    hits = (primaryHits = this.GetAllToward(this._eye, this._camera.CenterWorldPos));
                }
            }
            else
            {
                hits = (primaryHits = this.GetAllToward(this._eye, this._camera.CenterWorldPos));
            }
            // Open maps, and bases with VIZ groups enabled, fade walls for the player's faction
            // unless SkipWallsHiding is set; caves and other bases skip walls entirely.
            if (!this._isCave && (!this._isPhoenixBase || MapObstructions.EnableVizGroupsInPhoenixBases))
            {
                bool hiddenWalls = false;
                if (!MapObstructions.SkipWallsHiding && currentFaction.IsControlledByPlayer)
                {
                    if (this.FadeoutWallsForHits(primaryHits, floorY))
                    {
                        hiddenWalls = true;
                    }
                    if (primaryHits != hits && this.FadeoutWallsForHits(hits, floorY))
                    {
                        hiddenWalls = true;
                    }
                }
                // Floors and actors are re-evaluated when walls are hidden now, the wall state
                // changed since the last pass, or the view moved vertically; HideAllFloors or a
                // base processes every building, otherwise only buildings hit by the rays. When
                // none of these holds, ShowAllNotHiddenThisFrame is not called and the previous
                // state stays.
                if (this._lastHiddenWalls != hiddenWalls || hiddenWalls || verticalChange)
                {
                    this._lastHiddenWalls = hiddenWalls;
                    if (MapObstructions.HideAllFloors || this._isPhoenixBase)
                    {
                        foreach (Transform building in this._allBuildings)
                        {
                            this.HideUpperFloors(floorY, building);
                        }
                    }
                    else
                    {
                        HashSet<Collider> colliders = new HashSet<Collider>();
                        foreach (RaycastHit raycastHit in primaryHits)
                        {
                            colliders.Add(raycastHit.collider);
                        }
                        if (primaryHits != hits)
                        {
                            foreach (RaycastHit raycastHit in hits)
                            {
                                colliders.Add(raycastHit.collider);
                            }
                        }
                        HashSet<Transform> buildings = new HashSet<Transform>();
                        this.GetBuildingsFromHits(colliders.ToArray<Collider>(), buildings);
                        foreach (Transform building in buildings)
                        {
                            this.HideUpperFloors(floorY, building);
                        }
                    }
                    this.HideActorsOnUpperFloors(actors, floorY);
                    this.ShowAllNotHiddenThisFrame();
                    return;
                }
            }
            else
            {
                // Caves and bases without VIZ groups re-hide floors only when the view moves
                // vertically, across all buildings and, in bases, the fake parcels too.
                if (verticalChange)
                {
                    foreach (Transform building in this._allBuildings)
                    {
                        this.HideUpperFloors(floorY, building);
                    }
                    if (this._isPhoenixBase)
                    {
                        foreach (Transform fakeParcel in this._allFakeParcels)
                        {
                            this.HideUpperFloors(floorY, fakeParcel);
                        }
                    }
                    this.HideActorsOnUpperFloors(actors, floorY);
                    this.ShowAllNotHiddenThisFrame();
                }
            }
        }

        /// <summary>
        /// Defaults to true, so Init skips DoStaticBatching unless the console variable is cleared
        /// before Init.
        /// </summary>
        [ConsoleVariable(Alias = "map_obstructions_skip_static_batching", Description = "Disable static batching on non-destructible geometry.")]
        public static bool SkipStaticBatching = true;

        /// <summary>
        /// Decoration quality shared by all instances; set in Init, clamped to 0–5 in
        /// RegisterDecorsByProximity and read by CanUseFader.
        /// </summary>
        private static int _quality;

        [ConsoleVariable(Alias = "map_obstructions_warnings_duration", Description = "Time the warnings in the scene window stay.")]
        public static float WarnDuration = -1f;

        /// <summary>
        /// Mesh colliders with more vertices than this are made convex in Init.
        /// </summary>
        private const int MaxVertsInMeshColliders = 500;

        private const float WallBoxMinAboveThisIsConsideredUpperFloor = 1.2f;

        /// <summary>
        /// Fade and solid materials; Awake copies all four into ObstructFader's static fields.
        /// </summary>
        public Material FadedMaterial;

        public Material FadedMaterialAboveAll;

        public Material SolidMaterialAboveAllFriendly;

        public Material SolidMaterialAboveAllHostile;

        /// <summary>
        /// Fog prefab instantiated by PlaceAlienFog; its name also identifies stale fog renderers
        /// in Init.
        /// </summary>
        public GameObject AlienGroundFog;

        /// <summary>
        /// Last eye, target and cursor positions seen by TriggerUpdate; they start at the zero
        /// vector, so the first check usually reports a change.
        /// </summary>
        private Vector3 _prevCamEye;

        private Vector3 _prevTarget;

        private Vector3 _prevCursor;

        private CameraManager _camera;

        /// <summary>
        /// Buildings found by Init, used when every building's floors are processed.
        /// </summary>
        private Transform[] _allBuildings;

        /// <summary>
        /// Transforms of fake parcels, also floor-hidden in Phoenix base maps.
        /// </summary>
        private Transform[] _allFakeParcels;

        /// <summary>
        /// Navigable root from TacticalMap; also the cached "no building" marker in each fader's
        /// Privates.Building.
        /// </summary>
        private Transform _navigable;

        /// <summary>
        /// Upper fog instance from PlaceAlienFog; Tick toggles it by camera height and hides it in
        /// planar scroll mode.
        /// </summary>
        private GameObject _alienFogCeiling;

        /// <summary>
        /// Map-kind flags set by Init from building names; caves and bases change how Tick hides
        /// walls and floors.
        /// </summary>
        private bool _isCave;

        private bool _isPhoenixBase;

        private bool _isScavenge;

        /// <summary>
        /// Whether the previous wall pass hid anything, so Tick notices a change back to nothing
        /// hidden.
        /// </summary>
        private bool _lastHiddenWalls;

        [ConsoleVariable(Alias = "map_obstructions_draw_boxes_on_registered_decors", Description = "Show decorations linked to nearby destructibles with AABB")]
        public static int DrawAABBOnRegDecors = 0;

        [ConsoleVariable(Alias = "map_obstructions_skip_walls_hiding", Description = "Don't hide walls when cursor is on top")]
        public static bool SkipWallsHiding = false;

        /// <summary>
        /// Read by HideUpperFloors: 0 uses building names, 1 and 2 or more force a mode, and 3 or
        /// more also hides without the faded shader.
        /// </summary>
        [ConsoleVariable(Alias = "map_obstructions_translucent", Description = "1: The floor immediately on top of the camera Y level is hidden. 2: The entire building is translucent above camera Y level. 3: Never fade out floors, always hidden.")]
        public static int BuildingTranslucent = 0;

        [ConsoleVariable(Alias = "map_obstructions_viz_groups_in_pp_base", Description = "Enable viz groups in Phoenix Point Base missions.")]
        public static bool EnableVizGroupsInPhoenixBases = false;

        [ConsoleVariable(Alias = "map_obstructions_hide_walls_at_center", Description = "Trace for faded-out walls at screen center in addition to the mouse cursor.")]
        public static bool HideWallsAtCenter = false;

        /// <summary>
        /// At -1, Init takes Unity's quality level instead.
        /// </summary>
        [ConsoleVariable(Alias = "map_obstructions_quality_level", Description = "Custom quality value (0-5) for the env props. Tweaks number of decorations.")]
        public static int QualityVar = -1;

        /// <summary>
        /// Defaults to true, so Tick processes every building rather than only those hit by rays.
        /// </summary>
        [ConsoleVariable(Alias = "map_obstructions_hide_all_floors", Description = "Hide the floors of all the buildings on the entire level, ignoring cursor/center hits.")]
        public static bool HideAllFloors = true;

        /// <summary>
        /// Buildings waiting for UpdateDirtyBuildings; filled by cached building lookups.
        /// </summary>
        private HashSet<Transform> _dirtyBuildings = new HashSet<Transform>();

        /// <summary>
        /// Faders hidden by this component, keyed by fader hash code, with the Time.time of their
        /// last hide; entries not refreshed in a frame are restored by ShowAllNotHiddenThisFrame.
        /// </summary>
        private readonly Dictionary<int, MapObstructions.TimeFaderPair> _hiddenObstructs = new Dictionary<int, MapObstructions.TimeFaderPair>();

        /// <summary>
        /// Zone renderers turned off by TryHideZonesInFirstPerson, to be turned back on later.
        /// </summary>
        private readonly List<Renderer> _hiddenRenderersDuringAiming = new List<Renderer>();

        /// <summary>
        /// Faction-material flag behind UseFactions; passed to HideWithSolidShader and
        /// UpdateReplacementMaterials.
        /// </summary>
        private static bool _useFactions = true;

        /// <summary>
        /// Renderer-hash to fader cache used by GetFaderComponent, shared by all instances and
        /// cleared in Init and Done; null values record renderers that got no fader.
        /// </summary>
        private static Dictionary<int, ObstructFader> _renderToFader = new Dictionary<int, ObstructFader>();

        /// <summary>
        /// A fader with the Time.time at which it was last hidden.
        /// </summary>
        private struct TimeFaderPair
        {
            public TimeFaderPair(float time, ObstructFader fader)
            {
                this.Time = time;
                this.Fader = fader;
            }

            public float Time;

            public ObstructFader Fader;
        }
    }
}
