/*
 * Implemented by types that can draw themselves as a property.
 */
namespace SETUtil.Types
{
	public interface iDrawableProperty
	{
		void DrawAsProperty();
	}
}
