using System.Collections.Generic;
using System.Linq;
using Base.Build;
using UnityEngine;

namespace Base.Levels.Nav
{
    /// <summary>
    /// Nav data saved with a scene stays valid only while the level it was generated from is
    /// unchanged: it carries a checksum of the navigable objects inside the level bounds and of the
    /// data format, and data whose checksum no longer matches is dropped.
    /// </summary>
    public static class NavMeshSceneDataHelper
    {
        /// <summary>
        /// Returns the stored nav data that still matches the level and removes the rest; crc
        /// receives the level's current checksum, to stamp newly generated data with.
        /// </summary>
        public static IEnumerable<NavMeshSceneData> GetSceneDataAndRemoveObsolete(this SceneDataComponent sceneData, BaseMap map, Transform root, Bounds bounds, ref uint crc)
        {
            uint current = ComputeCrc(root, bounds);
            crc = current;
            List<NavMeshSceneData> stored = sceneData.GetSceneData<NavMeshSceneData>().ToList();
            List<NavMeshSceneData> obsolete = stored.Where(d => d.Crc32 != current).ToList();
            sceneData.RemoveSceneData(obsolete.Cast<SceneData>());
            return stored.Except(obsolete).ToList();
        }

        /// <summary>
        /// Stores newly generated nav data in place of the old data of the same kinds.
        /// </summary>
        public static void ReplaceSceneData(SceneDataComponent sceneData, List<NavMeshSceneData> generated, uint crc)
        {
            foreach (NavMeshSceneData data in generated)
            {
                data.Crc32 = crc;
            }
            sceneData.ReplaceSceneData(generated.Cast<SceneData>().ToList());
        }

        /// <summary>
        /// FNV-1a over the format version and the name, position, rotation and scale of every
        /// object under root whose position lies inside bounds.
        /// </summary>
        private static uint ComputeCrc(Transform root, Bounds bounds)
        {
            uint hash = 2166136261;
            void Add(string text)
            {
                foreach (char c in text)
                {
                    hash = (hash ^ c) * 16777619;
                }
            }
            Add(NavMeshSceneData.FormatVersion.ToString());
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true).Where(t => bounds.Contains(t.position)))
            {
                Add(t.name);
                Add(t.position.ToString("F3"));
                Add(t.rotation.eulerAngles.ToString("F3"));
                Add(t.lossyScale.ToString("F3"));
            }
            return hash;
        }
    }
}
