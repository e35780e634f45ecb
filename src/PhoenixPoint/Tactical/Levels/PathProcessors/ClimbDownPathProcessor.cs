/*
 * Turns a climb-down nav link segment into climb path points. It confirms the segment is a
 * climb-down link and picks the downward clip sequence for the link's climb type. It reports a
 * sequence that lacks clips, then hands two anchors to the shared EmitClimb, which writes the
 * points and advances the segment by one.
 */
using System;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using Base.Levels.Nav;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
    public class ClimbDownPathProcessor : ClimbPathProcessor
    {
        protected override bool Process(ref int segment)
        {
            if (!PathRequest.IsClimbDownLink(segment))
                return false;

            Vector3 p0 = Path[segment].Position;
            Vector3 p1 = Path[segment + 1].Position;
            // Both anchors take p1's x and z; anchor0 keeps the start height and anchor1 the end
            // height, and no planar offset pulls them back, unlike the climb-up case.
            Vector3 anchor0 = new Vector3(p1.x, p0.y, p1.z);
            Vector3 anchor1 = new Vector3(p1.x, p1.y, p1.z);
            ClimbType type = GetClimbType(segment);
            ClipSequence anims = GetClimbAnimSequence(false, type);
            if (anims != null && !anims.HasAllAnimations)
            {
                RegisterProblem(Actor.TacticalNav.TacticalNavDef, $"Type: {type}");
            }      
            float planarOffset = 0.0f;
            EmitClimb(anchor0, anchor1, planarOffset, anims, "ClimbDown", type, ref segment);
            return true;
        }

    }
}
