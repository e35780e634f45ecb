/*
 * Compares two tree node bindings and returns a boolean for the pair.
 */
namespace UnityTools.UI
{
	public delegate bool TreeNodeBindingComparer(UITreeNodeBinding lhs, UITreeNodeBinding rhs);
}
