namespace Base.Levels
{
    /// <summary>
    /// The parameters a level is started with, or the result it hands back when it finishes.
    /// </summary>
    public interface ILevelParams
    {
    }
}
