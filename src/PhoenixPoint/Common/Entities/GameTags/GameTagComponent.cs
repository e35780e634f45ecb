/*
 * Attaches a tag list to a Unity object and exposes it through IGameTagsProvider, so filters and
 * contexts can read the object's tags. Editor validation logs an error for null entries and for
 * repeated tags. CheckForDuplicates is a separate check that warns when the same object holds more
 * than one of these components.
 */
using UnityEngine;
using Base;
using System.Linq;
using System;

namespace PhoenixPoint.Common.Entities.GameTags
{
    /// <summary>
    /// Used to add a list of tags to a GameObject.
    /// 
    /// It is recommended to only have a single GameTagComponent per GameObject.
    /// </summary>
    public class GameTagComponent : MonoBehaviour, IGameTagsProvider
    {
        public GameTagsList Tags;

        public GameTagsList GameTags => Tags;

        public void OnValidate()
        {
            // With no list assigned there is nothing to inspect, so validation stops without
            // logging.
            if (Tags == null)
            {
                return;
            }

            if (Tags.Any(t => t == null))
            {
                Debug.LogError($"{name} has missing tag in its GameTagComponent. Scene: {gameObject.scene.path}. Path: {UnityUtil.GetFindPath(null, transform)}", this);
            }

            // Nulls are dropped first so an entry reported as missing is not also counted as a
            // duplicate; for [A, null, A], A groups with count 2 and the error is logged once.
            if (Tags.Where(a => a != null).GroupBy(a => a).Where(c => c.Count() > 1).Any())
            {
                Debug.LogError($"{name} has some duplicating tags. Scene: {gameObject.scene.path}. Path: {UnityUtil.GetFindPath(null, transform)}", this);
            }
        }

        public bool CheckForDuplicates()
        {
            // Returns true and warns only when sibling components of this type exist on the same
            // object; a lone component returns false.
            if (GetComponents<GameTagComponent>().Length > 1)
            {
                Debug.LogWarning($"{name} has more than one GameTagComponent. Scene: {gameObject.scene.path}. Path: {UnityUtil.GetFindPath(null, transform)}", this);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
