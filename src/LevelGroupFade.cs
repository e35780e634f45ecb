/// <summary>
/// Fade modes for level groups, with Invalid as the zero value.
/// </summary>
public enum LevelGroupFade
{
    Invalid = 0,
    None = 1,
    OnlyWhenImmediatelyAbove = 2,
    Always = 3
}
