/*
 * Four node kinds, numbered 0 to 3 in declaration order.
 */
namespace Mtree
{
    public enum NodeType
    {
        Flare,
        Trunk,
        Branch,
        FromTrunk
    }
}
