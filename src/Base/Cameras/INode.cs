/*
 * Minimal interface for anything that reports its name as a string.
 */
namespace Base.Cameras
{
    public interface INode
    {
        string GetName();
    }
}
