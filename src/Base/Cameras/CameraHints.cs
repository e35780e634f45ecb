/*
 * Enumerations for director hints, camera hints and which transform director parameters use. Each
 * member has an explicit integer value, so these values stay the same if members are reordered.
 */
namespace Base.Cameras
{
    public enum CameraDirectorHint
    {
        Shoot = 0,
        /// <summary>
        /// Value 1 is skipped, so casting 1 to CameraDirectorHint gives no named member.
        /// </summary>
        ProjectileFired = 2,
        Aim = 3,
        ManualAim = 4,
        Die = 5,
        AbilityActivated = 6,
        EnterPlay = 7,
        ActorReveal = 8,
        FocusBodypart = 9,
        GeoscapeFocus = 10,
        GeoscapeSoldierEdit = 11,
        AnimationEvent = 12
    }

    public enum CameraHint
    {
        SwitchCamera = 0,
        SwitchPreviousCamera = 1,
        PointOfInterest = 2,
        Bounds = 3,
        ChaseTarget = 4,
        ChaseGeoTarget = 5,
        Orbit = 6,
        Transform = 7,
        Rotate = 8,
        OrientTowardsPosition = 9,
        FieldOfView = 10,
        FocusOnShootTarget = 11,
        LeaveShootTarget = 12,
        FloorHeight = 13,
        ContextualMenu = 14
    }

    public enum DirectorParamsTransform
    {
        /// <summary>
        /// None is 0, so a default DirectorParamsTransform means no transform.
        /// </summary>
        None = 0,
        Origin = 1,
        Target = 2
    }
}
