/*
 * Names three tactical voxel sound events: one start event and two stop variants.
 */
namespace PhoenixPoint.Common.Wwise
{
    public enum TacticalVoxelSoundEvent
    {
        Start,
        Stop_FadeOut,
        Stop_Special
    }
}
