/*
 * Keeps a per-scene serialized list that pairs SceneObjectId values with game objects, plus two
 * dictionaries mapping an id or an object to its list index. The list holds the data.
 * RebuildIndices sorts it by id and regenerates both dictionaries, so every method that changes
 * the list rebuilds afterwards, and stored indices stay valid only until then. A scene's component
 * is found through a game object carrying the SceneObjectIds tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Utils.Dbg;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Base.Levels.SceneObjectIds
{
    [Serializable]
    public struct IdToObjectMapping : IComparable<IdToObjectMapping>
    {
        public SceneObjectId Id;
        public GameObject Object;

        /// <summary>
        /// Orders mappings by Id only, which is the order RebuildIndices sorts into.
        /// </summary>
        public int CompareTo(IdToObjectMapping other)
        {
            return Id.CompareTo(other.Id);
        }
    }

    public class SceneObjectIdsComponent : MonoBehaviour
    {
        /// <summary>
        /// Tag that marks the game object holding a scene's component.
        /// </summary>
        private const string Tag = "SceneObjectIds";
        public List<IdToObjectMapping> IdToObjectMappings = new List<IdToObjectMapping>();
        private readonly Dictionary<SceneObjectId, int> _idToMappingIndex = new Dictionary<SceneObjectId, int>();
        private readonly Dictionary<GameObject, int> _gameObjectToMappingIndex = new Dictionary<GameObject, int>();

        public void Awake()
        {
            // The dictionaries are not serialized, so they are rebuilt on load, and entries whose
            // object is missing are dropped.
            RebuildIndices(true);
        }

        public void MergeWith(SceneObjectIdsComponent other, SceneObjectId mergeId = default)
        {
            foreach (var mapping in other.IdToObjectMappings)
            {
                // Ids from other are combined with mergeId when it is valid. An invalid or
                // already-used result is replaced with fresh ids until one is free.
                var combinedId = mergeId.IsValid ? mergeId.CombineWith(mapping.Id) : mapping.Id;
                while (!combinedId.IsValid || _idToMappingIndex.ContainsKey(combinedId))
                {
                    combinedId = SceneObjectId.CreateNew();
                    Diag.LogMessage($"Created SceneObjectId for object {mapping.Object}: {combinedId}");
                }

                // Placeholder entry, so later mappings in this same merge see the id as taken; the
                // real indices come from the rebuild below.
                _idToMappingIndex[combinedId] = 0;
                IdToObjectMappings.Add(new IdToObjectMapping { Id = combinedId, Object = mapping.Object });
            }

            RebuildIndices(true);
        }

        public static SceneObjectIdsComponent GetForScene(Scene scene, bool canBeMissing = false)
        {
            // Takes the first tagged object that belongs to this scene.
            var idsObject = GameObject.FindGameObjectsWithTag(Tag).FirstOrDefault(h => h.scene == scene);
            if (idsObject == null)
            {
                if (canBeMissing)
                    return null;
                throw new InvalidOperationException("Missing SceneObjectIds game object in scene " + scene.path);
            }

            var idsComponent = idsObject.GetComponent<SceneObjectIdsComponent>();
            // With canBeMissing, a missing component returns null instead of throwing.
            if (idsComponent == null && !canBeMissing)
                throw new InvalidOperationException("Missing SceneObjectIdsComponent from " + idsObject.name + " game object");
            return idsComponent;
        }

        public static SceneObjectId CreateIdForObject(GameObject go, SceneObjectId id = default)
        {
            var forScene = GetForScene(go.scene);
            // An object that is already mapped keeps its existing id.
            if (forScene._gameObjectToMappingIndex.TryGetValue(go, out var index))
                return forScene.IdToObjectMappings[index].Id;
            // The given id is used unless it is invalid or taken; otherwise new ids are generated
            // until one is free.
            while (!id.IsValid || forScene._idToMappingIndex.ContainsKey(id))
                id = SceneObjectId.CreateNew();

            forScene.IdToObjectMappings.Add(new IdToObjectMapping { Id = id, Object = go });
            // Rebuilds without the missing-object check, so no entry is dropped here.
            forScene.RebuildIndices(false);
            return id;
        }

        public GameObject GetObjectById(SceneObjectId id, bool canBeMissing = false)
        {
            if (_idToMappingIndex.TryGetValue(id, out var index))
                return IdToObjectMappings[index].Object;
            if (canBeMissing)
                return null;
            throw new KeyNotFoundException($"Cannot find object with id {id}");
        }

        public static GameObject GetObjectById(SceneObjectId id, Scene scene, bool canBeMissing = false)
        {
            return GetForScene(scene)
                .GetObjectById(id, canBeMissing);
        }

        public SceneObjectId GetIdInScene(GameObject go)
        {
            return _gameObjectToMappingIndex.TryGetValue(go, out var index) ? IdToObjectMappings[index].Id : SceneObjectId.Invalid;
        }

        public void RemoveObjects(IEnumerable<GameObject> objects)
        {
            if (!Application.isPlaying)
                throw new InvalidOperationException($"{nameof(RemoveObjects)} should only be called in play mode");

            foreach (var go in objects)
            {
                // Matched entries are blanked to null first, so the removal pass below can find
                // them.
                if (_gameObjectToMappingIndex.TryGetValue(go, out var index))
                    IdToObjectMappings[index] = new IdToObjectMapping { Object = null };
            }

            var mappingIndex = 0;
            var count = IdToObjectMappings.Count;
            // Swap-remove: a null entry is overwritten by the last entry and the last slot is
            // removed. The index does not advance, so the moved entry is checked too. Example: for
            // [A,null,C,null], index 1 first takes the trailing null and then C, leaving [A,C].
            // Any entry whose object already compares equal to null is also removed, without the
            // warning RebuildIndices would log. The rebuild's sort restores the order.
            while (mappingIndex < count)
            {
                if (IdToObjectMappings[mappingIndex].Object == null)
                {
                    IdToObjectMappings[mappingIndex] = IdToObjectMappings[count - 1];
                    IdToObjectMappings.RemoveAt(count - 1);
                    --count;
                }
                else
                    mappingIndex++;
            }

            RebuildIndices(true);
        }

        public static SceneObjectId GetIdInScene(GameObject go, Scene scene, bool canBeMissing = false)
        {
            var forScene = GetForScene(scene, canBeMissing);
            // Without a component, which is allowed only with canBeMissing, the result is Invalid.
            return !(forScene == null) ? forScene.GetIdInScene(go) : SceneObjectId.Invalid;
        }

        private void RebuildIndices(bool checkForMissingObjects)
        {
            _idToMappingIndex.Clear();
            _gameObjectToMappingIndex.Clear();
            IdToObjectMappings.Sort();
            var index = 0;
            while (index < IdToObjectMappings.Count)
            {
                // Entries with missing objects are dropped with a warning, and the index does not
                // advance because RemoveAt shifts the next entry into place.
                if (checkForMissingObjects && IdToObjectMappings[index].Object == null)
                {
                    Debug.LogWarning($"SceneObjectIds contains ID {IdToObjectMappings[index].Id} for a missing object");
                    IdToObjectMappings.RemoveAt(index);
                }
                else
                {
                    _idToMappingIndex[IdToObjectMappings[index].Id] = index;
                    _gameObjectToMappingIndex[IdToObjectMappings[index].Object] = index;
                    ++index;
                }
            }
        }
    }
}
