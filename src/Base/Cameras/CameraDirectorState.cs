/*
 * An ordered list of hint and params pairs used like a stack. Push appends, and Pop removes the
 * newest entry for a hint, so the same hint can appear more than once and its entries are removed
 * newest first. GetParams looks up params by hint priority, and ClearUnmanagedParams removes
 * entries flagged as unmanaged that a node does not use.
 */
using System.Collections.Generic;
using System.Linq;

namespace Base.Cameras
{
    public class CameraDirectorState
    {
        public readonly List<CameraDirectorStateItem> StateItems = new();

        public struct CameraDirectorStateItem
        {
            public CameraDirectorHint Hint;
            public CameraDirectorParams Params;

            public override string ToString()
            {
                return $"<{Hint.ToString()}, {Params?.GetType().Name}: ({Params})>";
            }
        }


        public void PopStateItem(System.Predicate<CameraDirectorStateItem> predicate)
        {
            var index = StateItems.FindLastIndex(predicate);
            if (index >= 0)
                StateItems.RemoveAt(index);
        }


        /// <summary>
        /// With no hints, this returns the params of the last entry, or null if the list is empty.
        /// Otherwise each hint is tried in order, and a missing hint yields a default item with
        /// null params, so the search moves on. For example, priorities (A, B) with only B present
        /// return B's newest params.
        /// </summary>
        public CameraDirectorParams GetParams(params CameraDirectorHint[] hintPriority)
        {
            if (hintPriority.Length == 0)
                return StateItems.LastOrDefault().Params;

            CameraDirectorParams ret = null;
            foreach (var hint in hintPriority)
            {
                ret = StateItems.FindLast(item => item.Hint == hint).Params;
                if (ret != null) break;
            }

            return ret;
        }

        public bool Contains(CameraDirectorHint hint)
        {
            foreach (var stateItem in StateItems)
                if (stateItem.Hint == hint)
                    return true;

            return false;
        }

        public void Push(CameraDirectorHint hint, CameraDirectorParams param)
        {
            StateItems.Add(new CameraDirectorStateItem { Hint = hint, Params = param});
        }

        public void Pop(CameraDirectorHint hint)
        {
            var index = StateItems.FindLastIndex(item => item.Hint == hint);
            if (index >= 0)
                StateItems.RemoveAt(index);
        }

        public void ClearUnmanagedParams(params CameraDirectorHint[] used)
        {
            // Entries without params, entries not flagged as unmanaged, and entries whose hint is
            // in used are kept.
            StateItems.RemoveWhere(item => item.Params != null && item.Params.Unmanaged && !used.Contains(item.Hint));
        }

        public override string ToString()
        {
            // Produces a bracketed, comma-separated list of the entries, or "[]" when the list is
            // empty.
            if (StateItems.Count == 0)
                return "[]";
            var ret = "[" + StateItems[0];
            
            for (int i = 1; i < StateItems.Count; i++)
                ret += ", " + StateItems[i];

            ret += "]";

            return ret;
        }
    }

}
