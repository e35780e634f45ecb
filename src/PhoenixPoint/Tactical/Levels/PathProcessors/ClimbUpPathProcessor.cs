/*
 * Turns a climb-up nav link segment into climb path points. It checks the link kind and picks the
 * upward clip sequence for the link's climb type. It reports an incomplete sequence, then passes
 * two anchors to the shared EmitClimb, which writes the points and advances the segment by one.
 */
using System;
using Base.Utils.Maths;
using Base.Levels.Nav;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Common;
using PhoenixPoint.Common.Core;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
    public class ClimbUpPathProcessor : ClimbPathProcessor
    {
        protected override bool Process(ref int segment)
        {
            if (!PathRequest.IsClimbUpLink(segment))
                return false;

            Vector3 p0 = Path[segment].Position;
            Vector3 p1 = Path[segment + 1].Position;
            // Both anchors keep p0's x and z, rising from the start height to p1's height. The
            // def's ClimbUpAnimOffset then pulls them back against the facing before the clips are
            // placed.
            Vector3 anchor0 = new Vector3(p0.x, p0.y, p0.z);
            Vector3 anchor1 = new Vector3(p0.x, p1.y, p0.z);
            ClimbType type = GetClimbType(segment);
            ClipSequence anims = GetClimbAnimSequence(true, type);
            if (anims != null && !anims.HasAllAnimations)
            {
                RegisterProblem(Actor.TacticalNav.TacticalNavDef, $"Type: {type}");
            }          
            float planarOffset = Actor.TacticalNav.TacticalNavDef.ClimbUpAnimOffset;
            EmitClimb(anchor0, anchor1, planarOffset, anims, "ClimbUp", type, ref segment);
            return true;
        }
    }
}
