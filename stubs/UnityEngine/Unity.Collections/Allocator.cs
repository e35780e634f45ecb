// Stand-in of the engine maker's Unity.Collections Allocator and NativeArrayOptions: the stand-in's native containers live in managed memory, so these are only kept.
namespace Unity.Collections
{
    public enum Allocator
    {
        None,
        Temp,
        TempJob,
        Persistent
    }

    public enum NativeArrayOptions
    {
        ClearMemory
    }
}
