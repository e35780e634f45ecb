/*
 * Delegate shapes for allocating, freeing and resizing raw native memory with size and alignment.
 */
namespace Epic.OnlineServices.Platform
{
	public delegate System.IntPtr AllocateMemoryFunc(int sizeInBytes, int alignment);

	public delegate void ReleaseMemoryFunc(System.IntPtr pointer);

	public delegate System.IntPtr ReallocateMemoryFunc(System.IntPtr pointer, int sizeInBytes, int alignment);
}
