/*
 * Audio mixer channels, numbered 0 through 5 starting at Master.
 */
namespace Base.Audio
{
    public enum MixerKey
    {
        Master = 0,
        Music = 1,
        SFX = 2,
        Voices = 3,
        Environment = 4,
        UI = 5
    }
}
