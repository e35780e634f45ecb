// Stand-in of the Unity engine's batched physics queries (RaycastCommand, SpherecastCommand, CapsulecastCommand, BoxcastCommand):
// scheduled, each command is cast at once through Physics (its hits nearest first in its slot of maxHits results, one for
// the shape casts; a slot's unused results stay empty). A SpherecastCommand keeps no parameters, so it hits nothing.
using Unity.Collections;
using Unity.Jobs;

namespace UnityEngine
{
    public struct RaycastCommand
    {
        public RaycastCommand(Vector3 from, Vector3 direction, float distance = float.MaxValue, int layerMask = Physics.DefaultRaycastLayers, int maxHits = 1)
        {
            this.from = from;
            this.direction = direction;
            this.distance = distance;
            this.layerMask = layerMask;
            this.maxHits = maxHits;
        }

        public Vector3 from { get; set; }
        public Vector3 direction { get; set; }
        public float distance { get; set; }
        public int layerMask { get; set; }
        public int maxHits { get; set; }

        /// <summary>
        /// This returns a default handle after casting every command at once, ignoring
        /// minCommandsPerJob and dependsOn. Unity instead schedules a job that runs after
        /// dependsOn, and its results may be read only once the returned handle is completed.
        /// </summary>
        public static JobHandle ScheduleBatch(NativeArray<RaycastCommand> commands, NativeArray<RaycastHit> results, int minCommandsPerJob, JobHandle dependsOn = default) => CastBatch.Run(commands.Length, results, i => commands[i].maxHits, i => Physics.Cast(Shape.Point(D3.From(commands[i].from), 0), commands[i].direction, commands[i].distance, commands[i].layerMask, QueryTriggerInteraction.UseGlobal, false));
    }

    public struct SpherecastCommand
    {
        public static JobHandle ScheduleBatch(NativeArray<SpherecastCommand> commands, NativeArray<RaycastHit> results, int minCommandsPerJob, JobHandle dependsOn = default) => CastBatch.Run(0, results, null, null);
    }

    public struct CapsulecastCommand
    {
        public CapsulecastCommand(Vector3 p1, Vector3 p2, float radius, Vector3 direction, float distance = float.MaxValue, int layerMask = Physics.DefaultRaycastLayers)
        {
            point1 = p1;
            point2 = p2;
            this.radius = radius;
            this.direction = direction;
            this.distance = distance;
            this.layerMask = layerMask;
        }

        public Vector3 point1 { get; set; }
        public Vector3 point2 { get; set; }
        public float radius { get; set; }
        public Vector3 direction { get; set; }
        public float distance { get; set; }
        public int layerMask { get; set; }

        public static JobHandle ScheduleBatch(NativeArray<CapsulecastCommand> commands, NativeArray<RaycastHit> results, int minCommandsPerJob, JobHandle dependsOn = default) =>
            CastBatch.Run(commands.Length, results, i => 1, i => Physics.Cast(Shape.Segment(D3.From(commands[i].point1), D3.From(commands[i].point2), commands[i].radius), commands[i].direction, commands[i].distance, commands[i].layerMask, QueryTriggerInteraction.UseGlobal, false));
    }

    public struct BoxcastCommand
    {
        public BoxcastCommand(Vector3 center, Vector3 halfExtents, Quaternion orientation, Vector3 direction, float distance = float.MaxValue, int layerMask = Physics.DefaultRaycastLayers)
        {
            this.center = center;
            this.halfExtents = halfExtents;
            this.orientation = orientation;
            this.direction = direction;
            this.distance = distance;
            this.layerMask = layerMask;
        }

        public Vector3 center { get; set; }
        public Vector3 halfExtents { get; set; }
        public Quaternion orientation { get; set; }
        public Vector3 direction { get; set; }
        public float distance { get; set; }
        public int layerMask { get; set; }

        public static JobHandle ScheduleBatch(NativeArray<BoxcastCommand> commands, NativeArray<RaycastHit> results, int minCommandsPerJob, JobHandle dependsOn = default) =>
            CastBatch.Run(commands.Length, results, i => 1, i => Physics.Cast(Shape.Box(commands[i].center, commands[i].halfExtents, commands[i].orientation), commands[i].direction, commands[i].distance, commands[i].layerMask, QueryTriggerInteraction.UseGlobal, false));
    }

    internal static class CastBatch
    {
        /// <summary>Casts each of count commands into its slot of results (maxHits of it, at least one), nearest hits first.</summary>
        internal static JobHandle Run(int count, NativeArray<RaycastHit> results, System.Func<int, int> maxHits, System.Func<int, System.Collections.Generic.List<RaycastHit>> cast)
        {
            for (int i = 0; i < results.Length; i++) results[i] = default;
            int start = 0;
            for (int i = 0; i < count && start < results.Length; i++)
            {
                int slot = System.Math.Max(1, maxHits(i));
                System.Collections.Generic.List<RaycastHit> hits = cast(i);
                for (int h = 0; h < hits.Count && h < slot && start + h < results.Length; h++) results[start + h] = hits[h];
                start += slot;
            }
            return default;
        }
    }
}
