/*
 * Lists the five node function kinds, from trunk to leaf.
 */
namespace Mtree
{
    public enum FunctionType
    {
        Trunk,
        Grow,
        Split,
        Branch,
        Leaf
    }
}
