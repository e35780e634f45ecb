using System.Collections.Generic;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels.Nav
{
    /// <summary>
    /// The size and reach of a kind of agent: its radius and height, the steepest slope it walks
    /// and the highest step it climbs. Shapes are given relative to the point the agent stands on.
    /// </summary>
    public class NavSettings
    {
        public string Name;
        public float AgentRadius;
        public float AgentHeight;
        public float AgentMaxSlope;
        public float AgentClimb;

        /// <summary>
        /// Settings meet by their values: each level's nav mesh makes its own copy of an agent type's
        /// settings, and a def keeps the one it was first given.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is NavSettings other && Name == other.Name && AgentRadius == other.AgentRadius && AgentHeight == other.AgentHeight
                && AgentMaxSlope == other.AgentMaxSlope && AgentClimb == other.AgentClimb;
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Name, AgentRadius, AgentHeight, AgentMaxSlope, AgentClimb);
        }

        /// <summary>
        /// A capsule fits an agent at least as tall as it is wide; wider agents use the prism.
        /// </summary>
        public bool HasValidCapsule()
        {
            return AgentRadius > 0f && AgentHeight >= 2f * AgentRadius;
        }

        public Capsule GetCapsule()
        {
            return new Capsule(new Vector3(0f, AgentRadius, 0f), new Vector3(0f, AgentHeight - AgentRadius, 0f), AgentRadius);
        }

        /// <summary>
        /// The agent's volume as boxes, from the ground to its height.
        /// </summary>
        public List<Box> GetPrism()
        {
            return GetPrismFrom(0f);
        }

        /// <summary>
        /// The agent's volume, its round footprint cut into boxCount strips along z; each strip is
        /// as wide as the circle at its edge nearer the centre, so together they cover the circle.
        /// One strip is the whole square.
        /// </summary>
        public List<Box> GetPrism(int boxCount)
        {
            var boxes = new List<Box>();
            float stripDepth = 2f * AgentRadius / boxCount;
            for (int i = 0; i < boxCount; i++)
            {
                float zMin = -AgentRadius + i * stripDepth;
                float zMax = zMin + stripDepth;
                float nearestZ = zMin <= 0f && zMax >= 0f ? 0f : Mathf.Min(Mathf.Abs(zMin), Mathf.Abs(zMax));
                float halfWidth = Mathf.Sqrt(Mathf.Max(0f, AgentRadius * AgentRadius - nearestZ * nearestZ));
                var aabb = new AABB(new Vector3(-halfWidth, 0f, zMin), new Vector3(halfWidth, AgentHeight, zMax));
                boxes.Add(new Box(aabb, Quaternion.identity));
            }
            return boxes;
        }

        /// <summary>
        /// The agent's volume above the step it can climb.
        /// </summary>
        public List<Box> GetPrismLifted()
        {
            return GetPrismFrom(Mathf.Min(AgentClimb, AgentHeight));
        }

        private List<Box> GetPrismFrom(float bottom)
        {
            var aabb = new AABB(new Vector3(-AgentRadius, bottom, -AgentRadius), new Vector3(AgentRadius, AgentHeight, AgentRadius));
            return new List<Box> { new Box(aabb, Quaternion.identity) };
        }
    }
}
