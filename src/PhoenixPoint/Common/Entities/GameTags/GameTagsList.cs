using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTags
{
    [Serializable]
    public partial class GameTagsList<TGameTag> : IEnumerable<TGameTag>, ICollection<TGameTag> where TGameTag : GameTagDef
    {
        /// <summary>
        /// Insertion order is kept; SequenceEqual and the indexer depend on it, and ToString lists
        /// tags in this order.
        /// </summary>
        [SerializeField] private List<TGameTag> _tags = new List<TGameTag>();

        /// <summary>
        /// Raised once per public mutating call, so a range add or merge notifies listeners only
        /// once.
        /// </summary>
        public event Action Changed;

        public bool IsReadOnly => false;

        public GameTagsList()
        {
        }

        public GameTagsList(IEnumerable<TGameTag> initialTags)
        {
            AddRange(initialTags);
        }

        public void CopyTo(TGameTag[] array, int arrayIndex)
        {
            _tags.CopyTo(array, arrayIndex);
        }

        public void Add(TGameTag tag)
        {
            Add(tag, GameTagAddMode.ErrorOnExistingExclusive);
        }

        /// <summary>
        /// The mode decides what happens when a tag clashes with one already present; it is passed
        /// through to AddImpl unchanged.
        /// </summary>
        public void Add(TGameTag tag, GameTagAddMode mode = GameTagAddMode.ErrorOnExistingExclusive)
        {
            AddImpl(tag, mode: mode);
            Changed?.Invoke();
        }

        public void AddRange(IEnumerable<TGameTag> e, GameTagAddMode mode = GameTagAddMode.ErrorOnExistingExclusive)
        {
            // An empty sequence returns before Changed is raised. The sequence is enumerated
            // twice, once by Any and once by the loop.
            if (!e.Any()) return;

            foreach (var tag in e)
                AddImpl(tag, mode: mode);

            Changed?.Invoke();
        }

        /// <summary>
        /// "Completely" adds a tag, by also removing any incompatible tag
        /// </summary>
        /// <param name="tag">New tag to be added</param>
        public void Merge(TGameTag tag, GameTagAddMode mode = GameTagAddMode.ErrorOnExistingExclusive)
        {
            MergeImpl(tag, mode);
            Changed?.Invoke();
        }

        /// <see cref="Merge"/>
        public void MergeRange(IEnumerable<TGameTag> e, GameTagAddMode mode = GameTagAddMode.ErrorOnExistingExclusive)
        {
            // Same early return as AddRange, so an empty range raises no Changed event.
            if (!e.Any()) return;

            foreach (var tag in e)
                MergeImpl(tag, mode);

            Changed?.Invoke();
        }

        /// <summary>
        /// Removes all other tags, then <see cref="Merge"/>
        /// </summary>
        /// <param name="tag">New tag to be added</param>
        public void Replace(TGameTag tag)
        {
            // Clears without raising Changed; the Merge call raises it once. Replacing with the
            // same single tag still raises it.
            _tags.Clear();
            Merge(tag);
        }

        /// <summary>
        /// Removes all other tags, then <see cref="MergeRange"/>
        /// </summary>
        public void ReplaceRange(IEnumerable<TGameTag> e)
        {
            // If e is empty, MergeRange would return early without raising Changed, so it is
            // raised here for the cleared list instead.
            _tags.Clear();
            if (e.Any()) MergeRange(e);
            else Changed?.Invoke();
        }

        /// <summary>
        /// A tag already present is not added twice. A tag of a mutually exclusive type that meets
        /// another tag of its type is refused with an error, or, with ReplaceExistingExclusive,
        /// takes the other's place.
        /// </summary>
        private void AddImpl(TGameTag tag, GameTagAddMode mode)
        {
            if (tag == null || _tags.Contains(tag))
                return;

            var existingExclusive = FindIncompatibleTags(tag).ToList();
            if (existingExclusive.Count > 0)
            {
                if (mode == GameTagAddMode.ErrorOnExistingExclusive)
                {
                    Debug.LogError($"Cannot add tag {tag.name}: it excludes {string.Join(", ", existingExclusive.Select(t => t.name))} already in {this}");
                    return;
                }

                foreach (var existing in existingExclusive)
                    _tags.Remove(existing);
            }

            _tags.Add(tag);
        }

        /// <summary>
        /// Removes the tags the new one excludes, then adds it.
        /// </summary>
        private void MergeImpl(TGameTag tag, GameTagAddMode mode)
        {
            if (tag == null)
                return;

            foreach (var incompatible in FindIncompatibleTags(tag).ToList())
                _tags.Remove(incompatible);

            AddImpl(tag, mode);
        }

        /// <summary>
        /// Other tags of the same type, when that type is mutually exclusive.
        /// </summary>
        private IEnumerable<TGameTag> FindIncompatibleTags(TGameTag tag)
        {
            var type = tag.GetType();
            if (!MutuallyExclusiveGameTagAttribute.IsMutuallyExclusive(type))
                return Enumerable.Empty<TGameTag>();

            return _tags.Where(t => t != tag && t.GetType() == type);
        }

        /// <summary>
        /// Only checks for an exact duplicate, not mutual exclusivity with other tags present.
        /// </summary>
        public bool CanAdd(TGameTag tag)
        {
            return !_tags.Contains(tag);
        }

        /// <summary>
        /// Returns the backing list itself, so any change made through it skips the Changed event.
        /// </summary>
        public List<TGameTag> GetRawTags()
        {
            // DANGER: DO NOT MUTATE THE ARRAY 
            return _tags;
        }

        /// <summary>
        /// Matches subclasses too, because IsInstanceOfType is true for derived types.
        /// </summary>
        public IEnumerable<TGameTag> FindTagsOfType(Type t)
        {
            // faster than LINQ
            foreach (var tag in _tags)
                if (t.IsInstanceOfType(tag))
                    yield return tag;
        }

        public T FirstOrDefault<T>() where T : GameTagDef => FindTagsOfType<T>().FirstOrDefault();

        public IEnumerable<T> FindTagsOfType<T>() where T : GameTagDef
        {
            return FindTagsOfType(typeof(T)).Cast<T>();
        }

        /// <summary>
        /// Order-sensitive comparison by reference: [A,B] and [B,A] are not equal.
        /// </summary>
        public bool SequenceEqual(GameTagsList<TGameTag> other)
        {
            if (other._tags.Count != _tags.Count) return false;
            for (int i = 0; i < Count; i++)
            {
                var t1 = _tags[i];
                var t2 = other._tags[i];
                if (t1 != t2) return false;
            }

            return true;
        }

        public int IndexOf(TGameTag tag)
        {
            return _tags.IndexOf(tag);
        }

        public bool Contains(TGameTag tag)
        {
            return _tags.Contains(tag);
        }

        public bool Remove(TGameTag tag)
        {
            // Changed is raised even when the tag was not present and false is returned.
            var ret = _tags.Remove(tag);
            Changed?.Invoke();
            return ret;
        }

        public void RemoveAt(int index)
        {
            _tags.RemoveAt(index);
            Changed?.Invoke();
        }

        public void Clear()
        {
            _tags.Clear();
            Changed?.Invoke();
        }
        
        public TGameTag this[int key] => _tags[key];

        public int Count => _tags.Count;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("[");

            foreach (var tag in _tags)
                sb.Append(tag.name).Append(" ");

            // Drops the trailing space, so two tags print as "[A B]"; an empty list prints "[]".
            if (_tags.Count > 0)
                sb.Remove(sb.Length - 1, 1);

            sb.Append("]");

            return sb.ToString();
        }

        #region IGameTagList

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<TGameTag> GetEnumerator()
        {
            return _tags.GetEnumerator();
        }

        #endregion
    }

    [Serializable]
    public class GameTagsList : GameTagsList<GameTagDef>
    {
        public GameTagsList()
        {
        }

        public GameTagsList(IEnumerable<GameTagDef> initialTags) : base(initialTags)
        {
        }
    }
}
