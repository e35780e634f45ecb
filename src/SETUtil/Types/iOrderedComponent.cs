/*
 * Gives a component an integer order index, read through a method rather than a property.
 */
namespace SETUtil.Types
{
	public interface iOrderedComponent
	{
		int OrderIndex();
	}
}
