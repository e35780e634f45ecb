/*
 * Node interface whose Match takes director state, may update the path by reference, and returns a
 * node.
 */
namespace Base.Cameras.ExecutionNodes
{
    public interface ICameraExecutionNode
    {
        ICameraExecutionNode Match(CameraDirectorState state, ref string path);
    }
}
