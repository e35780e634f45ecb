/*
 * Captures the local position and rotation of a transform hierarchy into a named tree, and writes
 * it back by matching child names.
 */
using System.Collections.Generic;
using Base.Serialization.General;

namespace Base.Utils
{
    [SerializeType(
         SerializeMembersByDefault = SerializeMembersType.SerializeOwn,
         Embedded = true)]
    public class PoseTransform
    {
        public string Name;
        public UnityEngine.Vector3 Position;
        public UnityEngine.Quaternion Rotation;
        public List<PoseTransform> Children;

        public static PoseTransform Record(
            UnityEngine.Transform root,
            System.Func<UnityEngine.Transform, bool> predicate)
        {
            // A rejected transform drops its whole subtree, since its children are never visited.
            if (!predicate(root)) return null;
            var pose = new PoseTransform
            {
                Name = root.name,
                Position = root.localPosition,
                Rotation = root.localRotation,
            };
            for (var i = 0; i < root.childCount; i++)
            {
                var child = Record(root.GetChild(i), predicate);
                if (child != null)
                {
                    // Children stays null for leaves, which Apply treats as nothing to descend
                    // into.
                    if (pose.Children == null) pose.Children = new List<PoseTransform>();
                    pose.Children.Add(child);
                }
            }
            return pose;
        }
 
        public static void Apply(UnityEngine.Transform root, PoseTransform pose)
        {
            if (root == null || pose == null) return;
            root.localPosition = pose.Position;
            root.localRotation = pose.Rotation;
            if (pose.Children == null) return;
            foreach (var childPose in pose.Children)
            {
                // Find matches by name, so with several same-named children only one receives the
                // pose; an unmatched name gives null and is skipped.
                Apply(root.Find(childPose.Name), childPose);
            }
        }
    }
}
