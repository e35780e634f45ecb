using Base.Serialization.General;

namespace Base.Levels
{
    /// <summary>
    /// The parameters a level is started with, or the result it hands back when it finishes.
    /// A savegame's level binding stores its params through this type.
    /// </summary>
    [SerializeType]
    public interface ILevelParams
    {
    }
}
