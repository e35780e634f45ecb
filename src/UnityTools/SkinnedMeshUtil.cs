/*
 * Sets a SkinnedMeshRenderer's localBounds to a cube sized from bone chain lengths. BoneNode
 * builds a tree from rootBone, collapsing each single-child chain into one summed length. Evaluate
 * returns the longest root-to-leaf path. The cube's extents are that length plus a margin, which
 * defaults to the largest axis of the shared mesh's bounds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UnityTools
{
    public static class SkinnedMeshUtil
    {
        public static void FixLocalBounds(SkinnedMeshRenderer target, float? error = null)
        {
            var root = new BoneNode(target.rootBone);

            var mod = target.sharedMesh.bounds.size;
            var e = error ?? Mathf.Max(mod.x, mod.y, mod.z);

            // The center stays at zero and all three extents are equal; a path of 1.5 with a
            // margin of 2 gives extents of 3.5 each, a box 7 units wide.
            target.localBounds = new Bounds
            {
                extents = Vector3.one * (root.Evaluate() + e)
            };
        }

        private class BoneNode
        {
            public List<BoneNode> Children = new List<BoneNode>();

            private float _magnitude;

            public BoneNode(Transform root, float initialMagnitude = 0f)
            {
                var current = root;
                _magnitude = initialMagnitude;

                // Walks down while there is exactly one child, adding each child's local offset
                // length; the walk stops at a leaf or at a branch.
                while (current.childCount == 1)
                {
                    current = current.GetChild(0);
                    _magnitude += current.localPosition.magnitude;
                }

                if (current.childCount > 1)
                {
                    foreach (Transform tran in current)
                    {
                        // Each branch child starts its own node with its offset from the branch
                        // point.
                        Children.Add(new BoneNode(tran, tran.localPosition.magnitude));
                    }
                }
            }

            public float Evaluate()
            {
                float highest = 0;
                foreach (var child in Children)
                {
                    var clean = child.Evaluate();
                    if (clean > highest)
                        highest = clean;
                }
                // Returns this chain's length plus the longest path among its children, or just
                // its own length at a leaf.
                return _magnitude + highest;
            }
        }
    }

}
