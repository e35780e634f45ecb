using PhoenixPoint.Tactical.Entities;

namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
    /// <summary>
    /// Climbs onto a low object with a single sprint-style clip, alternating slots; every failure
    /// path ends in the running fallback.
    /// </summary>
    public class ClimbLowUpProcessor: ClimbPathProcessor
    {
        protected override bool Process(ref int segment)
        {
            if (!PathRequest.IsClimbUpLowObjectLink(segment))
                return false;

            UnityEngine.AnimationClip anim = _useAlternativeAnimSlot ? _clips.ClimbUpLowObstacleAlt : _clips.ClimbUpLowObstacle;
            if (PathRequest.NavigationSettings.AccountForAnimationOffsets)
            {
                if (anim == null)
                {
                    RegisterProblem(Actor.TacticalNav.TacticalNavDef, "Type: ClimbType.ClimbLowObstacle");
                    EmitClimbFallbackAndAdvance(ref segment);
                    return true;
                }
            }
            else
            {
                // Fallback: same as normal sprint
                EmitClimbFallbackAndAdvance(ref segment);
                return true;
            }
            // Animation is derived from SprintProcessor, for some reason it has an InitialPosition instead of Offset,
            // which moves the model back on export. Which means we can use TryFitCommonAnim
            bool fallback = false;
            SprintSegmentType animType = _useAlternativeAnimSlot ? SprintSegmentType.ClimbUpLowObjectAlt : SprintSegmentType.ClimbUpLowObject;
            if (TryFitCommonAnim(anim, Path[segment].Position, Path[segment + 1].Position, animType, segment))
            {
                // The slot toggles only when the clip was emitted, so a fallback keeps the same
                // slot for the next obstacle.
                _useAlternativeAnimSlot = !_useAlternativeAnimSlot;
                // Skip nav link (-1) and sprint point (-1), write down jump and move to next tile (+1)
                segment++;
            }
            else
            {
                fallback = true;
            }

            if (fallback)
            {
                EmitClimbFallbackAndAdvance(ref segment);
            }
            return true;
        }
    }

    /// <summary>
    /// Mirror of ClimbLowUpProcessor for stepping down from a low object.
    /// </summary>
    public class ClimbLowDownProcessor : ClimbPathProcessor
    {
        protected override bool Process(ref int segment)
        {
            // Read but not used.
            bool stopStart = Actor.TacticalNav.TacticalNavDef.StopStartRunOnJump;

            if (!PathRequest.IsClimbDownLowObjectLink(segment))
                return false;

            UnityEngine.AnimationClip anim = _useAlternativeAnimSlot ? _clips.ClimbDownLowObstacleAlt : _clips.ClimbDownLowObstacle;
            if (PathRequest.NavigationSettings.AccountForAnimationOffsets)
            {
                if (anim == null)
                {
                    RegisterProblem(Actor.TacticalNav.TacticalNavDef, "Type: ClimbType.ClimbLowObstacle");
                    EmitClimbFallbackAndAdvance(ref segment);
                    return true;
                }
            }
            else
            {
                // Fallback: same as normal sprint
                EmitClimbFallbackAndAdvance(ref segment);
                return true;
            }
            // Animation is derived from SprintProcessor, for some reason it has an InitialPosition instead of Offset,
            // which moves the model back on export. Which means we can use TryFitCommonAnim
            bool fallback = false;
            SprintSegmentType animType = _useAlternativeAnimSlot ? SprintSegmentType.ClimbDownLowObjectAlt : SprintSegmentType.ClimbDownLowObject;
            if (TryFitCommonAnim(anim, Path[segment].Position, Path[segment + 1].Position, animType, segment))
            {
                // The slot toggles only after a successful emit, as for climbing up.
                _useAlternativeAnimSlot = !_useAlternativeAnimSlot;
                // Skip nav link (-1) and sprint point (-1), write down jump and move to next tile (+1)
                segment++;
            }
            else
            {
                fallback = true;
            }

            if (fallback)
            {
                EmitClimbFallbackAndAdvance(ref segment);
            }
            return true;
        }
    }
}
