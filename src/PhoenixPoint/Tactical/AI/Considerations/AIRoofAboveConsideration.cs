/*
 * Returns 1 when blocking geometry sits above the target position and 0 otherwise, or the reverse
 * when the def sets InvertResult. A thin vertical box, RoofHeight tall, is placed just above the
 * position and cast in place against the blocking layers, so any overlap counts as a roof.
 */
using Base.AI;
using Base.AI.Defs;
using Base.Defs;
using Base.Levels;
using Base.Utils.Maths;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    [DefTarget(typeof(AIRoofAboveConsideration))]
    [CreateAssetMenu(fileName = "RoofAbove_AIConsiderationDef", menuName = "Defs/AI/Considerations/RoofAbove_AIConsiderationDef")]
    public class AIRoofAboveConsiderationDef : AIConsiderationDef
    {
        public bool InvertResult;
        public float RoofHeight = 2.4f;
    }

    public class AIRoofAboveConsideration : AIConsideration
    {
        /// <summary>
        /// One static cast is shared by every instance; Evaluate overwrites its box and ray on each
        /// call before casting.
        /// </summary>
        private static readonly PhysicsCast _roofCast = new PhysicsCast()
        {
            LayerMask = (int) UnityLayers.BlockingAll,
            SingleResult = false,
            MaxDistance = 0 // translation is applied to the origin
        };

        public new AIRoofAboveConsiderationDef Def => (AIRoofAboveConsiderationDef) BaseDef;

        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            var tac = (TacAITarget) target;
            // The centre is 0.1 plus half the height above the position, so with the default 2.4
            // the box spans from 0.1 to 2.5 above it and is 0.1 wide in x and z.
            var bounds = new Bounds(tac.Pos + Vector3.up * (0.1f + Def.RoofHeight / 2), new Vector3(0.1f, Def.RoofHeight, 0.1f));
            _roofCast.Box = new Box(new AABB(-bounds.extents, bounds.extents), Quaternion.identity);
            // A zero direction with MaxDistance 0 tests the box where it stands instead of
            // sweeping it.
            _roofCast.Ray = new Ray(bounds.center, Vector3.zero);
            _roofCast.Cast();
            var result = _roofCast.Results.Count > 0 ? 1f : 0f;
            if (Def.InvertResult)
            {
                result = result > 0 ? 0 : 1f;
            }

            return result;
        }
    }
}
